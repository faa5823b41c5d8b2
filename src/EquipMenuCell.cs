/*
 * Drives the equipment tab. Every frame the base Update calls Handle_CellUpdate, which refreshes
 * the four stat counters from the player's PlayerStats. It then reapplies the current filter: the
 * matching filter button is greyed out and each list entry is shown or hidden by item type and
 * armor type. Refresh_EquipCells clears every equip slot and repaints the slots for items the
 * inventory marks as equipped. PromptCmd_EquipItem toggles equip state for an inventory index and
 * starts the shared command cooldown. The _pEquipment reference used by both is only assigned
 * inside Handle_EquipCellData.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class EquipMenuCell : TabMenuCell
{
    private PlayerInventory _pInventory;
    private PlayerEquipment _pEquipment;

    [Header("Equip Cell")]
    [SerializeField] private EquipMenuCell_EquipSlot[] _equipSlots;

    [SerializeField] private Text _equipCell_attackCounter;
    [SerializeField] private Text _equipCell_magicAttackCounter;
    [SerializeField] private Text _equipCell_rangedAttackCounter;
    [SerializeField] private Text _equipCell_defenseCounter;

    [Header("Equip Menu Filters")]
    [SerializeField] private EquipListFilter _currentEquipListFilter = EquipListFilter.All;
    [SerializeField] private Button[] _equipFilterButtons;

    public override void Handle_CellUpdate() => Handle_EquipCellData();

    private void Handle_EquipCellData()
    {
        // These components are fetched again on every call, and this runs every frame.
        _pInventory = _mainPlayer.GetComponent<PlayerInventory>();
        _pEquipment = _mainPlayer.GetComponent<PlayerEquipment>();

        PlayerStats pStats = _mainPlayer.GetComponent<PlayerStats>();
        StatStruct pStatStruct = pStats._statStruct;
        EquipData[] pEquip = _pEquipment._equips;

        // Update our stat counters, equip cell data is contained under a separate script on each cell type as a listEntry.
        _equipCell_attackCounter.text = $"{pStatStruct._attack}";
        _equipCell_magicAttackCounter.text = $"{pStatStruct._magicAttack}";
        _equipCell_rangedAttackCounter.text = $"{pStatStruct._rangedAttack}";
        _equipCell_defenseCounter.text = $"{pStatStruct._defense}";

        // Allow us to apply filters when sorting inventory list.
        Handle_ContentListFiltering();
    }

    private enum EquipListFilter : byte
    { All, Weapon, Shield, Helm, Chest, Legs, Ring }
    /// <summary>
    /// Meant for UI button callbacks. The int is cast through byte, so 3 selects Helm, while a
    /// value such as 7 becomes an unnamed filter that matches no case in Filter_InventoryCategory
    /// and leaves entries as they are. The change takes effect on the next frame's update.
    /// </summary>
    public void Set_EquipListFilter(int _index) => _currentEquipListFilter = (EquipListFilter)(byte)_index;

    private void Handle_ContentListFiltering()
    {
        // Only the button whose index equals the filter value is made non-interactable. For
        // example, filter Chest (4) disables button 4 and re-enables every other button.
        for (int i = 0; i < _equipFilterButtons.Length; i++)
        {
            if (i == (byte)_currentEquipListFilter) _equipFilterButtons[i].interactable = false;
            else _equipFilterButtons[i].interactable = true;
        }

        // Because this runs every frame, entries added since the last frame are filtered without
        // an explicit call.
        for (int i = 0; i < _listDataEntries.Count; i++)
        {
            // Cast our base 'ListDataEntry' to our ItemListDataEntry script. We should only be looking at ItemListDataEntries in the Item Cell.
            Filter_InventoryCategory(_listDataEntries[i]);
        }
    }

    private void Filter_InventoryCategory(ListDataEntry _listData)
    {
        // This is a direct cast, so an entry that is not an ItemListDataEntry throws
        // InvalidCastException here.
        ItemListDataEntry pItemData = (ItemListDataEntry)_listData;

        switch (_currentEquipListFilter)
        {
            case EquipListFilter.All:
                _listData.gameObject.SetActive(true);
                break;

            // GetType tests exact runtime types. An item whose class is none of the three listed
            // (a subclass included) is neither shown nor hidden by this case and keeps its
            // previous visibility.
            case EquipListFilter.Weapon:

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableArmor)) _listData.gameObject.SetActive(false);
                if (pItemData._scriptableItem.GetType() == typeof(ScriptableShield)) _listData.gameObject.SetActive(false);

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableWeapon))
                {
                    _listData.gameObject.SetActive(true);
                }

                break;

            case EquipListFilter.Shield:

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableArmor)) _listData.gameObject.SetActive(false);
                if (pItemData._scriptableItem.GetType() == typeof(ScriptableWeapon)) _listData.gameObject.SetActive(false);

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableShield))
                {
                    _listData.gameObject.SetActive(true);
                }

                break;

            // Armor filters also check armorType. With Helm selected, a Chest armor is hidden and
            // a Helm armor is shown. The Legs filter maps to ArmorType.Leggings.
            case EquipListFilter.Helm:

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableWeapon)) _listData.gameObject.SetActive(false);
                if (pItemData._scriptableItem.GetType() == typeof(ScriptableShield)) _listData.gameObject.SetActive(false);

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableArmor))
                {
                    ScriptableArmor sArmor = (ScriptableArmor)pItemData._scriptableItem;
                    
                    if (sArmor.armorType == ArmorType.Helm)
                        _listData.gameObject.SetActive(true);
                    else
                        _listData.gameObject.SetActive(false);
                }

                break;

            case EquipListFilter.Chest:

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableWeapon)) _listData.gameObject.SetActive(false);
                if (pItemData._scriptableItem.GetType() == typeof(ScriptableShield)) _listData.gameObject.SetActive(false);

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableArmor))
                {
                    ScriptableArmor sArmor = (ScriptableArmor)pItemData._scriptableItem;

                    if (sArmor.armorType == ArmorType.Chest)
                        _listData.gameObject.SetActive(true);
                    else
                        _listData.gameObject.SetActive(false);
                }

                break;

            case EquipListFilter.Legs:

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableWeapon)) _listData.gameObject.SetActive(false);
                if (pItemData._scriptableItem.GetType() == typeof(ScriptableShield)) _listData.gameObject.SetActive(false);

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableArmor))
                {
                    ScriptableArmor sArmor = (ScriptableArmor)pItemData._scriptableItem;
                    
                    if (sArmor.armorType == ArmorType.Leggings)
                        _listData.gameObject.SetActive(true);
                    else
                        _listData.gameObject.SetActive(false);
                }

                break;

            case EquipListFilter.Ring:

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableWeapon)) _listData.gameObject.SetActive(false);
                if (pItemData._scriptableItem.GetType() == typeof(ScriptableShield)) _listData.gameObject.SetActive(false);

                if (pItemData._scriptableItem.GetType() == typeof(ScriptableArmor))
                {
                    ScriptableArmor refArmor = (ScriptableArmor)pItemData._scriptableItem;
                    
                    if (refArmor.armorType == ArmorType.Ring)
                        _listData.gameObject.SetActive(true);
                    else
                        _listData.gameObject.SetActive(false);
                }

                break;
        }
    }

    #region Refresh Equipment Menu Cells
    /// <summary>
    /// Every slot is reset to empty before the repaint, because the repaint only turns slots on.
    /// Without this, a slot whose item was unequipped or destroyed would keep its old icon.
    /// </summary>
    public void Refresh_EquipCells()
    {
        _pInventory = _mainPlayer.GetComponent<PlayerInventory>();

        foreach (EquipMenuCell_EquipSlot getSlot in _equipSlots)
        {
            if(getSlot != null)
            {
                getSlot._equipSlot_Icon.enabled = false;
                getSlot._equipSlot_Button.interactable = false;
            }
        }

        Refresh_EquipCells_ListData();
    }

    /// <summary>
    /// Walks held items by index. For each item flagged equipped, it looks for the equip entry
    /// holding that same item, then for any slot sharing its tag. Example: if held item 4 is
    /// equipped under a tag matching slot 2, slot 2 stores ID 4 and becomes clickable.
    /// </summary>
    private void Refresh_EquipCells_ListData()
    {
        for (int i = 0; i < _pInventory._heldItems.Count; i++)
        {
            if(_pInventory._heldItems[i]._isEquipped)
            {
                foreach(EquipData eData in _pEquipment._equips)
                {
                    if(eData._heldItem == _pInventory._heldItems[i])
                    {
                        for (int x = 0; x < _equipSlots.Length; x++)
                        {
                            if (eData._equipTag == _equipSlots[x]._equipSlot_tag)
                            {
                                // The stored ID is the inventory index, which is what
                                // PromptCmd_EquipItem takes as its argument.
                                _equipSlots[x]._equipSlot_ID = i;
                                _equipSlots[x]._equipSlot_Button.interactable = true;

                                // Without an icon the slot is still clickable but shows no image,
                                // since the reset disabled it.
                                if (eData._scriptableEquip._itemIcon)
                                {
                                    _equipSlots[x]._equipSlot_Icon.enabled = true;
                                    _equipSlots[x]._equipSlot_Icon.sprite = eData._scriptableEquip._itemIcon;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Equip Cell Slot Prompt Command
    public void EquipCell_EquipPrompt(string _equipTag)
    {
        foreach (EquipMenuCell_EquipSlot cEquipSlot in _equipSlots)
        {
            if (cEquipSlot != null)
            {
            }
        }
    }
    #endregion

    #region Player Remote Command
    /// <summary>
    /// Uses the inventory's _isEquipped flag to choose between sending equip and unequip for the
    /// index. The buffer guard drops calls made during the cooldown.
    /// </summary>
    public void PromptCmd_EquipItem(int _selectedID)
    {
        if (!_mainPlayer) return;
        if (_bufferCommandRequest) return;

        PlayerInventory pInventory = _mainPlayer.GetComponent<PlayerInventory>();

        if (!pInventory._heldItems[_selectedID]._isEquipped)
            _pEquipment.Cmd_EquipItem(_selectedID);
        else
            _pEquipment.Cmd_UnEquipItem(_selectedID);

        // Starts a 0.3 second cooldown, unless one is already running, in which case the existing
        // one is kept.
        Init_CommandBuffer(0.3f);
    }
    #endregion
}
