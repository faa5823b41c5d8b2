/*
 * Holds inspector references to a map instance, a quest asset and override spawn points.
 */
using UnityEngine;

public class QuestPrefabGroup : MonoBehaviour
{
    [Header("Quest Prefab Group")]
    [SerializeField] private MapInstance _mapInstance = null;
    [SerializeField] private ScriptableQuest _scriptableQuest = null;
    public Transform[] _overrideSpawnPoints;
}
