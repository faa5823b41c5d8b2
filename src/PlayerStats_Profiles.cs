/*
 * Serializable containers for a player's progression: level, class IDs, experience, unspent skill
 * and attribute points, and named attribute values.
 */
using UnityEngine;

[System.Serializable]
public class PlayerStats_Profile
{
    public int _currentLevel;
    
    public string _baseClassID;
    public string _subClassID;

    public int _currentExp;
    public int _skillPoints;
    public int _attributePoints;

    public AttributeData[] _attributes;
}

[System.Serializable]
public class AttributeData
{
    public string _attributeName;
    public int _attributeID;
    public int _attributeValue;
}
