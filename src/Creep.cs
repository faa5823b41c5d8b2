/*
 * Defines the shared server and client behaviour of a networked creep. On the server,
 * OnStartServer runs SetCreepData from the assigned ScriptableCreep. Each client instead looks up
 * the asset by the synced _creepName and runs the same calculation, so max stats are computed
 * locally while name, condition and target are SyncVars. SetCreepData spawns the visual model,
 * hands off to subclasses through Set_ExternalCreepData, then calls OnSpawn. Damage flows from
 * TakeDamage to OnHurt or OnDeath. Death awards experience and drops once, sets Dead and raises
 * _respawnBuffer for 3.5 s, which CreepSpawner checks before respawning.
 */
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// <para> Base creep behavior / visual behavior.</para>
/// </summary>
[RequireComponent(typeof(StatusEntity))]
[RequireComponent(typeof(ItemDropEntity))]
public abstract class Creep : NetworkBehaviour, ITakeDamage {

    public ScriptableCreep _scriptableCreep = null;
    [Header("Base Creep Paramaeters")]
    [SyncVar] public string _creepName;

    /// <summary>
    /// Synced to clients. The server sets Dead on death, CreepSpawner sets Respawning, and OnSpawn
    /// returns it to Idle.
    /// </summary>
    [SyncVar] public CreepCondition _currentCreepCondition = CreepCondition.Idle;
    private CreepHostilityCondition _creepHostilityCondition = CreepHostilityCondition.Hostile;

    [Header("Player Targeting")] 
    [SyncVar] public NetworkIdentity _targetedNetObj = null;
    /// <summary>
    /// Player credited with experience and drops on death. TakeDamage also retargets to this
    /// player, and Apply_OnDeathServerParams clears it.
    /// </summary>
    public Player _playerTagged = null;
    
    [Header("Creep Stats")]
    public int _creepLevel = 0;
    private int _maxHealth;
    /// <summary>
    /// Clamps any zero or negative value to 1, so a computed -3 becomes 1.
    /// </summary>
    public int _MaxHealth {
        get { return _maxHealth; }
        set {
            if (value <= 0) {
                value = 1;
            }

            _maxHealth = value;
        }
    }

    private int _maxMana;
    /// <summary>
    /// Same clamp as _MaxHealth: zero or negative becomes 1.
    /// </summary>
    public int _MaxMana {
        get { return _maxMana; }
        set {
            if (value <= 0) {
                value = 1;
            }

            _maxMana = value;
        }
    }

    public int _attack { get; set; }
    public int _defense { get; set; }
    public float _evasionChance { get; set; }
    public float _critChance { get; set; }

    public ScriptableCombatElement _combatElement = null;

    [Header("Creep UI")]
    [SerializeField] private Text _creepTag = null;
    /// <summary>
    /// Rich-text level label, rebuilt every client frame by Handle_CreepNameTag.
    /// </summary>
    private string _lvlDisp;

    public RenderModify _rendModify;
    [Header("Base Creep Visuals")]
    public Animator _creepAnim = null;
    [SerializeField] private ParticleSystem _spawnInEffect = null;
    public ParticleSystem _hurtEffect = null;
    public GameObject _creepModel;

    /// <summary>
    /// Raised for 3.5 s after death. CreepSpawner skips respawning a dead creep while it is true.
    /// </summary>
    public bool _respawnBuffer;

    public virtual void Awake() {
        _statusEntity = GetComponent<StatusEntity>();
        _itemDropEntity = GetComponent<ItemDropEntity>();
        _rendModify = GetComponent<RenderModify>();
    }

    private StatusEntity _statusEntity;
    private ItemDropEntity _itemDropEntity;

    public override void OnStartServer() {
        base.OnStartServer();

        // CreepSpawner assigns the asset before NetworkServer.Spawn, so creeps it creates have it
        // set here.
        if (_scriptableCreep) {
            SetCreepData();
        }
    }

