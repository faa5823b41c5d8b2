/*
 * Race asset that bundles the race's name, description, icon, model prefab, default names, skin
 * and face texture sets, starting items and equipment, and material slot indexes. Spawn_RaceModel
 * instantiates the model prefab and stores the new object on the given PlayerVisual.
 */
using UnityEngine;

// -- Class structure containing skin and index data pertaining to a body group
[System.Serializable]
public class SkinTextureGroup
{
    public Texture? _headTexture;
    public Texture? _bodyTexture;
    public Texture? _legTexture;
    public string _textureGroupTag = "new texture group";
}

// -- Scriptable Player Race
[CreateAssetMenu(fileName = "playerRace_", menuName = "ScriptableObjects/Game Logic/Playable Race")]
public class ScriptablePlayerRace : ScriptableObject
{
    [Header("Scriptable Player Race")] public string _raceName;
    [TextArea] public string _raceDescription;
    public Sprite? _raceIcon;

    [Header("Race Params")] public GameObject? _raceModel;
    public string[] _raceDefaultNames;

    [Header("Skin Textures")] public SkinTextureGroup[] _skinTextureGroups;

    [Header("Face Textures")] public Texture[] _eyeTextures;
    public Texture[] _mouthTextures;

    public void Spawn_RaceModel(PlayerVisual _pVisual)
    {
        // Instantiating without a parent puts the copy at the scene root. Each call makes another
        // copy, and PlayerVisual keeps only the latest reference.
        GameObject _raceObject = Object.Instantiate(_raceModel);
        _pVisual._raceModelObject = _raceObject;
    }

    // -- Items
    public ScriptableItem[] _startingItems = new ScriptableItem[] { };
    public ScriptableEquipment?[] _startingEquipment = new ScriptableEquipment[] { };

    // -- Skin textures
    [Header("Material Index")] public int _headMaterialIndex = 0;
    public int _bodyMaterialIndex = 0;
    public int _upperLegMaterialIndex = 0;
    public int _lowerLegMaterialIndex = 0;
}
