/*
 * Serializable record that pairs an equip slot's ID and tag with its icon and button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class EquipMenuCell_EquipSlot
{
    public int _equipSlot_ID;
    public string _equipSlot_tag = string.Empty;
    public Image _equipSlot_Icon = null;
    public Button _equipSlot_Button = null;
}
