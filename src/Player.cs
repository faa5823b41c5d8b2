/*
 * Networked player root component: it caches its sibling components, syncs the nickname, hurt flag
 * and condition states, and reacts to their changes through SyncVar hooks. On the server,
 * TakeDamage lowers health on the StatusEntity, knocks the player back through PlayerMove and sets
 * _isHurt, which is cleared 0.15 seconds later. Clients see that change in OnPlayerHurt. Every
 * frame on clients, Update derives the UI, chat and buffering flags and updates the name tag
 * relative to the static _mainPlayer, which OnStartLocalPlayer assigns. Profile data is saved when
 * the local player stops, unless the application has lost focus.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

//--------------------------------------------//

//---------CORE BASE_PLAYER--------------------//
public class Player : NetworkBehaviour, ITakeDamage
{
    //Base References
    PlayerMove _pMove;
    PlayerStats _pStats;
    PlayerCombat _pCombat;
    PlayerVisual _pVisual;
    StatusEntity _statusEntity;

    /// <summary>
    /// Assigned the local player's instance in OnStartLocalPlayer. Handle_NameTag on every player
    /// copy measures distance and level against it, and does nothing while it is unset.
    /// </summary>
    public static Player _mainPlayer { get; private set; }
    //-------------SyncVars----------------------//
    //basics
    [Header("Player General Params")]
    [SyncVar] public string _nickname = "null";
    /// <summary>
    /// Set true by TakeDamage and cleared 0.15 seconds later by Refresh_HurtCondition; while it is
    /// true, further damage is ignored.
    /// </summary>
    [SyncVar(hook = nameof(OnPlayerHurt))] public bool _isHurt = false;
    [SyncVar(hook = nameof(OnGameConditionChange))] public GameCondition _currentGameCondition = GameCondition.Loading_Game;
    [SyncVar(hook = nameof(OnPlayerConditionChange))] public PlayerCondition _currentPlayerCondition = PlayerCondition.Connecting;
    [SyncVar(hook = nameof(OnVersusConditionChange))] public VersusCondition _currentVersusCondition = VersusCondition.Pve;
    public bool _inUI = false;
    public bool _inChat = false;
    /// <summary>
    /// Handle_PlayerConditions recomputes these flags every frame on clients, but _inUI and _inChat
    /// are refreshed only on the local player's instance.
    /// </summary>
    public bool _bufferingStatus = false;
    public bool _actionBuffer = false;
    [SyncVar] public bool _isHostPlayer = false; 

    [Header("Player World UI")]
    [SerializeField] Text _nicknameText = null;

    #region CALLBACK_SECTION__FUNCTIONS

    /// <summary>
    /// The red tint is held by switching shader refresh off. Switching refresh back on when the
    /// flag clears lets the model return to its normal shading.
    /// </summary>
    void OnPlayerHurt(bool oldBool, bool newBool)
    {
        _pVisual._visualAnimator.SetBool("_isHurt", newBool);

        if (newBool == true)
        {
            _pVisual._raceModelRenderMod.GlowTintShader(Color.red);
            _pVisual._raceModelRenderMod._RefreshShader = false;
            _hurtCloudEffect.Play();
        }
        else
        {
            _pVisual._raceModelRenderMod.Enable_RefreshShader();
        }
    }

    /// <summary>
    /// Only the local player shows or hides the loading screen, but every copy, local or remote,
    /// renders its model only while the condition is In_Game.
    /// </summary>
    void OnGameConditionChange(GameCondition oldCondition, GameCondition newCondition)
    {
        if (isLocalPlayer)
        {
            if(newCondition == GameCondition.Loading_Game)
            {
                LoadSceneManager._current.Init_LoadScreen();
            }

            if (newCondition == GameCondition.In_Game)
            {
                LoadSceneManager._current.Disable_LoadScreen();
                _pMove.Reset_MovementAnimations();
            }
        }

        _pVisual.RenderPlayerModel(newCondition == GameCondition.In_Game ? true : false);

    }

    void OnPlayerConditionChange(PlayerCondition oldCondition, PlayerCondition newCondition)
    {
    }

    void OnVersusConditionChange(VersusCondition oldCondition, VersusCondition newCondition)
    {
    }

    void Awake()
    {
        _pMove = GetComponent<PlayerMove>();
        _pStats = GetComponent<PlayerStats>();
        _pCombat = GetComponent<PlayerCombat>();
        _pVisual = GetComponent<PlayerVisual>();
        _statusEntity = GetComponent<StatusEntity>();
    }

    #endregion

    #region CONNECT/DISCONNECT_SECTION__FUNCTIONS

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        // True only where this instance runs as both server and client, that is, on a host.
        _isHostPlayer = (isServer && isClient);
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        
        _mainPlayer = this;

        LoadSceneManager._current.Init_LoadScreen();
    }

    public override void OnStopLocalPlayer()
    {
        base.OnStopLocalPlayer();

        // Focus loss sets _checkQuit until focus comes back; while it is set, profile data is not
        // saved on stop.
        if (!_checkQuit)
        {
            ProfileDataManager._current.Save_ProfileData();
        }
    }

    bool _checkQuit = false;
    void OnApplicationFocus(bool focus)
    {
        _checkQuit = !focus;
    }

    #endregion

    #region UPDATE_SECTION__FUNCTIONS

    void Update()
    {
        Handle_PlayerConditions();
        Handle_NameTag();
    }

    [ClientCallback]
    void Handle_PlayerConditions()
    {
        if (!NetworkClient.active) return;

        // Example: a player still in Connecting counts as buffering even when the game condition
        // is already In_Game.
        _bufferingStatus = (_currentPlayerCondition == PlayerCondition.Connecting || _currentGameCondition == GameCondition.Loading_Game) ? true : false;

        if (isLocalPlayer)
        {
            // The local player counts as in UI while either the tab menu or the host console is
            // open.
            _inUI = TabMenu._current._isOpen || HostConsole._current._isOpen ? true : false;

            _inChat = (GetComponent<ChatBehaviour>().focusedInChat || HostConsole._current._focusedInInput) ? true : false;
        }

        _actionBuffer = _pCombat._combatActionBuffer == true ? true : false;
    }

    string _lvlDisp;

    [ClientCallback]
    void Handle_NameTag() //lightweight version
    {
        if (!NetworkClient.active) return;

        if (!_mainPlayer) return;

        // The tag hides for a player in a different scene from the local player, or for any player
        // not In_Game. Otherwise it shows only within 25.95 units of the local player.
        if (gameObject.scene != _mainPlayer.gameObject.scene || _currentGameCondition != GameCondition.In_Game)
        {
            _nicknameText.transform.parent.gameObject.SetActive(false);
            return;
        }

        float _calcPosDistance = Vector3.Distance(transform.position, _mainPlayer.transform.position);

        if(_calcPosDistance <= 25.95f)
        {
            _nicknameText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            _nicknameText.transform.parent.gameObject.SetActive(false);
        }

        // Disparity is this player's level minus the local player's. The checks run in rising
        // order, so the last match wins: below -2 is lime, -2 to 4 is yellow, 5 and 6 are orange,
        // and 7 or more is red. Example: levels 12 and 5 give 7, which is red.
        int _levelDisparity = (_pStats._currentLevel - _mainPlayer._pStats._currentLevel);

        if (_levelDisparity < -2) _lvlDisp = "<color=lime>(lv-" + _pStats._currentLevel + ")</color>"; // lower

        if (_levelDisparity >= -2) _lvlDisp = "<color=yellow>(lv-" + _pStats._currentLevel + ")</color>"; // close the same

        if (_levelDisparity >= 5) _lvlDisp = "<color=orange>(lv-" + _pStats._currentLevel + ")</color>"; // high

        if (_levelDisparity >= 7) _lvlDisp = "<color=red>(lv-" + _pStats._currentLevel + ")</color>"; // imposible red

        _nicknameText.text = _nickname + " <b>" + _lvlDisp + "</b>";
    }

    #endregion

    #region PLAYER_COMBAT_PARAMS

    /// <summary>
    /// Damage of zero or less only shows a miss text and leaves health and state unchanged.
    /// </summary>
    [ServerCallback]
    public void TakeDamage(DamageStruct _damage)
    {
        if (!NetworkServer.active) return;

        if (_isHurt == true) return;// safety for dodgeing roll

        if(_damage._damageValue <= 0)
        {
            _statusEntity.Rpc_DisplayMissFloatText();
            return;
        }

        // Health is floored at zero: 10 health taking 15 damage gives -5, which is stored as 0.
        int calculationDamage = _statusEntity._currentHealth - _damage._damageValue;

        if (!(calculationDamage > 0)) calculationDamage = 0;
        
        //update current health
        _statusEntity._currentHealth = calculationDamage;

        // Players airborne for more than one second get different jump values and a longer soft
        // lock (0.95 s) than grounded players (0.65 s).
        if (_pMove._airTime > 1f)
        {
            _pMove.Target_InitJump(12.5f, -UnityEngine.Random.Range(10f, 15f), 65.5f);
            _pMove.Target_LockMovement(MovementLockType.Soft_lock, 0.95f);
        }
        else
        {
            _pMove.Target_InitJump(25.5f, -UnityEngine.Random.Range(15f, 18f), 55.5f);
            _pMove.Target_LockMovement(MovementLockType.Soft_lock, 0.65f);
        }

        // The synced flag fires OnPlayerHurt on clients. The Invoke below clears it, so the player
        // can be hit again after 0.15 seconds.
        _isHurt = true;

        _pCombat.Target_ResetCombatConditions();

        _pVisual.Rpc_CrossFadeAnim("hurtKnocked", 0, 1);

        Invoke("Refresh_HurtCondition", 0.15f);
    }

    [ServerCallback]
    void Refresh_HurtCondition()
    {
        if (!NetworkServer.active) return;
        _isHurt = false;
    }

    #endregion

    #region PLAYER_EFFECTS_COMPONENT

    [Header("Player Effects")]
    public ParticleSystem _levelupEffect = null;
    public ParticleSystem _hurtCloudEffect = null;

    #endregion
}
