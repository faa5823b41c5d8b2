/*
 * Item tab: each frame it shows the currency name and amount, and its prompt methods send drop
 * requests for an inventory index, then start the command cooldown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemMenuCell : TabMenuCell
{
    private PlayerInventory _pInventory;

    private Color _setItemRarityColor;

    [Header("Item Cell")]

    [SerializeField] private Text _currencyNameTag = null;
    [SerializeField] private Text _currencyDisplayCounter = null;

    [SerializeField] private MenuElement _itemCell_quantityDropPromptElement = null;
    [SerializeField] private InputField _itemCell_quantityDropInputField = null;

    public override void Handle_CellUpdate() => Handle_ItemCellData();

    private void Handle_ItemCellData()
    {
        _pInventory = _mainPlayer.GetComponent<PlayerInventory>();

        _currencyNameTag.text = GameManager._current._statLogics._currencyName;
        _currencyDisplayCounter.text = $"{_pInventory._currentCurrency}";
    }

    #region Item Drop To World
    /// <summary>
    /// Clears the input so the last typed amount is not reused, and places the quantity prompt over
    /// the cell's prompt element.
    /// </summary>
    public void PromptCmd_DropItemQuantityWindow()
    {
        _itemCell_quantityDropPromptElement.isEnabled = true;

        _itemCell_quantityDropInputField.text = string.Empty; // Always make sure this is empty.
        _itemCell_quantityDropPromptElement.gameObject.transform.position = _menuCellPromptElement.gameObject.transform.position;
    }

    public void PromptCmd_DropItemQuantity_InputField(int _itemID)
    {
        if (!_mainPlayer) return;
        if (_bufferCommandRequest) return;

        // A failed parse leaves 0. The quantity is clamped to the amount held, then raised to at
        // least 1. With 5 held, "12" drops 5 and "abc" drops 1.
        int.TryParse(_itemCell_quantityDropInputField.text, out int dropQuantity);

        if (_pInventory._heldItems[_itemID] != null)
        {
            if (dropQuantity > _pInventory._heldItems[_itemID]._quantity)
                dropQuantity = _pInventory._heldItems[_itemID]._quantity;

            if (dropQuantity <= 0)
                dropQuantity = 1;

            _pInventory.Cmd_DropItem(_itemID, dropQuantity);
        }

        // The cooldown starts even when the slot was null.
        Init_CommandBuffer(0.5f);
    }

    public void PromptCmd_DropItem(int _quantity, int _itemID)
    {
        if (!_mainPlayer) return;
        // Negative amounts become 0 and are still sent. There is no upper clamp here.
        if (_quantity <= 0) _quantity = 0;
        if (_bufferCommandRequest) return;

        if (_pInventory._heldItems[_itemID] != null)
            _pInventory.Cmd_DropItem(_itemID, _quantity);

        Init_CommandBuffer(0.5f);
    }
    #endregion
}
