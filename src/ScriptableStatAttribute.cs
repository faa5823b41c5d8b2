/*
 * Attribute asset that turns one player attribute value into combat stats.
 * Apply_AttributeCalculation reads the attribute at the given index and the player's level, then
 * writes into whichever stat fields its flags select. Health and mana instead grow exponentially
 * with level from the StatLogics bases.
 */
using UnityEngine;

// -- Stat Attribute Scriptable
[CreateAssetMenu(fileName = "attribute_", menuName = "ScriptableObjects/Game Logic/Stat Attribute", order = 3)]
public class ScriptableStatAttribute : ScriptableObject
{
    public string _attributeName;
    public Sprite _attributeIcon;

    [TextArea] public string _attributeDescriptor;

    public float _attributeValueMultiplier;

    // -- Modifiers
    [Header("Combat Stat Modifiers")]
    public float _statMultiplier;

    public int _statDampen;

    // -- Stat Affection Params
    [Space] public bool _isAttackStat = false;

    public bool _isMagicAttackStat = false;
    public bool _isRangedAttackStat = false;
    public bool _isDefenseStat = false;
    public bool _isMaxHealthStat = false;
    public bool _isMaxManaStat = false;

    // -- Applies attribute calcualtions
    public void Apply_AttributeCalculation(PlayerStats _pStats, int _index, StatStruct _statStruct)
    {
        StatLogics _stLogics = GameManager._current._statLogics;
        int _levelMultiplier = _pStats._currentLevel;
        AttributeData _aRef = _pStats._playerAttributes[_index];

        // Worked example: _attributeValueMultiplier 0.5, attribute value 10 and level 4 give a
        // _statMult of 20. Each flagged attack or defense stat then becomes 20 +
        // (int)(_statMultiplier × 4) / _statDampen, using integer division, + 10. With
        // _statMultiplier 6 and _statDampen 5 that is 20 + 24/5 + 10 = 20 + 4 + 10 = 34.
        float _statMult = _attributeValueMultiplier * _aRef._attributeValue * _levelMultiplier;

        // -- If the column is attack, calculate attack damage
        if (_isAttackStat)
            _statStruct._attack =
                (int)_statMult + (int)(_statMultiplier * _levelMultiplier) / _statDampen +
                _aRef._attributeValue;

        // -- If the column is magical, calculate magical damage
        if (_isMagicAttackStat)
            _statStruct._magicAttack =
                (int)_statMult + (int)(_statMultiplier * _levelMultiplier) / _statDampen +
                _aRef._attributeValue;

        // -- If the column is ranged, calculate ranged damage
        if (_isRangedAttackStat)
            _statStruct._rangedAttack =
                (int)_statMult + (int)(_statMultiplier * _levelMultiplier) / _statDampen +
                _aRef._attributeValue;

        // -- If the column is defense, calculate defense stat
        if (_isDefenseStat)
            _statStruct._defense =
                (int)_statMult + (int)(_statMultiplier * _levelMultiplier) / _statDampen +
                _aRef._attributeValue;

        // -- Calculate _maxHealth
        if (_isMaxHealthStat)
        {
            // Health is floor(_baseMaxHealth × _maxHealth_Mod^level), plus
            // _statMultiplier/_statDampen as a float with the sum truncated, plus the truncated
            // attribute term. With base 100, mod 1.02 and level 2, the first part is floor(104.04)
            // = 104.
            float _mathPow = Mathf.Pow(_stLogics._maxHealth_Mod, _levelMultiplier);
            int _mathFlr = (int)Mathf.Floor(_stLogics._baseMaxHealth * _mathPow);
            int _finalCalc = (int)(_mathFlr + (_statMultiplier / _statDampen)) +
                             (int)(_attributeValueMultiplier * _aRef._attributeValue); // -- old formula
            _statStruct._maxHealth = _finalCalc;
        }

        // -- Calculate _maxMana
        if (_isMaxManaStat)
        {
            // Mana uses the same formula as health, with _baseMaxMana and _maxMana_Mod.
            float _mathPow = Mathf.Pow(_stLogics._maxMana_Mod, _levelMultiplier);
            int _mathFlr = (int)Mathf.Floor(_stLogics._baseMaxMana * _mathPow);
            int _finalCalc = (int)(_mathFlr + (_statMultiplier / _statDampen)) +
                             (int)(_attributeValueMultiplier * _aRef._attributeValue); // -- old formula
            _statStruct._maxMana = _finalCalc;
        }

        // Fields whose flags are off keep the values passed in, and the result is stored on
        // PlayerStats as _newStatStruct.
        _pStats._newStatStruct = _statStruct;
    }
}
