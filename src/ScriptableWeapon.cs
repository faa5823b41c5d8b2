/*
 * Weapon equipment asset holding a combat element, a mesh and texture, a projectile particle for
 * ranged use, a weapon type, and trail settings. The trail settings give two colours, two sizes
 * and a lifetime.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "weapon_", menuName = "ScriptableObjects/Item/Weapon", order = 4)]
public class ScriptableWeapon : ScriptableEquipment
{
    public ScriptableCombatElement _combatElement;

    [Header("Weapon Visuals")]
    public Mesh weaponMesh;
    public Texture weaponTexture;

    [Header("Ranged Weapon Parameters")]
    public ParticleSystem _rangedProjectile;

    [Header("Weapon Parameters")]
    public ScriptableWeaponType weaponType = null;

    [Header("Weapon Trail")]
    public Color[] trailColors = new Color[] { Color.white, Color.red };
    public float[] trailSizes = new float[] { 0.1f, 0.85f };
    public float trailLifeTime = 0.1f;
}