    public override void OnStartClient() {
        base.OnStartClient();
        // Clients only receive the name, so the asset is looked up by it, and ?? passes an empty
        // string instead of null. On a host this runs after OnStartServer, so SetCreepData runs
        // twice; Spawn_CreepModel's existing-model check keeps it to a single model.
        _scriptableCreep = GameManager._current.LocateCreep(_creepName ?? "");
        if (_scriptableCreep != null) {
            SetCreepData();
        }
        else {
            Debug.LogError("Creep not found: (" + _creepName + "). Is it missing or a typo?");
        }
    }

    public void SetCreepData() {
        // local scriptableCreep assignment
        _creepLevel = _scriptableCreep._creepLevel;
        _combatElement = _scriptableCreep._combatElement;
        _creepHostilityCondition = _scriptableCreep._creepHostilityCondition;

        // create quick logic assignment
        float maxHP_Mod = Mathf.Pow(GameManager._current._statLogics._maxHealth_Mod, _creepLevel);
        int calcMAX_HP = Mathf.FloorToInt(GameManager._current._statLogics._baseMaxHealth * maxHP_Mod);
        int NoMod_HP = (calcMAX_HP + 15);
        int RawHealthMod = (int) ((_scriptableCreep._healthMultiplier * NoMod_HP) / 1.35f) + 5;

        _MaxHealth = RawHealthMod;

        // With the default mana multiplier 1.02 at level 1: 1.02 / 1.35 = 0.76, truncated to 0,
        // plus 5 = 5. Mana grows linearly with level, while health grows exponentially.
        int RawManaMod = (int) ((_scriptableCreep._manaMultiplier * _creepLevel) / 1.35f) + 5;
        _MaxMana = RawManaMod;

        // Only the server writes the synced name and the current health and mana. Clients keep
        // just the maxima computed above.
        if (isServer) {
            _creepName = _scriptableCreep._creepName;
            _statusEntity._currentHealth = _maxHealth;
            _statusEntity._currentMana = _maxMana;
        }

        // The int cast truncates toward zero, so small products fall to the +1 floor. For
        // multiplier 2 at level 5: 10 / 1.35 = 7.4 gives 7 + 1 = 8 attack, and 10 / 1.65 = 6.06
        // gives 6 + 1 = 7 defense.
        _attack = (int) ((_scriptableCreep._attackMultiplier * _creepLevel) / 1.35f) + 1;
        _defense = (int) ((_scriptableCreep._defenseMultiplier * _creepLevel) / 1.65) + 1;
        _evasionChance = (0.1f * _scriptableCreep._evasionChanceMultiplier);

        // hierarchy / href
        Spawn_CreepModel();

        // for child behaviors to use
        Set_ExternalCreepData();
        // Set_ExternalCreepData runs after stats and model exist so subclasses can read them.
        // OnSpawn then resets current stats on the server and plays the spawn effect on clients.
        OnSpawn();
    }

    /// <summary>
    /// <para> Create's creeps hierarchal visual</para>
    /// </summary>
    private void Spawn_CreepModel() {
        // return folkes if creep has no model associated to it
        if (!_scriptableCreep._creepVisualObject) {
            return;
        }

        // Prevents a second model when SetCreepData runs again on the same object, as it does on a
        // host.
        if (_creepModel) {
            return;
        }

        // Created as a child at the creep's origin. Update later detaches it while the creep is
        // alive.
        _creepModel = Instantiate(_scriptableCreep._creepVisualObject, transform);
        _creepModel.transform.localPosition = Vector3.zero;
        _rendModify._objModel = _creepModel;
        _rendModify._skinnedObjRenders = _creepModel.GetComponentsInChildren<SkinnedMeshRenderer>();

        // If the visual has no Animator, _creepAnim keeps its inspector value, which SpawnInEffect
        // and Rpc_CrossFadeAnim then use.
        if (_creepModel.GetComponent<Animator>()) {
            _creepAnim = _creepModel.GetComponent<Animator>();
        }

        ColorAdjustShader_Profile creepAdjustParams = _scriptableCreep._creepColor;
        _rendModify.Apply_ColorAdjustShaderParams(_h: creepAdjustParams._hue,
            _s: creepAdjustParams._saturation, _b: creepAdjustParams._brightness, _c: creepAdjustParams._contrast);
        _rendModify._setVisualScale = _scriptableCreep._creepVisualScale;
        // The hurt effect is scaled uniformly, so a cloud scale of 2 gives (2, 2, 2).
        _hurtEffect.gameObject.transform.localScale = Vector3.one * _scriptableCreep._creepHurtCloudScale;
    }

