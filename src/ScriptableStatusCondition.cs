using UnityEngine;
using Mirror;

///
/// Buffs and Conditions scriptable for general Health and Mana changes.
/// First create the asset :-> Assets > Create > ScriptableObjects > Buffs and Conditions > Status Condition.
/// Second apply your closest desired effect numbers that suit the existing structure of the server database.
/// Third apply the condition to another gameobject, for example a Potion.
/// Thirdly just drag the condition script from the project into the inspector for the potion.
///
[CreateAssetMenu(fileName = "statusCondition_", menuName = "ScriptableObjects/Buffs and Conditions/Status Condition", order = 0)]
public class ScriptableStatusCondition : ScriptableCondition {

    // Public Conditions Data - Header Title : Status Condition
    [Header("Status Condition")]
    public int _applyHealth = 0;
    public bool _usePercentageOfMaxHealth;
    public int _applyMana = 0;
    public bool _usePercentageOfMaxMana;
    [Space]
    public int _endApplyHealth = 0;
    public int _endApplyMana = 0;

    public override void Init_ConditionEffect(StatusEntity _targetEntity){

        // Health and mana are SyncVars, so only the server writes them.
        if (!_targetEntity.isServer || _targetEntity._currentHealth <= 0) {
            return;
        }

        if (!_usePercentageOfMaxHealth) {
            // Flat mode adds _applyHealth as it is; a negative value takes health away.
            _targetEntity._currentHealth = _targetEntity._currentHealth + _applyHealth;
        }
        else {
            // Stays 0 if the entity is neither player nor creep, so nothing changes then.
            int _percentageMethod = 0;

            if (_targetEntity._isPlayer) {
                // Integer math that multiplies first, then divides: max 250 at 10% gives 2500 /
                // 100 = 25; 255 at 10% gives 25, not 25.5.
                _percentageMethod = _targetEntity._isPlayer.GetComponent<PlayerStats>()._statStruct._maxHealth * _applyHealth / 100;
            }
            if (_targetEntity._isCreep) {
                // Checked after the player branch, so an entity that is both ends up using the
                // creep max.
                _percentageMethod = _targetEntity._isCreep._MaxHealth * _applyHealth / 100;
            }

            _targetEntity._currentHealth = _targetEntity._currentHealth + _percentageMethod;
        }

        if (!_usePercentageOfMaxMana) {
            _targetEntity._currentMana = _targetEntity._currentMana + _applyMana;
        }
        else {
            int _percentageMethod = 0;

            if (_targetEntity._isPlayer) {
                // Same integer percentage as health: max 80 at 15% gives 1200 / 100 = 12.
                _percentageMethod = _targetEntity._isPlayer.GetComponent<PlayerStats>()._statStruct._maxMana * _applyMana / 100;
            }
            if (_targetEntity._isCreep) {
                _percentageMethod = _targetEntity._isCreep._MaxMana * _applyMana / 100;
            }

            _targetEntity._currentMana = _targetEntity._currentMana + _percentageMethod;
        }
    }

    public override void End_ConditionEffect(StatusEntity _targetEntity){

        if (!_targetEntity.isServer || _targetEntity._currentHealth <= 0) {
            return;
        }

        // End values are always flat amounts; the percentage flags do not apply here.
        _targetEntity._currentHealth = _targetEntity._currentHealth + _endApplyHealth;
        _targetEntity._currentMana = _targetEntity._currentMana + _endApplyMana;
    }
}
