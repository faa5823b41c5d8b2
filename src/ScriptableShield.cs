/*
 * Shield equipment asset that adds a combat element plus the mesh and texture used to draw it.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "shield_", menuName = "ScriptableObjects/Item/Shield", order = 5)]
public class ScriptableShield : ScriptableEquipment
{
    [Header("Shield Parameters")]
    public ScriptableCombatElement _elementType;

    [Header("Shield Visuals")]
    public Mesh _shieldMesh;
    public Texture _shieldTexture;
}
