/*
 * Shows one inventory item cell. Apply_ItemDataInfo sets the icon, weight text and rarity color
 * once, and each frame Handle_ItemData keeps the cell's index in step with the player's held items
 * and shows either quantity or equipped state. While highlighted, right-click selects the item and
 * asks to equip it, and holding Q asks to drop one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemListDataEntry : ListDataEntry
{
    [Header("Item Cell ListData")]
    public ItemData _itemData;
    public ScriptableItem _scriptableItem;

    Color _setItemRarityColor;

    [SerializeField] Image _itemIcon = null;
    [SerializeField] Text _weightCounter;
    [SerializeField] Text _quantityCounter;
    [SerializeField] Image _equipIcon;

    private void Update()
    {
        Handle_ItemData();
    }

    public void Apply_ItemDataInfo()
    {
        // An empty name marks an unfilled cell, which keeps its default look.
        if (_itemData._itemName == string.Empty)
            return;

        // Set preset UI colors relating to item rarity
        switch (_scriptableItem._itemRarity)
        {
            case ItemRarity.Common:
                _setItemRarityColor = Color.white;
                break;
            case ItemRarity.Garbage:
                _setItemRarityColor = Color.grey;
                break;
            case ItemRarity.Quest:
                _setItemRarityColor = Color.cyan;
                break;
            case ItemRarity.Uncommon:
                _setItemRarityColor = Color.green;
                break;
            case ItemRarity.Rare:
                _setItemRarityColor = Color.blue;
                break;
            case ItemRarity.Exotic:
                _setItemRarityColor = Color.magenta;
                break;
            case ItemRarity.Godlike:
                _setItemRarityColor = Color.yellow;
                break;
        }

        //Apply item data to UI
        if (_itemIcon)
        {
            _itemIcon.enabled = true;
            _itemIcon.sprite = _scriptableItem._itemIcon;
        }

        if (_weightCounter)
            _weightCounter.text = string.Format("{0}wh", _scriptableItem._itemWeight);

        _dataNameText.text = _scriptableItem._itemName;
        _dataNameText.color = _setItemRarityColor;
    }

    private void Handle_ItemData()
    {
        if (!Player._mainPlayer)
            return;

        if (_itemData._itemName == string.Empty)
            return;

        PlayerInventory pInventory = Player._mainPlayer.GetComponent<PlayerInventory>();

        // Recomputed each frame so the index follows the item after the list changes; with several
        // matches the last one wins, and with none the old index stays.
        for (int i = 0; i < pInventory._heldItems.Count; i++)
        {
            if (_itemData == pInventory._heldItems[i])
                _dataID = i;
        }

        bool isEquipment = _scriptableItem._isEquipmentItem;

        // Stackable items show a count, while equipment shows the equipped marker instead.
        if (!isEquipment)
        {
            if (_quantityCounter)
                _quantityCounter.text = string.Format("{0}", _itemData._quantity);
        }
        else
        {
            ScriptableEquipment _equipData = (ScriptableEquipment)_scriptableItem;

            if(_equipIcon)
                _equipIcon.enabled = _itemData._isEquipped;
        }

        if (_isHighlighted)
        {
            if(Input.GetMouseButtonDown(1))
            {
                TabMenu._current._selectedListID = _dataID;

                // Equipping is skipped while the player's action buffer is set.
                if (isEquipment && !Player._mainPlayer._actionBuffer)
                    TabMenu._current._equipCell.PromptCmd_EquipItem(_dataID);
            }

            // GetKey fires on every frame the key is held, so each frame requests another single
            // drop.
            if (Input.GetKey(KeyCode.Q))
            {
                TabMenu._current._selectedListID = _dataID;
                TabMenu._current._itemCell.PromptCmd_DropItem(1, _dataID);
            }
        }
    }
}
