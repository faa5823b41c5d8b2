using Mirror;

public partial class PlayerInventory
{
    /// <summary>
    /// Keeps _heldItems and _scriptableItems in step with _syncInventory. Entries are changed in
    /// place, because equip slots and menu rows hold the ItemData itself; an entry that becomes
    /// equipped or unequipped (or leaves equipped) is applied to PlayerEquipment. The local player's
    /// tab menu gets a list entry for each added item and loses it when the item is removed.
    /// </summary>
    void OnInventoryUpdated(SyncList<ItemStruct>.Operation _op, int _index, ItemStruct _oldItem, ItemStruct _newItem)
    {
        switch (_op)
        {
            case SyncList<ItemStruct>.Operation.OP_ADD:
            case SyncList<ItemStruct>.Operation.OP_INSERT:
                _heldItems.Insert(_index, new ItemData());
                _scriptableItems.Insert(_index, null);
                break;
            case SyncList<ItemStruct>.Operation.OP_REMOVEAT:
                if (_oldItem._isEquipped) { _pEquipment.Apply_UnEquipItem(_index); }
                _heldItems.RemoveAt(_index);
                _scriptableItems.RemoveAt(_index);
                if (isLocalPlayer) { TabMenu._current.Destroy_ItemCells_SingleListData(_index); }
                return;
            case SyncList<ItemStruct>.Operation.OP_CLEAR:
                _heldItems.Clear();
                _scriptableItems.Clear();
                return;
        }

        ItemData _itemData = _heldItems[_index];
        _itemData._itemName = _newItem._itemName;
        _itemData._quantity = _newItem._itemQuantity;
        _itemData._maxQuantity = _newItem._itemMaxQuantity;
        _itemData._isEquipped = _newItem._isEquipped;
        _itemData._attack = _newItem._attack;
        _itemData._defense = _newItem._defense;
        _itemData._magicAttack = _newItem._magicAttack;
        _itemData._rangedAttack = _newItem._rangedAttack;
        _scriptableItems[_index] = GameManager._current.LocateItem(_newItem._itemName);
        if (isLocalPlayer && _op != SyncList<ItemStruct>.Operation.OP_SET) { TabMenu._current.Create_ItemListData(_index, _itemData); }

        if (_newItem._isEquipped == _oldItem._isEquipped) { return; }
        if (_newItem._isEquipped) { _pEquipment.Apply_EquipItem(_index); }
        else { _pEquipment.Apply_UnEquipItem(_index); }
    }
}
