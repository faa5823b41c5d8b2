/*
 * Manages which inventory items sit in the player's equipment slots. The server-side Init_ methods
 * rebuild the synced inventory entry at an index with _isEquipped set true or false. The Apply_
 * methods update the matching slot, the model display and the stats. Clients reach the Init_
 * methods through Cmd_EquipItem and Cmd_UnEquipItem, passing an inventory index. The Apply_
 * methods take the same index into _heldItems and _scriptableItems, which are shared from
 * PlayerInventory, so those lists must line up index for index with the synced inventory.
 * Apply_EquipItem stores its target slot in _setEquipSlot, which UnEquip_CurrentSlotItem reads to
 * unequip the slot's previous item.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class PlayerEquipment : NetworkBehaviour
{
    private PlayerInventory _pInventory;
    private PlayerStats _pStats;

    /// <summary>
    /// Slots are found by _equipTag, which is "Weapon", "Shield" or the name of an armor type.
    /// Every search skips null entries.
    /// </summary>
    [Header("Player Equipment")]
    public EquipData[] _equips;

    /// <summary>
    /// Slot chosen by the latest Apply_EquipItem call. It is reset to null when that call starts
    /// and read by UnEquip_CurrentSlotItem.
    /// </summary>
    private EquipData _setEquipSlot;

    private List<ScriptableItem> _scriptableItems;
    private List<ItemData> _heldItems;

    #region Startup
    private void Awake()
    {
        _pInventory = GetComponent<PlayerInventory>();
        _pStats = GetComponent<PlayerStats>();

        // Both fields point at PlayerInventory's own list objects, so items added or removed there
        // are seen here without copying.
        _heldItems = _pInventory._heldItems;
        _scriptableItems = _pInventory._scriptableItems;
    }
    #endregion

    #region Equipment Control
    [Command] public void Cmd_EquipItem(int _index) => Init_EquipItem(_index);
    [Command] public void Cmd_UnEquipItem(int _index) => Init_UnEquipItem(_index);

    [ServerCallback]
    public void Init_EquipItem(int _index)
    {
        // An empty synced inventory ends the call before any list is indexed.
        if (_pInventory._syncInventory.Count <= 0) { return; }
        if (_heldItems[_index] == null) { return; }

        // Every equip request is cast to ScriptableEquipment here, so the item at this index must
        // be of that type or derive from it.
        ScriptableEquipment _equipID = (ScriptableEquipment)_scriptableItems[_index];

        // Example: a requirement of 10 with a current level of 9 sends the chat message and leaves
        // the inventory unchanged.
        if(_equipID._levelRequirement > _pStats._currentLevel)
        {
            GetComponent<ChatBehaviour>().Target_GameLogicMessaage($"Cannot equip, not high enough level. (REQ LVL: {_equipID._levelRequirement})");
            return;
        }

        // Only armor gets a duplicate check. If the slot for its armor type already holds this
        // same scriptable and this same held item, nothing is written. The exact type comparison
        // means subclasses of ScriptableArmor skip this check.
        if (_scriptableItems[_index].GetType() == typeof(ScriptableArmor))
        {
            ScriptableArmor _armorID = (ScriptableArmor)_scriptableItems[_index];

            foreach (EquipData _equipSlot in _equips)
            {
                if(_equipSlot != null)
                {
                    if(_equipSlot._equipTag == _armorID.armorType.ToString())
                    {
                        bool _equipState = _equipSlot._scriptableEquip == _armorID && _heldItems[_index] == _equipSlot._heldItem;
                        if (_equipState == true) { return; }
                    }                                   
                }                  
            }
        }
        // The new entry always has quantity and max quantity 1. It copies the name and the four
        // stat bonuses from the held item.
        ItemStruct _newEquip = new ItemStruct
        {
            _itemName = _heldItems[_index]._itemName,
            _itemQuantity = 1,
            _itemMaxQuantity = 1,
            _isEquipped = true,
            _attack = _heldItems[_index]._attack,
            _defense = _heldItems[_index]._defense,
            _magicAttack = _heldItems[_index]._magicAttack,
            _rangedAttack = _heldItems[_index]._rangedAttack,
        };

        _pInventory._syncInventory[_index] = _newEquip;
    }

    [ServerCallback]
    public void Init_UnEquipItem(int _index)
    {
        if (_pInventory._syncInventory.Count <= 0) { return; }
        if (_heldItems[_index] == null) { return; }

        // Built like the equip entry but with _isEquipped false. Unequipping has no level check or
        // duplicate check.
        ItemStruct _newEquip = new ItemStruct
        {
            _itemName = _heldItems[_index]._itemName,
            _itemQuantity = 1,
            _itemMaxQuantity = 1,
            _isEquipped = false,
            _attack = _heldItems[_index]._attack,
            _defense = _heldItems[_index]._defense,
            _magicAttack = _heldItems[_index]._magicAttack,
            _rangedAttack = _heldItems[_index]._rangedAttack,
        };

        _pInventory._syncInventory[_index] = _newEquip;
    }

    /* UnEquip Client Request */
    public void Apply_UnEquipItem(int _index)
    {
        if (_heldItems[_index] == null) { return; }
        // True only on the owning local client. It gates the tab menu refresh and, in
        // Apply_EquipItem, the unequip command for the slot's previous item.
        bool _authChecks = hasAuthority && isLocalPlayer;

        foreach (EquipData _equipSlot in _equips)
        {
            if (_equipSlot != null)
            {
                // Slots are matched by object reference, not by name, so two identical items held
                // separately count as different.
                if (_equipSlot._heldItem == _heldItems[_index])
                {
                    if (isServer)
                    {
                        GetComponent<ChatBehaviour>().Target_GameLogicMessaage("Removed " + _equipSlot._heldItem._itemName + ".");
                    }

                    // Only armor has its display removed here. Weapon and shield slots are cleared
                    // without a display call.
                    if (_equipSlot._scriptableEquip.GetType() == typeof(ScriptableArmor))
                    {
                        ScriptableArmor _armorID = (ScriptableArmor)_equipSlot._scriptableEquip;
                        GetComponentInChildren<PlayerRaceModel>().Remove_ArmorDisplay(_armorID.armorType);
                    }

                    // _isEquipped is reset through _heldItem before _heldItem is nulled. The break
                    // means at most one slot is cleared per call.
                    _equipSlot._scriptableEquip = null;
                    _equipSlot._heldItem._isEquipped = false;
                    _equipSlot._heldItem = null;
                    break;
                }
            }
        }

        if (isServer)
        {
            _pStats.Apply_StatCalculations();
        }

        if (_authChecks)
        {
            TabMenu._current._equipCell.Refresh_EquipCells();
        }
    }

    /* Equip Client Request */
    public void Apply_EquipItem(int _index)
    {
        if (_heldItems[_index] == null) { return; }
        bool _authChecks = hasAuthority && isLocalPlayer;
        // Resetting here stops a slot chosen by an earlier call from being reused.
        _setEquipSlot = null;

        // The three type checks are exact matches. Each branch picks its slot by tag, taking the
        // first slot that matches.
        if(_scriptableItems[_index].GetType() == typeof(ScriptableWeapon))
        {
            ScriptableWeapon _weaponID = (ScriptableWeapon)_scriptableItems[_index];

            foreach (EquipData _equipSlot in _equips)
            {
                if (_equipSlot != null)
                {
                    if(_equipSlot._equipTag == "Weapon")
                    {
                        _setEquipSlot = _equipSlot;
                        break;
                    }
                }
            }

            // This runs while _setEquipSlot._heldItem still points at the previous item, so that
            // item is the one unequipped. Only the owner sends it, because it goes out as a
            // command.
            if (_authChecks) { UnEquip_CurrentSlotItem(); }

            // A display is applied only if a PlayerRaceModel exists among the children. Shields
            // get no display call.
            if (GetComponentInChildren<PlayerRaceModel>()) { GetComponentInChildren<PlayerRaceModel>().Apply_WeaponDisplay(_weaponID); }

            _setEquipSlot._scriptableEquip = _weaponID;
        }

        if(_scriptableItems[_index].GetType() == typeof(ScriptableShield))
        {
            ScriptableShield _shieldID = (ScriptableShield)_scriptableItems[_index];
            foreach (EquipData _equipSlot in _equips)
            {
                if (_equipSlot != null)
                {
                    if(_equipSlot._equipTag == "Shield")
                    {
                        _setEquipSlot = _equipSlot;
                        break;
                    }
                }
            }

            if (_authChecks) { UnEquip_CurrentSlotItem(); }

            _setEquipSlot._scriptableEquip = _shieldID;
        }

        if(_scriptableItems[_index].GetType() == typeof(ScriptableArmor))
        {
            ScriptableArmor _armorID = (ScriptableArmor)_scriptableItems[_index];

            foreach (EquipData _equipSlot in _equips)
            {
                if (_equipSlot != null)
                {
                    // The armor type's enum name must equal a slot's tag. For example, a type
                    // named X selects the slot tagged "X".
                    if(_equipSlot._equipTag == _armorID.armorType.ToString())
                    {
                        _setEquipSlot = _equipSlot;
                        break;
                    }
                }
            }

            if (_authChecks) { UnEquip_CurrentSlotItem(); }
            if (GetComponentInChildren<PlayerRaceModel>()) { GetComponentInChildren<PlayerRaceModel>().Apply_ArmorDisplay(_armorID); }

            _setEquipSlot._scriptableEquip = _armorID;
        }

        // The slot keeps the same ItemData object as the inventory list. Apply_UnEquipItem later
        // compares against that object.
        _setEquipSlot._heldItem = _heldItems[_index];

        if (isServer)
        {
            GetComponent<ChatBehaviour>().Target_GameLogicMessaage("Equipped " + _setEquipSlot._heldItem._itemName + ".");
            _pStats.Apply_StatCalculations();
        }

        if (_authChecks)
        {
            TabMenu._current._equipCell.Refresh_EquipCells();
        }
    }

    void UnEquip_CurrentSlotItem() // Unequip the item currently held in the slot being set.
    {
        if (_setEquipSlot == null) { return; }
        if (_pInventory._syncInventory.Count <= 0) { return; }
        if (_heldItems.Count <= 0) { return; }

        // The loop scans every index without stopping, so each entry that is the same object as
        // the slot's item gets its own unequip command.
        for (int _h = 0; _h < _heldItems.Count; _h++)
        {
            if (_setEquipSlot._heldItem != null && _setEquipSlot._heldItem == _heldItems[_h])
            {
                Cmd_UnEquipItem(_h);
            }  
        }
    }
    #endregion
}
