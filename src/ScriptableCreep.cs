/*
 * Abstract data asset describing one creep type: name, stat multipliers, visual prefab and colour,
 * level, movement, UI and drop table. Creep.SetCreepData reads it to compute stats on server and
 * clients alike.
 */
using UnityEngine;

#region Scriptable Object
public abstract class ScriptableCreep : ScriptableObject {

    /// <summary>
    /// Clients find the asset through GameManager.LocateCreep using this name, so it must resolve
    /// there.
    /// </summary>
    [Header("Creep Info")] 
    public string _creepName;
    
    [Space]
    public float _attackMultiplier;
    public float _defenseMultiplier;
    public float _evasionChanceMultiplier;
    public float _critChanceMultiplier;

    [Header("Creep Visuals")] 
    public GameObject _creepVisualObject;
    public CreepHostilityCondition _creepHostilityCondition = CreepHostilityCondition.Hostile;
    public ScriptableCombatElement _combatElement = null;
    
    [Header("Creep Stats")]
    public int _creepLevel = 1;
    public float _experienceMultiplier = 1.0f;
    public float _healthMultiplier = 1.15f;
    public float _manaMultiplier =1.02f;
    public float _creepVisualScale = 1.0f;
    public float _creepHurtCloudScale = 1.0f;
    public ColorAdjustShader_Profile _creepColor = new ColorAdjustShader_Profile {_hue = 0.0f, _saturation = 1.0f, _brightness = 0.0f, _contrast = 1.0f };
    
    [Header("Movement / Physics Params")]
    public float _movementSpeed = 30.5f; 
    public float _gravityScale = 4.35f;
    
    [Header("UI")]
    public bool _showHealthBar = true;
    public float _healthBarYPosition = 2.5f;
    public Vector3 _healthBarSize = Vector3.one;

    [Header("Item Drops")] 
    public ScriptableItemTable _scriptableItemTable = null;
}
#endregion
