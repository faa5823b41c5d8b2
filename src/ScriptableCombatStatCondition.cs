/*
 * Condition asset that adds flat stat bonuses to a living entity when its effect starts and takes
 * them away when it ends. For a player, the bonuses go into the PlayerStats stat struct and are
 * undone by recalculating the stats from scratch. For a creep, they go straight onto the creep's
 * fields and are subtracted again on end. Both methods do nothing once the entity's health is 0 or
 * lower.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "combatStatCondition_", menuName = "ScriptableObjects/Buffs and Conditions/Combat Stat Condition", order = 3)]
public class ScriptableCombatStatCondition : ScriptableCondition
{
    [Header("Scriptable Combat Condition")] 
    public int _addAttack;
    public int _addDefense;
    public int _addMagicAttack;
    public int _addRangedAttack;
    public float _addEvasion;
    public float _addCritChance;
    
    [Space]
    public int _addMaxHealth;
    public int _addMaxMana;

    public override void Init_ConditionEffect(StatusEntity _targetEntity)
    {
        // -- Do not render condition if the entity is already dead/has 0 Health
        bool _isAlive = _targetEntity._currentHealth > 0;
        if (!_isAlive) return;
        
        if (_targetEntity._isPlayer)
        {
            PlayerStats _pStats = _targetEntity.GetComponent<PlayerStats>();
            
            // Each call adds the bonuses again, so starting the effect twice stacks them.
            // StatusEntity calls Init_ConditionEffect on every repeat tick and once more on death;
            // the death call is ignored here because health is then 0.
            _pStats._statStruct._attack += _addAttack;
            _pStats._statStruct._defense += _addDefense;
        
            _pStats._statStruct._magicAttack += _addMagicAttack;
            _pStats._statStruct._rangedAttack += _addRangedAttack;

            _pStats._statStruct._maxHealth += _addMaxHealth;
            _pStats._statStruct._maxMana += _addMaxMana;
        }

        if (_targetEntity._isCreep)
        {
            _targetEntity._isCreep._attack += _addAttack;
            _targetEntity._isCreep._defense += _addDefense;
            
            // -- Add MaxHealth and MaxMana
            _targetEntity._isCreep._MaxHealth += _addMaxHealth;
            _targetEntity._isCreep._MaxMana += _addMaxMana;
        }
    }

    public override void End_ConditionEffect(StatusEntity _targetEntity)
    {
        // -- Do not render condition if the entity is already dead/has 0 Health
        bool _isAlive = _targetEntity._currentHealth > 0;
        if (!_isAlive) return;
        
        if (_targetEntity._isPlayer)
        {
            PlayerStats _pStats = _targetEntity.GetComponent<PlayerStats>();
            
            // Ending rebuilds the player's stats through Apply_StatCalculations instead of
            // subtracting the bonuses that Init_ConditionEffect added.
            _pStats.Apply_StatCalculations();
        }

        if (_targetEntity._isCreep)
        {
            _targetEntity._isCreep._attack -= _addAttack;
            _targetEntity._isCreep._defense -= _addDefense;
            
            // -- Remove MaxHealth and MaxMana
            _targetEntity._isCreep._MaxHealth -= _addMaxHealth;
            _targetEntity._isCreep._MaxMana -= _addMaxMana;
        }
    }
}
