/*
 * Drives the local player's weapon handling. Each frame it reads the equipment slots to pick the
 * weapon and shield, then handles sheathing, then handles attacks. Sheath state is a SyncVar
 * changed through a server command, and its hook plays the matching clip on each client that
 * receives the change. Melee attacks step through a three-swing combo that resets when a decaying
 * buffer runs out, and become an air attack when the player is airborne. Ranged weapons keep one
 * spawned projectile particle object under _rangeWeaponBulletPos. Input handling runs only for the
 * local player and stops while the player is hurt, chatting or buffering.
 */
using UnityEngine;
using Mirror;

public class PlayerCombat : NetworkBehaviour
{
    [Header("Player Combat Params")]
    [SyncVar(hook = nameof(OnWeaponSheatheChange))] public WeaponSheathCondition _currentSheathCondition = WeaponSheathCondition.Sheathed;
    /// <summary>
    /// This is the lockout after a sheathe toggle; the timer drops by 0.1 per second, so the
    /// default 0.65 lasts 6.5 seconds.
    /// </summary>
    [SerializeField] private float _sheatheBufferTimer = 0.65f;

    [Space]
    public SwingState _currentSwingState = SwingState.Swing_One;
    public ScriptableWeaponType _scriptableWeaponType = null;
    /// <summary>
    /// Copied in Awake from the inspector value before any equipment overwrites it, and restored
    /// whenever no weapon is equipped.
    /// </summary>
    private ScriptableWeaponType _unarmedWeaponType = null;

    /// <summary>
    /// These defaults are replaced by the weapon type's values on the first Update.
    /// </summary>
    private float _combatMoveDampen = 1.25f, _attackSwingCooldown = 0.8f, _maxComboResetBuffer = 1.35f, _currentComboResetBuffer = 0f;
    private float _currentSheatheTimer;
    private bool _sheatheBuffer = false;
    public bool _combatActionBuffer = false;
    /// <summary>
    /// Holds the time at which the next attack is allowed, not the time of the last click.
    /// </summary>
    private float _lastClickedTime = 0f;
    /// <summary>
    /// Set by an air attack; it blocks further attacks until Handle_CombatControl detects the
    /// ground.
    /// </summary>
    private bool _isAirAttacked = false;

    private Player _mainPlayer;
    private PlayerMove _pMove;
    private PlayerInventory _pInventory;
    private PlayerEquipment _pEquipment;
    private PlayerVisual _pVisual;

    /// <summary>
    /// These are kept between frames and read without a null check, so the scan needs at least one
    /// slot tagged Weapon and one tagged Shield.
    /// </summary>
    private EquipData _foundWeaponEquip = null;
    private EquipData _foundShieldEquip = null;

    [Header("Equipped Weaponry")]
    private ScriptableWeapon _equippedWeapon = null;
    private ScriptableShield _equippedShield = null;
    private bool _isUnarmed = true;

    [Header("Melee Weapon Params")]
    public GameObject _meleeHitBox = null;
    [SerializeField] private float _JumpAttackJumpForce = 0f;
    [SerializeField] private float _JumpAttackFowardForce = 0f;
    [SerializeField] private float _JumpAttackJumpGravityMultiply = 0f;

    [Header("Ranged Weapon Params")]
    public Transform _rangeWeaponBulletPos = null;
    [SerializeField] private ParticleSystem _rangeWeaponParticleSystem = null;

    #region Unity Callbacks
    private void Awake()
    {
        _mainPlayer = GetComponent<Player>();
        _pMove = GetComponent<PlayerMove>();
        _pInventory = GetComponent<PlayerInventory>();
        _pEquipment = GetComponent<PlayerEquipment>();
        _pVisual = GetComponent<PlayerVisual>();
        // Must run before the first Update, which replaces _scriptableWeaponType with the equipped
        // weapon's type.
        _unarmedWeaponType = _scriptableWeaponType;
    }

    private void Update()
    {
        Handle_CheckForEquippedWeaponry();
        Handle_WeaponSheatheControl();
        Handle_CombatControl();
    }
    #endregion Unity Callbacks

