/*
 * Stats tab. Apply_StatsCellData copies level, class, attribute points and combat stats from the
 * player's PlayerStats into text fields. Create_StatListData spawns one list entry per player
 * attribute. The per-frame update is empty, so these values change only when those methods are
 * called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StatsMenuCell : TabMenuCell
{
    #region Data
    [Header("Stats Cell")]
    [SerializeField] private Text _statsCell_attributePointCounter = null;

    private PlayerStats _pStats;

    [SerializeField] private Text _statsCell_nicknameTag;
    [SerializeField] private Text _statsCell_raceTag;
    [SerializeField] private Text _statsCell_levelCounter;
    [SerializeField] private Text _statsCell_baseClassTag;
    [SerializeField] private Text _statsCell_subClassTag;

    [SerializeField] private Text _statsCell_maxHealthCounter;
    [SerializeField] private Text _statsCell_maxManaCounter;

    [SerializeField] private Text _statsCell_attackCounter;
    [SerializeField] private Text _statsCell_magicAttackCounter;
    [SerializeField] private Text _statsCell_rangedAttackCounter;
    [SerializeField] private Text _statsCell_defenseCounter;
    [SerializeField] private Text _statsCell_evasionCounter;
    [SerializeField] private Text _statsCell_critCounter;
    #endregion

    public override void Handle_CellUpdate()
    {
    }

    public void Apply_StatsCellData()
    {
        PlayerStats pStats = _mainPlayer.GetComponent<PlayerStats>();
        StatStruct pStatStruct = pStats._statStruct;

        _statsCell_attributePointCounter.text = $"{pStats._currentAttributePoints}";

        // A null nickname falls back to an empty string, and race is always shown as a dash.
        _statsCell_nicknameTag.text = _mainPlayer._nickname ?? "";
        _statsCell_raceTag.text = "-";
        _statsCell_levelCounter.text = $"{pStats._currentLevel}";

        // Base Class?
        if (pStats._baseClass)
            _statsCell_baseClassTag.text = pStats._baseClass._baseClassName ?? "";
        else
            _statsCell_baseClassTag.text = GameManager._current._statLogics._emptyClassName ?? "";

        _statsCell_maxHealthCounter.text = $"{pStatStruct._maxHealth}";
        _statsCell_maxManaCounter.text = $"{pStatStruct._maxMana}";

        _statsCell_attackCounter.text = $"{pStatStruct._attack}";
        _statsCell_magicAttackCounter.text = $"{pStatStruct._magicAttack}";
        _statsCell_rangedAttackCounter.text = $"{pStatStruct._rangedAttack}";
        _statsCell_defenseCounter.text = $"{pStatStruct._defense}";

        // Round evasion and crit chances to one decimal place.
        float evasionChance = pStatStruct._evasionChance;
        // Rounds to one decimal place: 12.345 becomes 123.45, rounds to 123, then becomes 12.3 and
        // is shown as 12.3%.
        evasionChance = Mathf.Round(evasionChance * 10f) * 0.1f;

        float critChance = pStatStruct._critChance;
        critChance = Mathf.Round(critChance * 10f) * 0.1f;

        _statsCell_evasionCounter.text = $"{evasionChance}%";
        _statsCell_critCounter.text = $"{critChance}%";
    }

    #region Stat Attribute List Entry
    public void Create_StatListData()
    {
        // Reads the static Player._mainPlayer rather than the cached _mainPlayer. It appends
        // entries without clearing, so each call adds another full set.
        foreach (AttributeData attrib in Player._mainPlayer.GetComponent<PlayerStats>()._playerAttributes)
        {
            GameObject newList = Instantiate(_listDataObject_prefab);
            newList.transform.SetParent(_cell_ScrollViewContent);
            newList.transform.localScale = Vector3.one;
            // After parenting, the scale reset undoes any scaling inherited from the parent, and
            // the entry is placed at the world origin.
            newList.transform.position = Vector3.zero;

            AttributeListDataEntry pAttrib = newList.GetComponent<AttributeListDataEntry>();

            pAttrib._dataID = attrib._attributeID;
            pAttrib._statAttributeData = attrib;
            pAttrib.Apply_AttributeData();

            // Registering the entry lets Clear_ListData destroy it when the player is lost.
            _listDataEntries.Add(pAttrib);
        }
    }
    #endregion
}
