/*
 * Base asset for buffs and conditions: subclasses supply the start and end effects, and this class
 * records the condition on a target. Apply_ConditionToEntity acts only on the server and only on
 * living targets. It either adds the condition's name to the target's synced list or, if the name
 * is already there, stacks it, refreshes it, or both.
 */
using UnityEngine;
using Mirror;

///
/// All types of Buffs(positive) and Conditions(negative) use this as the base script.
///
public abstract class ScriptableCondition : ScriptableObject {

    // Public Conditions Data - Header Title : Condition
    [Header("Scriptable Condition")]
    public string _conditionName = "new condition / buff";
    [TextArea]
    public string _conditionDescription = "new description";
    [Tooltip("Repeat rate below or equal to 0 will not repeat this condition.")]
    public float _repeatRate = 0;
    public float _duration = 1;
    public bool _isPermanent = false;
    public bool _isStackable = false;
    public bool _isRefreshable = true;

    // Public UI Data - Header Title : UI
    [Header("UI")]
    public Sprite _conditionIcon = null;
    public bool _displayConditionOnUI = true;


    public abstract void Init_ConditionEffect(StatusEntity _targetEntity);
    public abstract void End_ConditionEffect(StatusEntity _targetEntity);


    ///
    /// Apply conditions to the server targetEntity
    ///
    public void Apply_ConditionToEntity(StatusEntity _targetEntity) {
        if (!_targetEntity.isServer || _targetEntity._currentHealth <= 0) {
            return;
        }

        string _conditionString = _conditionName;
        // The first matching name decides the outcome. For example, with "Poison" already listed
        // and both flags set, a second "Poison" is added and every applied entry for this asset is
        // reset to _duration.
        for (int i = 0; i < _targetEntity._syncConditions.Count; i++) {
            if (_targetEntity._syncConditions[i] == _conditionName) {
                if (_isStackable) {
                    _targetEntity._syncConditions.Add(_conditionString);
                }
                if (_isRefreshable) {
                    for (int ii = 0; ii < _targetEntity._appliedConditions.Count; ii++) {
                        if (_targetEntity._appliedConditions[ii]._scriptableCondition == this) {
                            // The refresh matches by asset reference, not by name.
                            _targetEntity._appliedConditions[ii]._currentDuration = _duration;
                        }
                    }
                }
                return;
            }
        }

        _targetEntity._syncConditions.Add(_conditionString);
    }
}