    private void Handle_CheckForEquippedWeaponry()
    {
        // When several slots share a tag, the last one in the array wins.
        for (int i = 0; i < _pEquipment._equips.Length; i++)
        {
            if (_pEquipment._equips[i]._equipTag == "Weapon")
            {
                _foundWeaponEquip = _pEquipment._equips[i];
            }

            if (_pEquipment._equips[i]._equipTag == "Shield")
            {
                _foundShieldEquip = _pEquipment._equips[i];
            }
        }

        if (_foundWeaponEquip._scriptableEquip != null)
        {
            // A swapped weapon drops the projectile of the one before it.
            if (_rangeWeaponParticleSystem && _equippedWeapon != _foundWeaponEquip._scriptableEquip)
            {
                Destroy(_rangeWeaponParticleSystem.gameObject);
                _rangeWeaponParticleSystem = null;
            }

            // The cast throws if the Weapon slot holds equipment that is not a ScriptableWeapon.
            _equippedWeapon = (ScriptableWeapon)_foundWeaponEquip._scriptableEquip; // Scriptable Object casting to its derived type!

            // Update weapon data!
            _combatMoveDampen = _equippedWeapon.weaponType._combatMoveDampen;
            _attackSwingCooldown = _equippedWeapon.weaponType._attackSwingCooldown;
            _maxComboResetBuffer = _equippedWeapon.weaponType._maxComboResetBuffer;

            _scriptableWeaponType = _equippedWeapon.weaponType;
            _meleeHitBox.transform.localScale = _scriptableWeaponType._hitboxScale;

            // The projectile object is created on the first frame a ranged weapon is seen, and is
            // reused until the weapon changes.
            if (_rangeWeaponParticleSystem == null && _equippedWeapon.weaponType._combatType == WeaponCombatType.Ranged)
            {
                GameObject _bullet = Instantiate(_equippedWeapon._rangedProjectile.gameObject);

                _bullet.transform.SetParent(_rangeWeaponBulletPos);
                _bullet.transform.localPosition = Vector3.zero;
                _bullet.transform.localRotation = Quaternion.identity;

                _rangeWeaponParticleSystem = _bullet.GetComponent<ParticleSystem>();
                // The projectile's DamageCollider is given this player as its parent object.
                _bullet.GetComponent<DamageCollider>()._parentObject = this.gameObject;
            }

            _isUnarmed = false;
        }
        else
        {
            if (_rangeWeaponParticleSystem)
            {
                Destroy(_rangeWeaponParticleSystem.gameObject);
                _rangeWeaponParticleSystem = null;
            }

            _scriptableWeaponType = _unarmedWeaponType;
            _combatMoveDampen = _scriptableWeaponType._combatMoveDampen;
            _attackSwingCooldown = _scriptableWeaponType._attackSwingCooldown;
            _maxComboResetBuffer = _scriptableWeaponType._maxComboResetBuffer;

            _meleeHitBox.transform.localScale = _scriptableWeaponType._hitboxScale;
            _equippedWeapon = null;

            _isUnarmed = true;
        }

        if (_foundShieldEquip._scriptableEquip != null)
        {
            _equippedShield = (ScriptableShield)_foundShieldEquip._scriptableEquip;
        }
        else
        {
            _equippedShield = null;
        }
    }

    /// <summary>
    /// When SyncVar _currentSheathCondition changes on this player!
    /// </summary>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    private void OnWeaponSheatheChange(WeaponSheathCondition oldValue, WeaponSheathCondition newValue)
    {
        if (newValue == WeaponSheathCondition.Unsheathed)
        {
           // The hook plays the clip on each client that receives the new value, so it uses a
           // local crossfade and not a command.
           _pVisual.Local_CrossFadeAnim($"{_scriptableWeaponType._weaponTypeSheatheClipHandle}", 0f, 2);
        }

        if (newValue == WeaponSheathCondition.Sheathed)
        {
            _pVisual.Local_CrossFadeAnim($"{_scriptableWeaponType._weaponTypeUnsheatheClipHandle}", 0f, 2);
        }
    }

