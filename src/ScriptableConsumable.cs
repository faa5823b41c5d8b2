/*
 * Consumable item asset holding single race, base class and subclass requirements, a minimum level
 * (zero by default) and the conditions it applies.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "consumable_", menuName = "ScriptableObjects/Item/Consumable", order = 2)]
public class ScriptableConsumable : ScriptableItem
{
    public ScriptablePlayerBaseClass _baseClassRequirement;
    public ScriptablePlayerSubClass _subClassRequirement;
    public ScriptablePlayerRace _raceRequirement;
    [Header("Applied Conditions")]
    public ScriptableCondition[] _consumableConditions;

    [Header("Scriptable Consumable")]
    public int _levelRequirement = 0;
}
