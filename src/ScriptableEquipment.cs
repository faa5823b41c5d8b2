/*
 * Base for equippable item assets, extending the shared item fields. EquipmentStatArray supplies a
 * floor and a ceiling set of attack, defense, magic and ranged stats. Alongside these sit
 * conditions applied on equip and requirements for level, race, base classes and subclasses. Awake
 * sets the shared equipment flag on every such asset.
 */
using UnityEngine;

[System.Serializable]
public class EquipmentStatArray
{
    public int _attack = 0;
    public int _defense = 0;
    public int _magicAttack = 0;
    public int _rangedAttack = 0;
}
public abstract class ScriptableEquipment : ScriptableItem
{
    [Header("Equip Stat Application")]
    public EquipmentStatArray _statArrayFloor;
    public EquipmentStatArray _statArrayCeiling;

    [Header("Equip Condition Application")]
    public ScriptableCondition[] _equipConditions;

    void Awake()
    {
        _isEquipmentItem = true;
    }

    [Header("Scriptable Equipment")]
    public int _levelRequirement = 1;
    public ScriptablePlayerRace _raceRequirement = null;
    /// <summary>
    /// The class requirement arrays default to empty rather than null.
    /// </summary>
    public ScriptablePlayerBaseClass[] _baseClassRequirement = new ScriptablePlayerBaseClass[0];
    public ScriptablePlayerSubClass[] _subClassRequirement = new ScriptablePlayerSubClass[0];
}
