/*
 * Serializable portal destination: a Mirror [Scene] path and a spawn-point index.
 */
using UnityEngine;
using Mirror;

[System.Serializable]
public class ScenePortal
{
    [Scene] public string _subScene = string.Empty;
    public int _spawnPointIndex = 0;
}
