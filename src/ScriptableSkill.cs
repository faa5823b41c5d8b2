/*
 * Holds designer-set data for one skill as a Unity asset, plus two server-side entry points that
 * gate a cast on mana, health and, for player casters, a selected target. Init_AbilityInput hands
 * a passing player cast to PlayerCasting, while Init_Ability pays the costs itself and adds the
 * output condition's name to the caster's synced conditions.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Skills/New Skill")]

public class ScriptableSkill : ScriptableObject
{
    [Header("Ability Info")]
    public string abilityName = "New Skill";
    public Sprite abilityIcon = null;
    public AbilityDescriptorTag descriptorTag = AbilityDescriptorTag.Selfcast;

    [Header("Scroll Item Visuals")]
    public Texture scrollTexture = null;

    [Header("Ability Effects")]
    public Texture channelEffectTexture = null;
    public Texture channelAuraTexture = null;
    public AudioClip channelSound = null;
    public AudioClip castSound = null;
    public float channelSoundPitch = 1f;
    public float castSoundPitch = 1f;
    public Color channelEffectColor = Color.white;
    public Color castEffectColor = Color.white;
    public bool channelEffectIsWorldSpace = false;

    [Header("Ability Params")]
    public ScriptablePlayerBaseClass _baseClassRequirement = null;
    public ScriptablePlayerSubClass _subClassRequirement = null;
    public bool requireTarget = false;
    public float castTime = 0.85f;
    public float coolDown = 1.25f;
    public int manaCost = 15;
    public int healthCost = 0;
    public bool lockMovementWhileChanneling = false;
    public float castLockMovementTime = 0;
    public bool strafeDirection = false;

    [Header("Ability Output")]
    public ScriptableCondition _conditionOutput = null;
    

    /// <summary>
    /// Init_AbilityInput is for player states. 
    /// </summary>
    public void Init_AbilityInput(StatusEntity _caster)
    {
        // Checks run only on the server, so on clients the call does nothing. This method spends
        // no mana or health itself, and casters without a Player component get no cast at all.
        if (!_caster.isServer)
            return;

        if (_caster._currentMana < manaCost)
            return;

        // Health must stay above zero after paying: with 10 health and a healthCost of 10 the cast
        // is refused, while mana may reach exactly zero (15 mana with a cost of 15 passes).
        if (_caster._currentHealth <= healthCost)
            return;

        if (_caster.GetComponent<Player>())
        {
            if (!_caster.GetComponent<PlayerTargeting>()._syncSelectedEntity && requireTarget)
                return;

            _caster.GetComponent<PlayerCasting>().Cast_Ability(this);
        }
    }

    public void Init_Ability(StatusEntity _caster)
    {
        if (!_caster.isServer)
            return;

        if (_caster._currentMana < manaCost)
            return;

        if (_caster._currentHealth <= healthCost)
            return;

        if (_caster.GetComponent<Player>())
        {
            if (!_caster.GetComponent<PlayerTargeting>()._syncSelectedEntity && requireTarget)
                return;
        }

        // Without an output condition nothing is spent, because this check comes before the
        // deductions below.
        if (!_conditionOutput)
            return;

        _caster._currentMana = _caster._currentMana - manaCost;
        _caster._currentHealth = _caster._currentHealth - healthCost;
        _caster._syncConditions.Add(_conditionOutput._conditionName);
    }
}
