/*
 * Asset holding experience-gain groups. Each group pairs a level range, from floor to ceiling,
 * with the fraction of experience awarded, where 0.25 means 25%; the table starts with two slots
 * to fill in.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "lvlGainTbl_", menuName = "ScriptableObjects/Game Logic/Level Gain Table")]
public class ScriptableLevelGainTable : ScriptableObject
{
    [Tooltip("Array of level ranges for how much experience they obtain in percentage from creep kills, etc.")]
    public ExperienceGain[] _expGains = new ExperienceGain[2];
}

// -- Class structure containing level experience gain group parameters
[System.Serializable]
public class ExperienceGain
{
    public string _stringTag = "X to X";
    public int _levelRange_floor = 1;
    public int _levelRange_ceiling = 10;
    public float _experienceGainPercentage = 0.25f; // -- default to 25%
}