    /// <summary>
    /// <para> Creap's creep stuffs that are better suited for monobehavior </para>
    /// </summary>
    public virtual void Update() {
        Handle_CreepNameTag();
        
        // While alive, the model is unparented and eased toward the creep root each frame. At 60
        // fps, t is about 20.5 × 0.0167 ≈ 0.34 of the remaining gap; at frame times of 1/20.5 s or
        // longer, t clamps to 1 and the model snaps. When dead it is reparented, which lets
        // Disable_ModelRend find its renderers through GetComponentsInChildren.
        if (_creepModel) {
            if (_statusEntity._currentHealth > 0) {
                _creepModel.transform.position =
                    Vector3.Lerp(_creepModel.transform.position, transform.position, 20.5f * Time.deltaTime);
                _creepModel.transform.rotation = transform.rotation;
                _creepModel.transform.SetParent(null);
            }
            else {
                _creepModel.transform.SetParent(transform);
            }
        }
    }

    /// <summary>
    /// <para> Let's the player know the creeps name / level </para>
    /// </summary>
    [ClientCallback]
    private void Handle_CreepNameTag() {
        // Exits early on a dedicated server, before a local player exists, and for creeps outside
        // the local player's scene.
        if (!NetworkClient.active) return;

        if (!Player._mainPlayer) {
            return;
        }

        if (this.gameObject.scene != Player._mainPlayer.gameObject.scene) {
            return;
        }

        // A dead creep hides its tag regardless of distance.
        if (_statusEntity._currentHealth <= 0) {
            _creepTag.transform.parent.gameObject.SetActive(false);
            return;
        }

        float visualDist = Vector3.Distance(transform.position, Player._mainPlayer.transform.position);
        // The tag shows only within 25.95 units of the local player.
        if (visualDist <= 25.95f) {
            _creepTag.transform.parent.gameObject.SetActive(true);
        }
        else {
            _creepTag.transform.parent.gameObject.SetActive(false);
        }

        // level handling
        PlayerStats _currentStats = Player._mainPlayer.GetComponent<PlayerStats>();
        // Later checks overwrite earlier ones, so the highest matching band wins. For a level 10
        // creep: player 13 (−3) gives lime, player 12 (−2) yellow, player 5 (+5) orange, and
        // player 3 (+7) red.
        int lvlDifference = (_creepLevel - _currentStats._currentLevel);
        if (lvlDifference < -2) {
            _lvlDisp = $"<color=lime>(lv-{_creepLevel})</color>";
        }

        if (lvlDifference >= -2) {
            _lvlDisp = $"<color=yellow>(lv-{_creepLevel})</color>";
        }

        if (lvlDifference >= 5) {
            _lvlDisp = $"<color=orange>(lv-{_creepLevel})</color>";
        }

        if (lvlDifference >= 7) {
            _lvlDisp = $"<color=red>(lv-{_creepLevel})</color>";
        }

        _creepTag.text = _creepName + " <b>" + _lvlDisp + "</b>";
    }

    /// <summary>
    /// <para> Instantly kill any creep on the server that has fallen to a Y position of -125 or below </para>
    /// </summary>
    [ServerCallback]
    public virtual void FixedUpdate() {
        if (!NetworkServer.active) return;
        
        if (transform.position.y <= -125.0f) {
            _statusEntity._currentHealth = 0;
        }
    }

    /// <summary>
    /// <para> Resets creep respawn buffer (Avoids eating up network). </para>
    /// </summary>
    [ServerCallback]
    public void Refresh_RespawnBuffer() {
        if (!NetworkServer.active) return;
        
        // Cleared by the Invoke scheduled in Apply_OnDeathServerParams, whose string must match
        // this method's name.
        _respawnBuffer = false;
    }

