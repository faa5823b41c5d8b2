using UnityEngine;
using Mirror;

// Data structures
[System.Serializable] public class EquipData
{
    public ScriptableEquipment _scriptableEquip;      // Scriptable Object associated with this equipment
    public ItemData _heldItem;                                  // Held item reference
    /// <summary>
    /// Handle_CheckForEquippedWeaponry matches this tag against "Weapon" and "Shield".
    /// </summary>
    public string _equipTag = string.Empty;
}
