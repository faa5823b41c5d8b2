/*
 * Asset type with no fields of its own; base classes and quests reference it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "baseClass_", menuName = "ScriptableObjects/Game Logic/Classes/Sub Class", order = 1)]
public class ScriptablePlayerSubClass : ScriptableObject
{
}