    /// <summary>
    /// <para> Send's creep execution data to client </para>
    /// </summary>
    public virtual void OnSpawn() {
        // Runs on every spawn and respawn. CreepSpawner sets Respawning before calling this, and
        // this sets it back to Idle.
        if (isServer) {
            _statusEntity._currentHealth = _maxHealth;
            _statusEntity._currentMana = _maxMana;
            _currentCreepCondition = CreepCondition.Idle;
        }

        // play the spawn in visual
        SpawnInEffect();
    }

    /// <summary>
    /// <para> Handles spawn in visual on clients </para>
    /// </summary>
    [ClientCallback]
    public void SpawnInEffect() {
        // Returns on a dedicated server and for model-less creeps, so only clients with a model
        // play the effect.
        if (!NetworkClient.active) return;
        if (!_creepModel) {
            return;
        }

        Enable_ModelRend();
        _creepAnim.CrossFade("Idle", 0);
        // _RefreshScale is switched off before the (0, 8.85, 0) start scale is set. It is
        // re-enabled 0.95 s later through Enable_RefreshScale, invoked on RenderModify by name, so
        // that method must exist there under that name.
        _rendModify._RefreshScale = false;
        _creepModel.SetActive(true);
        _creepModel.transform.localScale = new Vector3(0.0f, 8.85f, 0);
        _spawnInEffect.Play();
        _rendModify.GlowTintShader(Color.white);
        _rendModify.Invoke("Enable_RefreshScale", 0.95f);
    }

    /// <summary>
    /// <para> Server -> Client CrossFadeAnim call </para>
    /// </summary>
    [ClientRpc]
    public void Rpc_CrossFadeAnim(string _animName, float _animFadeTime, int _animLayer) =>
        _creepAnim.CrossFade(_animName, _animFadeTime, _animLayer);

