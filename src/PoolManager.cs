using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out copies of its prefabs by prefab name: an inactive copy is reused, otherwise a new one
/// is made. Users deactivate a copy to give it back.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager current;

    [Header("Pooled Prefabs")]
    public GameObject[] _pooledPrefabs = new GameObject[0];
    private List<GameObject> _pooledObjects = new List<GameObject>();

    void Awake() => current = this;

    public GameObject RequestObject(string _objectName)
    {
        GameObject _pooledObject = _pooledObjects.Find(_obj => !_obj.activeSelf && _obj.name == _objectName);
        if (_pooledObject)
        {
            _pooledObject.SetActive(true);
            return _pooledObject;
        }

        // Copies keep the prefab's name, so they can be found again by it.
        _pooledObject = Instantiate(System.Array.Find(_pooledPrefabs, _prefab => _prefab.name == _objectName));
        _pooledObject.name = _objectName;
        _pooledObjects.Add(_pooledObject);
        return _pooledObject;
    }
}
