using UnityEngine;
using Mirror;

///
/// Buffs and Conditions scriptable for general movement changes.
/// First create the asset :-> Assets > Create > ScriptableObjects > Buffs and Conditions > Movement Condition.
/// Second apply your closest desired effect numbers that suit the existing structure of the server database.
/// Third apply the condition to another gameobject, for example a Potion.
/// Thirdly just drag the condition script from the project into the inspector for the potion.
///
[CreateAssetMenu(fileName = "movementCondition_", menuName = "ScriptableObjects/Buffs and Conditions/Movement Condition", order = 1)]
public class ScriptableMovementCondition : ScriptableCondition {

    // Public Structure Data - Header Title : Movement Condition
    [Header("Movement Condition")]
    public float _changeMoveSpeed;
    public float _changeGravityMultiplier;
    public bool _freezeGravity = false;

    public override void Init_ConditionEffect(StatusEntity _targetEntity){

        // A dead target is skipped; the move speed and gravity fields are not read anywhere in
        // this class.
        if (_targetEntity._currentHealth <= 0) {
            return;
        }

    }

    public override void End_ConditionEffect(StatusEntity _targetEntity){

        // Same dead-target guard as on start; nothing is undone here.
        if (_targetEntity._currentHealth <= 0) {
            return;
        }
    }
}
