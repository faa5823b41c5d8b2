using UnityEngine;
using Mirror;

///
/// Buffs and Conditions scriptable for general Polymorph changes.
/// First create the asset :-> Assets > Create > ScriptableObjects > Buffs and Conditions > Polymorph Condition.
/// Second apply your closest desired effect numbers that suit the existing structure of the server database.
/// Third apply the condition to another gameobject, for example a Potion.
/// Thirdly just drag the condition script from the project into the inspector for the potion.
///
[CreateAssetMenu(fileName = "polymorphCondition_", menuName = "ScriptableObjects/Buffs and Conditions/Polymorph Condition", order = 2)]
public class ScriptablePolymorphCondition : ScriptableCondition {

    // Public Conditions Data - Header Title : Polymorph Condition
    [Header("Polymorph Condition")]
    public GameObject _polymorphModel = null;
    /// <summary>
    /// Neutral colour profile by default: hue 0, saturation 1, brightness 0, contrast 1.
    /// </summary>
    public ColorAdjustShader_Profile _polymorphModelColor = new ColorAdjustShader_Profile() {
        _hue = 0, _saturation = 1, _brightness = 0, _contrast = 1
    };

    public override void Init_ConditionEffect(StatusEntity _targetEntity){

        // Server-only and skipped for dead targets; the model and colour fields are not read here.
        if (!_targetEntity.isServer || _targetEntity._currentHealth <= 0) {
            return;
        }

    }

    public override void End_ConditionEffect(StatusEntity _targetEntity){

        // Same guard as on start, with no effect after it.
        if (!_targetEntity.isServer || _targetEntity._currentHealth <= 0) {
            return;
        }
    }
}
