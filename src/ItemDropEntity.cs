/*
 * Rolls a loot table on the server and spawns the results through GameManager 1.85 units above
 * this object, in this object's scene. The item loop gives each table entry, in order, its own 1
 * to 100 roll and stops at the first success. So at most one item drops, and earlier entries get
 * first chance. A currency drop is always spawned afterwards, with its amount drawn from the
 * table's floor and ceiling only when a tag identity is given.
 */
using Mirror;
using UnityEngine;

public class ItemDropEntity : NetworkBehaviour
{
    [ServerCallback]
    public void DropItem(ScriptableItemTable _scriptItemTable, NetworkIdentity _netIDTag)
    {
        if (!GameManager._current)
        {
            return;
        }
        GameManager _gameManager = GameManager._current; // CACHE THE GAME MANAGER REFERENCE //
        Vector3 _spawnPos = new Vector3(transform.position.x, transform.position.y + 1.85f, transform.position.z);

        ItemStruct _newItem = new ItemStruct(); // CREATE THE NEW ITEM //
        ItemStruct _currency = new ItemStruct(); // CREATE THE CURRENCY STRUCT //

        // ** ITEM DROP ** //
        for (int i = 0; i < _scriptItemTable._itemDrops.Length; i++)
        {
            // Int Random.Range excludes the max, so this gives 1..100; a weight of 100 always
            // drops and 0 never does.
            int _dropChance = Random.Range(1, 101);
            if (_dropChance <= _scriptItemTable._itemDrops[i]._dropWeight)
            {
                // SET THE ITEM NAME EQUAL TO THE TABLE ITEM NAME //
                _newItem._itemName = _scriptItemTable._itemDrops[i]._item._itemName;

                // CHECK IF THE ITEM DROP IS A SCR_EQUIPMENT //
                bool _isEquipment = _scriptItemTable._itemDrops[i]._item.GetType() == typeof(ScriptableWeapon) ||
                _scriptItemTable._itemDrops[i]._item.GetType() == typeof(ScriptableArmor) ||
                _scriptItemTable._itemDrops[i]._item.GetType() == typeof(ScriptableShield);
                if (_isEquipment)
                {
                    ScriptableEquipment _equipment = (ScriptableEquipment)_scriptItemTable._itemDrops[i]._item;
                    // Each stat is rolled independently between the item's floor and ceiling stat
                    // arrays.
                    _newItem._attack = Random.Range(_equipment._statArrayFloor._attack, _equipment._statArrayCeiling._attack);
                    _newItem._defense = Random.Range(_equipment._statArrayFloor._defense, _equipment._statArrayCeiling._defense);
                    _newItem._magicAttack = Random.Range(_equipment._statArrayFloor._magicAttack, _equipment._statArrayCeiling._magicAttack);
                    _newItem._rangedAttack = Random.Range(_equipment._statArrayFloor._rangedAttack, _equipment._statArrayCeiling._rangedAttack);
                }
                // IF NOT EQUIPMENT THEN ASSUME ITS CONSUMABLE OR MOD //
                else
                {
                    _newItem._itemMaxQuantity = _scriptItemTable._itemDrops[i]._item._maxStackAmount;
                    // The integer Random.Range excludes its max, so a _dropQuantity of 5 yields 1
                    // to 4.
                    _newItem._itemQuantity = Random.Range(1, _scriptItemTable._itemDrops[i]._dropQuantity);
                }
                // The tag identity is passed on to the spawn call; without one the spawned item
                // gets null.
                if (_netIDTag)
                {
                    _gameManager.SpawnItemObject(_newItem, _netIDTag, _spawnPos, 0, gameObject.scene);
                }
                else
                {
                    _gameManager.SpawnItemObject(_newItem, null, _spawnPos, 0, gameObject.scene);
                }

                break;
            }
        }

        // ** CURRENCY DROP ** //
        int _currencyFloor = _scriptItemTable._currencyDropFloor;
        int _currencyCeiling = _scriptItemTable._currencyDropCeiling;
        if (_netIDTag)
        {
            // The +1 makes the ceiling reachable: floor 10 and ceiling 20 give 10 to 20.
            _gameManager.SpawnItemObject(_currency, _netIDTag, _spawnPos, Random.Range(_currencyFloor, _currencyCeiling + 1), gameObject.scene);
        }
        else
        {
            // Without a tag the table's currency range is not used, and the amount is 1 to 49.
            _gameManager.SpawnItemObject(_currency, null, _spawnPos, Random.Range(1, 50), gameObject.scene);
        }
    }
}
