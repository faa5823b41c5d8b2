using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene-wide singleton that holds the stat logics and the data assets; finds assets by name and
/// spawns item objects and floating text.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager _current;
    public static float _globalGravity = -9.81f;

    [Header("Game Logic")]
    public StatLogics _statLogics;

    [Header("Data Assets")]
    public ScriptableItem[] _cachedScriptableItems = new ScriptableItem[0];
    public ScriptableCreep[] _cachedScriptableCreeps = new ScriptableCreep[0];
    public ScriptablePlayerRace[] _cachedScriptableRaces = new ScriptablePlayerRace[0];
    public ScriptableCondition[] _cachedScriptableConditions = new ScriptableCondition[0];

    [Header("Floating Text")]
    public GameObject _floatingTextPrefab = null;
    [SerializeField] private float _floatingTextLifetime = 1.5f;

    private void Awake()
    {
        _current = this;
    }

    public ScriptableItem LocateItem(string _itemName) => System.Array.Find(_cachedScriptableItems, _item => _item._itemName == _itemName);
    public ScriptableCreep LocateCreep(string _creepName) => System.Array.Find(_cachedScriptableCreeps, _creep => _creep._creepName == _creepName);
    public ScriptablePlayerRace LocateRace(string _raceName) => System.Array.Find(_cachedScriptableRaces, _race => _race._raceName == _raceName);
    public ScriptableCondition LocateCondition(string _conditionName) => System.Array.Find(_cachedScriptableConditions, _condition => _condition._conditionName == _conditionName);

    /// <summary>
    /// Server only: drops an item object (or a currency bag when _currencyAmount is above 0) into
    /// the scene; a tagged drop can only be picked up by the tagged player until the tag runs out.
    /// </summary>
    public void SpawnItemObject(ItemStruct _itemStruct, NetworkIdentity _netIDTag, Vector3 _spawnPosition, int _currencyAmount, Scene _scene)
    {
        GameObject _itemObjectSpawn = Instantiate(AtlyssNetworkManager._current._networkObjectLibrary._itemObject);
        _itemObjectSpawn.transform.position = _spawnPosition;
        ItemObject _itemObject = _itemObjectSpawn.GetComponent<ItemObject>();
        _itemObject.SetItemData(_itemStruct);
        _itemObject._taggedID = _netIDTag;
        _itemObject._currencyDropAmount = _currencyAmount;
        SceneManager.MoveGameObjectToScene(_itemObjectSpawn, _scene);
        NetworkServer.Spawn(_itemObjectSpawn);
    }

    /// <summary>
    /// Local only: a floating number whose colour is the FloatingValue gradient at _colorIndex.
    /// </summary>
    public void Spawn_FloatingText(string _text, Vector3 _position, int _colorIndex, float _size)
    {
        GameObject _floatingText = Instantiate(_floatingTextPrefab);
        _floatingText.transform.position = _position;
        TextMeshPro _textMesh = _floatingText.GetComponent<TextMeshPro>();
        _textMesh.text = _text;
        _textMesh.colorGradientPreset = _floatingText.GetComponent<FloatingValue>()._floatGradients[_colorIndex];
        _textMesh.fontSize = _size;
        Destroy(_floatingText, _floatingTextLifetime);
    }
}
