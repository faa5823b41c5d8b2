using UnityEngine;

// -- Stat Logics Hub
public class StatLogics : MonoBehaviour
{
    [Header("Elements")]
    public ScriptableCombatElement _defaultCombatElement;
    
    // -- Level Gain Table
    public ScriptableLevelGainTable _expGainTable;

    [Header("Stat Bases / Growth Modifiers")]
    public int _baseMaxHealth;

    [Space] public int _baseMaxMana;

    // -- Attributes
    [Header("Attributes")] public ScriptableStatAttribute[] _statAttributes;

    [Header("Player Base Class Info")] public string _emptyClassName = "Freelancer";
    public ScriptablePlayerBaseClass[] _baseClasses = new ScriptablePlayerBaseClass[3];

    // -- Experience Functions
    [Header("Experience Expodential Rates")]
    public int _maxMainLevel = 100;

    /// <summary>
    /// Starting experience requirement for the exponential level curve, grown by
    /// _mainLevel_GrowthModifier.
    /// </summary>
    public int _mainLevel_BaseExperience =
        99; // -- Experience is raised so the requirement is higher
    public float _mainLevel_GrowthModifier = 0.45f; // 45% Growth

    // -- Max Health and Mana Expodential growths (1% - 5% is recommended min-max)
    public float _maxHealth_Mod = 0;

    public float _maxMana_Mod = 0;

    // -- Point Logics
    [Header("Skill / Attribute Point")] public float _skillGlobalCooldown = 1.0f;
    public int _attributePointsEachLevel = 5;
    public int _inputAttributesEachLevel = 4; // -- Idea, allow one level-up point per leveling
    public int _skillPointsEachLevel = 3;

    // -- Currency Parameters
    [Header("Currency")] public string _currencyName = "Currency";
    /// <summary>
    /// Currency cap; 99999 keeps the amount at five digits.
    /// </summary>
    public int _maxCurrency = 99999;
}
