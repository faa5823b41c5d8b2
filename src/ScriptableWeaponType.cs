using UnityEngine;

/// -- Scriptable Weapon Type Class
/// 
/// -- Primarily used in assigning animation clips to whichever unique modeling asset this weapon is assigned to.
/// 
/// -- Also determined specific animations that belong to each weapon-type model. I.E! All axes will share the same animations because the modeling and proportions of all axes are exactly the same.
[CreateAssetMenu(fileName = "weaponType_", menuName = "ScriptableObjects/Game Logic/Weapon Type")]
public class ScriptableWeaponType : ScriptableObject
{
    [Header("Scriptable Weapon Type")]
    public string _weaponTypeName = "New WeaponType";

    public Sprite? _weaponTypeIcon = null;
    public WeaponCombatType _combatType = WeaponCombatType.Melee;

    /// <summary>
    /// Move speed divisor while in combat; values above 1 slow the player.
    /// </summary>
    [Space] public float _combatMoveDampen = 1.25f;
    public float _attackSwingCooldown = 0.8f;
    public float _maxComboResetBuffer = 1.35f;
    public bool _allowShield = false;

    // -- Animation Clip Handles
    [Header("Animation Clip Params")]
    public string _weaponTypeSheatheClipHandle = "Hold_typeName";
    public string _weaponTypeUnsheatheClipHandle = "PutAway_typeName";
    public string _weaponTypeAttackClipHandle = "typeName_atk";
    public float _smoothBetweenClips = 0;

    // -- Hitbox Info
    [Space()] public Vector3 _hitboxScale = Vector3.one;
    /// <summary>
    /// Seconds the attack hitbox stays active.
    /// </summary>
    public float _hitboxTime = 0.15f;
    
    // -- Indexes for holstering)
    public int _weaponDisplaySheathedIndex;
    public int _weaponDisplayUnsheathedIndex;
}