    #region Weapon Sheathe Handler
    [ClientCallback]
    private void Handle_WeaponSheatheControl()
    {
        if(!isLocalPlayer) return; // Ensure that only local player can run this! This could also be done with host authority, but authority model is just for solo prot. games!

        if (_mainPlayer._bufferingStatus)
            return;

        if (_mainPlayer._isHurt)
            return;

        if (_mainPlayer._inChat)
            return;

        if (_mainPlayer._inUI)
            return;

        // The buffer is read before the decrement, so the frame in which the timer crosses zero
        // still counts as buffered.
        _sheatheBuffer = _currentSheatheTimer > 0f;

        if (_currentSheatheTimer > 0) _currentSheatheTimer -= 0.1f * Time.deltaTime;  // Update timer

        if (_sheatheBuffer)
            return;

        if (_currentSheathCondition == WeaponSheathCondition.Sheathed) // Player is already sheathed!
        {
            // Left click or Z unsheathes, but only Z sheathes again; the return stops the same
            // press from reaching the sheathe check below.
            if(Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Z))
            {
                Cmd_SheatheWeapon(WeaponSheathCondition.Unsheathed); // Player should now be holding their weapon!
                _currentSheatheTimer = _sheatheBufferTimer;
                return;
            }
        }

        if (_currentSheathCondition == WeaponSheathCondition.Unsheathed)
        {
            if (Input.GetKeyDown(KeyCode.Z)) 
            {
                Cmd_SheatheWeapon(WeaponSheathCondition.Sheathed); // Player should be sheathed now!
                // Sheathing restarts the combo at the first swing.
                _currentSwingState = SwingState.Swing_One;
                _currentSheatheTimer = _sheatheBufferTimer;
            }
        }
    }

    /// <summary>
    /// Update the players sheathe status
    /// </summary>
    /// <param name="_sheatheType"></param>
    [Command]
    private void Cmd_SheatheWeapon(WeaponSheathCondition _sheatheType)
    {
        // Setting the SyncVar on the server sends it to clients, which then run
        // OnWeaponSheatheChange.
        _currentSheathCondition = _sheatheType;
    }
    #endregion Player Weapon Sheathe Handler

    #region Combat Status Inhibitor
    /// <summary>
    /// When our status is being impeded, we will reset our combat cycle!
    /// </summary>
    [TargetRpc]
    public void Target_ResetCombatConditions()
    {
        // The server calls this on the owning client only.
        Reset_CombatConditions();
    }

    /// <summary>
    /// Reset our combat state
    /// </summary>
    [ClientCallback]
    public void Reset_CombatConditions()
    {
        _currentSwingState = SwingState.Swing_One;
        _pVisual.Cmd_CrossFadeAnim("Empty", 0f, 3);
    }
    #endregion Reset Combat Resets

    #region Combat Control
    [ClientCallback]
    private void Handle_CombatControl()
    {
        if(!isLocalPlayer) return; // Ensure that only local player can run this! This could also be done with host authority, but authority model is just for solo prot. games!

        if (_mainPlayer._isHurt)
            return; 

        if (_mainPlayer._inChat)
            return;

        if (_mainPlayer._bufferingStatus)
            return;

        if (this._currentSheathCondition != WeaponSheathCondition.Unsheathed)
            return;

        // True while the cooldown set by the last attack has not yet passed.
        _combatActionBuffer = Time.time < _lastClickedTime;

        //-- MELEE WEAPON CONTROLS
        if (_isUnarmed || _equippedWeapon.weaponType._combatType == WeaponCombatType.Melee)
        {
            // Example: a max buffer of 1.35 drains at 1.25 per second, so the combo resets about
            // 1.08 seconds after the last swing.
            if (_currentComboResetBuffer > 0f) _currentComboResetBuffer -= 1.25f * Time.deltaTime;

            if (_currentComboResetBuffer <= 0f)
            {
                _currentComboResetBuffer = 0f;
                _currentSwingState = SwingState.Swing_One;
            }

            // Apply a soft movement lock for when we land on the ground after an air attack!
            if(_pMove.RayGroundCheck() == true && _isAirAttacked == true)
            {
                _pMove.Apply_MovementLockCondition(MovementLockType.Soft_lock, 0.4f);
                _pVisual.Cmd_CrossFadeAnim("airLand", 0.45f, 3);
                _isAirAttacked = false;
            }

            // Holding the button attacks repeatedly; the cooldown check in Init_MeleeAttack paces
            // the swings.
            if (Input.GetMouseButton(0))
            {
                Init_MeleeAttack();
            }

        }

        //-- RANGED WEAPON CONTROLS 
        if (_scriptableWeaponType._combatType == WeaponCombatType.Ranged)
        {
            if (Input.GetMouseButton(0))
            {
                Init_RangedAttack();
            }
        }
    }
    #endregion Combat Control
  
    #region Ranged Combat
    [ClientCallback]
    private void Init_RangedAttack()
    {
        if (Player._mainPlayer._inUI || Player._mainPlayer._inChat)
            return;

        // Any movement lock, including the soft lock after an air attack lands, blocks attacking.
        if (_pMove._movementLockType != MovementLockType.None)
            return;

        if (Time.time < _lastClickedTime)
            return;

        // Slows the player to _combatMoveDampen below the base speed while attacking.
        _pMove.AlterMoveSpeed(_pMove.baseNormalSpeed - _combatMoveDampen, 0.95f);
        // Example: with a 0.8 cooldown at time 10, the next attack is allowed from 10.8.
        _lastClickedTime = Time.time + _attackSwingCooldown;

        // The clip name is the weapon type's attack handle followed by the swing state's integer
        // value plus one; ranged attacks never advance the swing state.
        _pVisual.Cmd_CrossFadeAnim($"{_scriptableWeaponType._weaponTypeAttackClipHandle}{(int)_currentSwingState + 1}", _scriptableWeaponType._smoothBetweenClips, 3);
    }

    /// <summary>
    /// Request to shoot ranged attack 
    /// </summary>
    /// <param name="_pos"></param>
    [Command]
    private void Cmd_ShootRangedAttack(Vector3 _pos, Vector3 _rotation)
    {
        _rangeWeaponBulletPos.position = _pos;
        _rangeWeaponBulletPos.localRotation = Quaternion.Euler(_rotation);
        _rangeWeaponParticleSystem.Play();
    }

    // Animation event action to call when we are mid attack!
    /// <summary>
    /// Note: This is an animation event!
    /// </summary>
    public void _InitShootRangedAttack()
    {
        // Needs a ranged weapon to be equipped, since only then does
        // Handle_CheckForEquippedWeaponry create the particle system.
        _rangeWeaponParticleSystem.Play();
    }
    #endregion Ranged Combat

    #region Melee Combat

    [ClientCallback]
    private void Init_MeleeAttack()
    {
        if (Player._mainPlayer._inUI || Player._mainPlayer._inChat)
            return;

        if (_pMove._movementLockType != MovementLockType.None)
            return;

        if (Time.time < _lastClickedTime)
            return;

        if (_isAirAttacked == true)
        {
            return;
        }

        // More than 1.5 of air time, or an active jump, turns this swing into an air attack.
        if(_pMove._airTime > 1.5f || _pMove._isJumping == true)
        {
            _pMove._movementLockType = MovementLockType.Soft_lock;  // Player can move around mid air but not control their velocity!

            // Apply some forces to the players rigidbody when we have attacked!
            _pMove.InitJump(_JumpAttackJumpForce, _JumpAttackFowardForce, _JumpAttackJumpGravityMultiply);
            _isAirAttacked = true;
        }

        // The flag is set directly on the local animator and not through a command.
        _pVisual._visualAnimator.SetBool("_isAirAttack", _isAirAttacked);

        if (_isAirAttacked == false)
        {
            // The clip suffix is the current swing state's value plus one, then the state
            // advances; after the swing at Swing_Three the increment passes Swing_Three and the
            // check below wraps it back to Swing_One.
            _pVisual.Cmd_CrossFadeAnim($"{_scriptableWeaponType._weaponTypeAttackClipHandle}{(int)_currentSwingState + 1}", _scriptableWeaponType._smoothBetweenClips, 3);
            _currentSwingState++;   // Progress our combo
        }
        else // Player is performing an air attack!
        {
            // An air attack plays the jump clip and the fixed attack4 clip in place of the combo
            // clip.
            _pVisual.Cmd_CrossFadeAnim("Jump");
            _pVisual.Cmd_CrossFadeAnim("attack4", 0f, 3);
        }

        _pMove.AlterMoveSpeed(_pMove.baseNormalSpeed - _combatMoveDampen, 1.15f);

        _lastClickedTime = Time.time + _attackSwingCooldown;

        if (_currentSwingState > SwingState.Swing_Three) _currentSwingState = SwingState.Swing_One; // Reset combo back to start

        // An air attack always leaves the combo at its first swing.
        if (_isAirAttacked == true) _currentSwingState = SwingState.Swing_One;

        // Every attack refills the reset buffer, so the combo continues only while each swing
        // follows the last within the buffer's drain time.
        _currentComboResetBuffer = _maxComboResetBuffer;
    }
    #endregion Melee Combat
}