    /// <summary>
    /// <para> Client Proceedure: face creeps network object target obj </para>
    /// </summary>
    public void LookAt_TargetedNetObj() {
        if (!_targetedNetObj) {
            return;
        }

        // The height difference is zeroed so the creep only turns around the vertical axis. At 60
        // fps each call covers about 25.5 × 0.0167 ≈ 0.43 of the remaining angle.
        Vector3 _lookTarget = _targetedNetObj.transform.position - transform.position;
        _lookTarget.y = 0;
        transform.rotation =
            Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(_lookTarget), 25.5f * Time.deltaTime);
    }

    /// <summary>
    /// <para> initial damage calculations from localTargetedObject </para>
    /// </summary>
    [ServerCallback]
    public virtual void TakeDamage(DamageStruct _damage) {
        if (!NetworkServer.active) return;
        
        // The target is taken from _playerTagged, not from anything in the damage struct.
        if (_playerTagged) {
            _targetedNetObj = _playerTagged.netIdentity;
        }

        // Zero or negative values show a miss text, but the subtraction below still runs, so a
        // zero hit leaves health unchanged.
        if (_damage._damageValue <= 0) {
            _statusEntity.Rpc_DisplayMissFloatText();
        }

        _statusEntity._currentHealth -= _damage._damageValue;
        // Health may go below zero. Any hit that leaves it at or below zero counts as death,
        // including hits on an already dead creep, which OnDeath filters out.
        if (_statusEntity._currentHealth <= 0) {
            Rpc_CrossFadeAnim("Death", 0.15f, 0);
            OnDeath();
        }
        else {
            Rpc_CrossFadeAnim("Hurt", 0.01f, 0);
            OnHurt();
        }
    }

    /// <summary>
    /// <para> Controls creeps death animations / server executions.</para>
    /// </summary>
    [ServerCallback]
    public void Apply_OnDeathServerParams() {
        if (!NetworkServer.active) return;
        
        // Experience and drops read _playerTagged, so they must run before it is cleared below.
        DispatchExperience();

        _itemDropEntity.DropItem(_scriptableCreep._scriptableItemTable, DispatchExpTargetedIdentity());

        _targetedNetObj = null;
        _playerTagged = null;

        _currentCreepCondition = CreepCondition.Dead;
        // The IsInvoking check keeps only one pending reset, so a repeat death cannot restart the
        // 3.5 s window.
        if (!IsInvoking("Refresh_RespawnBuffer")) {
            _respawnBuffer = true;
            Invoke("Refresh_RespawnBuffer", 3.5f);
        }
    }

    /// <summary>
    /// <para> Controls creeps death animations / player exec. activations</para>
    /// </summary>
    public virtual void OnDeath() {
        // Deactivate visual
        if (_creepModel) {
            // Renderers are hidden 1.85 s after the Death crossfade starts. This visual part runs
            // on every call, even for an already dead creep.
            _rendModify._RefreshScale = false;
            Invoke(nameof(Disable_ModelRend), 1.85f);
        }

        // do not apply if creep is dead
        if (_currentCreepCondition == CreepCondition.Dead) return;

        Apply_OnDeathServerParams();
    }

    /// <summary>
    /// <para> Awards experience to the tagged player </para>
    /// </summary>
    private void DispatchExperience() {
        if (!_playerTagged) {
            return;
        }

        PlayerStats _currentStats = _playerTagged.GetComponent<PlayerStats>();
        StatLogics _currentGameLogics = GameManager._current._statLogics;

        int _expGainDisp = 0;

        // do experience logic checks
        for (int i = 0; i < _currentGameLogics._expGainTable._expGains.Length; i++) {
            ExperienceGain _currentExperienceGain = _currentGameLogics._expGainTable._expGains[i];
            if (_creepLevel >= _currentExperienceGain._levelRange_floor &&
                _creepLevel <= _currentExperienceGain._levelRange_ceiling) {
                // calculate the base experience based on the creeps level
                float _currentLevel_Growth_Modifier =
                    Mathf.Pow(_currentGameLogics._mainLevel_GrowthModifier, _creepLevel);
                // Example with base 100, growth 1.2 and level 2: 1.2² = 1.44, floor(144) = 144. A
                // 50% entry gives 72, and an experience multiplier of 1.5 makes 108.
                int calculatedExperience_ToNext =
                    Mathf.FloorToInt(_currentGameLogics._mainLevel_BaseExperience * _currentLevel_Growth_Modifier);
                _expGainDisp = calculatedExperience_ToNext;

                float gainPercentage = _currentExperienceGain._experienceGainPercentage / 100.0f;
                _expGainDisp = (int) (gainPercentage * _expGainDisp);

                break;
            }
        }

        // finalize
        _expGainDisp = (int) (_expGainDisp * _scriptableCreep._experienceMultiplier);
        _currentStats.GainExp(_expGainDisp, _creepLevel);
    }

    /// <summary>
    /// Returns the tagged player's identity as the drop recipient, or null when nobody is tagged.
    /// </summary>
    private NetworkIdentity DispatchExpTargetedIdentity() {
        NetworkIdentity _networkIdentity;

        if (_playerTagged) {
            _networkIdentity = _playerTagged.netIdentity;
        }
        else {
            _networkIdentity = null;
        }

        return _networkIdentity;
    }

    private void Disable_ModelRend() {
        if (!_creepModel) {
            return;
        }

        // Searches from the creep root, which reaches the model's renderers only after Update has
        // reparented the model on death.
        SkinnedMeshRenderer[] _renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        // Disable the renderers
        foreach (var r in _renderers) {
            if (r != null) {
                r.enabled = false;
            }
        }
    }

    /// <summary>
    /// <para> Turn's the model renderers back on </para>
    /// </summary>
    private void Enable_ModelRend() {
        if (!_creepModel) {
            return;
        }

        // On a host the creep may sit in a scene the local player isn't in, or spawn before the
        // local player exists, so its renderers stay hidden.
        if (this.isServer && this.isClient) {
            if (!Player._mainPlayer || this.gameObject.scene != Player._mainPlayer.gameObject.scene) {
                return;
            }
        }

        SkinnedMeshRenderer[] _renderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        // Enable the renderers
        foreach (var r in _renderers) {
            if (r != null) {
                r.enabled = true;
            }
        }
    }

    /// <summary>
    /// Called at the end of SetCreepData after stats and model are set, just before OnSpawn.
    /// </summary>
    public abstract void Set_ExternalCreepData();

    public abstract void OnAggro();

    public abstract void OnAttack();

    /// <summary>
    /// Called by TakeDamage on the server after a non-fatal hit and the Hurt animation RPC.
    /// </summary>
    public abstract void OnHurt();
}
