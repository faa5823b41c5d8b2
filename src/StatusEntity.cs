using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ConditionData
{
    public ScriptableCondition _scriptableCondition;
    /// <summary>
    /// Seconds remaining; counts down each frame for non permanent conditions.
    /// </summary>
    public float _currentDuration; // -- The current state of the duration
    /// <summary>
    /// Seconds accumulated toward the next tick; reset to 0 when a tick fires.
    /// </summary>
    public float _currentRepeatRate;
}

public partial class StatusEntity : NetworkBehaviour
{
    [Header("Conditions / Buffs")] public List<ConditionData> _appliedConditions = new();
    /// <summary>
    /// Clients rebuild their local conditions from this list, so its indices are expected to line
    /// up with _appliedConditions.
    /// </summary>
    public readonly SyncList<string> _syncConditions = new(); // -- Used to update the client's conditions locally
    public ScriptableCondition _debugCondition;

    [Header("Status Entity Params")]
    [SyncVar(hook = nameof(OnHealthChange))]
    public int _currentHealth;

    [SyncVar(hook = nameof(OnManaChange))] public int _currentMana;

    // -- Entity types
    [HideInInspector] public Player _isPlayer;
    [HideInInspector] public Creep _isCreep;
    PlayerStats _pStats;

    // -- Health bar params
    [Header("Healthbar / UI")] 
    [SerializeField] private GameObject _healthBarObject = null;
    [SerializeField] private Image _healthBarFill = null;
    private float _healthFillAmount;

    [Header("Targeting")] public bool _isTargeted = false;

    // -- Hook Functions
    void OnHealthChange(int oldValue, int newValue)
    {
        // -- If its a Player, render floating text
        if (_isPlayer)
        {
            // -- If the data is new value is less than the old value;
            if (newValue < oldValue)
                Spawn_FloatingText(2, oldValue, newValue); // -- Spawn custom floating text
        }

        // -- If its a Creep, render floating text
        if (_isCreep)
        {
            var _entityRenderModify = _isCreep.GetComponent<RenderModify>();

            if (newValue < oldValue)
            {
                // Only pure clients run the hurt reaction here; the host server plays it through
                // its own combat code, so it is not played twice.
                if (isClientOnly) _isCreep.OnHurt(); // -- Locally calculated so that the client's creep, animation-wise acts instantenously
                Spawn_FloatingText(1, oldValue, newValue); // -- Spawn custom floating text
            }

            if (newValue <= 0)
                _isCreep.OnDeath();

            // Reaching full health outside a scale refresh is treated as the creep spawning back
            // in.
            if (newValue >= _isCreep._MaxHealth && !_entityRenderModify._RefreshScale)
                _isCreep.SpawnInEffect();
        }
    }

    void OnManaChange(int oldValue, int newValue)
    {
    }

    /// <summary>
    /// Player or Creep is cached once; an entity with neither gets no clamping, text or health bar
    /// logic.
    /// </summary>
    void Awake()
    {
        if (gameObject.TryGetComponent(out Player _p))
        {
            _isPlayer = _p;
            _pStats = GetComponent<PlayerStats>();
        }

        if (gameObject.TryGetComponent(out Creep _c))
        {
            _isCreep = _c;
        }
    }

    void Start()
    {
        // Subscribe first, then replay entries already present, because initial SyncList data
        // arrives before Start and would not raise the callback.
        _syncConditions.Callback += OnConditionsUpdated;
        
        for (var i = 0; i < _syncConditions.Count; i++)
        {
            OnConditionsUpdated(SyncList<string>.Operation.OP_ADD, i, string.Empty, _syncConditions[i]);
        }
    }

    void Update()
    {
        Handle_ServerParams();
        Handle_AppliedConditions();

        if (Input.GetKeyDown(KeyCode.F3) && _debugCondition)
            _debugCondition.Apply_ConditionToEntity(this);
    }

    // -- Server updates their server parameters for all clients
    [ServerCallback]
    void Handle_ServerParams()
    {
        // Redundant with ServerCallback but keeps the method from running on clients if the
        // attribute is removed.
        if (!NetworkServer.active) return;
        
        // Mana is clamped at 0, but health is never clamped below 0, so death checks use <= 0.
        if (_currentMana <= 0)
            _currentMana = 0;

        if (_isPlayer)
        {
            // -- Set health to max
            if (_currentHealth >= _pStats._statStruct._maxHealth)
                _currentHealth = _pStats._statStruct._maxHealth;

            if (_currentMana >= _pStats._statStruct._maxMana)
                _currentMana = _pStats._statStruct._maxMana;

            // -- Refill on login
            if (_isPlayer._currentPlayerCondition == PlayerCondition.Connecting)
            {
                _currentHealth = _pStats._statStruct._maxHealth;
                _currentMana = _pStats._statStruct._maxMana;
            }
        }

        if (_isCreep)
        {
            if (_currentHealth > _isCreep._MaxHealth)
                _currentHealth = _isCreep._MaxHealth;

            if (_currentMana > _isCreep._MaxMana)
                _currentMana = _isCreep._MaxMana;

            // Same refill for creeps during respawn; this is what drives health to max and fires
            // SpawnInEffect on clients.
            if (_isCreep._currentCreepCondition == CreepCondition.Respawning)
            {
                _currentHealth = _isCreep._MaxHealth;
                _currentMana = _isCreep._MaxMana;
            }
        }
    }
    
    // -- Client handle their local parameters that the server sends in updating
    private void LateUpdate() => Handle_HealthBar();
    
    [ClientCallback]
    void Handle_HealthBar()
    {
        if (!NetworkClient.active) return;

        if (!GameManager._current) return;
        if (!Player._mainPlayer) return;
        if (!_healthBarObject) return;

        // Bars are hidden for entities in other scenes, where several scenes are loaded on one
        // server.
        if (gameObject.scene != Player._mainPlayer.gameObject.scene)
        {
            _healthBarObject.SetActive(false);
            return;
        }

        // Stays 0 for the local player, so the check below hides the bar, and the fill division
        // gives infinity or NaN without throwing.
        var _maxHealth = 0;

        if (_isPlayer)
        {
            // -- We do not want our current healthbar to spawn and be rendered anywhere within our own screen
            if (isLocalPlayer)
            {
                _healthBarObject.SetActive(false);
            }
            else _maxHealth = _pStats._statStruct._maxHealth;
        }

        if (_isCreep)
        {
            // -- Check scriptable creep to see if need to show up
            if (_isCreep._scriptableCreep)
            {
                _maxHealth = _isCreep._MaxHealth;

                if (!_isCreep._scriptableCreep._showHealthBar || _currentHealth <= 0)
                {
                    _healthBarObject.SetActive(false);
                    return;
                }
                else
                {
                    var _barTransform = _healthBarObject.transform;

                    _barTransform.localPosition =
                        new Vector3
                        (
                            _barTransform.localPosition.x,
                            _isCreep._scriptableCreep._healthBarYPosition,
                            _barTransform.localPosition.z
                        );

                    _barTransform.localScale = _isCreep._scriptableCreep._healthBarSize;
                }
            }
        }

        // The bar shows only while damaged and alive; full or dead hides it.
        if (_currentHealth >= _maxHealth || _currentHealth <= 0)
        {
            _healthBarObject.SetActive(false);
        }
        else
        {
            _healthBarObject.SetActive(true);
        }

        // Example: 30 of 120 health gives a fill of 0.25.
        _healthFillAmount = (float)_currentHealth / (float)_maxHealth;
        _healthBarFill.fillAmount = _healthFillAmount;
    }

    // -- Combat Rpc functions
    [ClientRpc]
    public void Rpc_DisplayMissFloatText()
    {
        // Colour index 0 and size 6, smaller than the damage numbers.
        GameManager._current.Spawn_FloatingText("miss", transform.position, 0, 6f);
    }

    // -- Handles updating applied conditions during playtime, i.e; the tick-rate of damage from a burn
    void Handle_AppliedConditions()
    {
        // Both lists must be non empty; conditions are only processed while the sync list mirrors
        // them.
        if (_appliedConditions.Count <= 0) return;
        
        // -- Cancel the applied conditions if missing the equivalent count on the sync list
        if (_syncConditions.Count <= 0) return; 

        // -- If the entity is dead, cancel the condition without performing the condition effect.
        if (_currentHealth <= 0)
        {
            // On death each condition's start effect runs once more; ScriptableCombatStatCondition
            // ignores it because health is 0. Counting down, so removing at i skips no entry.
            for (int i = _appliedConditions.Count - 1; i >= 0; i--)
            {
                ConditionData _condDat = _appliedConditions[i];
                _condDat._scriptableCondition.Init_ConditionEffect(this);

                // SyncList may only be changed on the server; clients wait for the removal to
                // sync.
                if (!isServer) continue; // -- Prevents this call from erroring on client, allow server to do this step.
                
                _syncConditions.RemoveAt(i);
            }
            
            return;
        }

        for (int i = _appliedConditions.Count - 1; i >= 0; i--)
        {
            ConditionData _condDat = _appliedConditions[i];

            // -- If the condition is not permanent, deduct current duration and render when duration is over
            if (!_condDat._scriptableCondition._isPermanent)
            {
                if (_condDat._currentDuration > 0)
                    _condDat._currentDuration -= Time.deltaTime;

                // Expired conditions end here; the applied list is not trimmed in this method,
                // only the synced list.
                if (_condDat._currentDuration <= 0)
                {
                    _condDat._scriptableCondition.End_ConditionEffect(this);

                    if (isServer) // -- Prevents this call from erroring on client, allow server to do this step.
                        _syncConditions.RemoveAt(i);
                    continue;
                }
            }

            // With a repeat rate of 0 or less the condition never ticks; its effect comes only
            // from being applied.
            if (_condDat._scriptableCondition._repeatRate > 0) // -- Default repeat rate is >= 1, else condition is consumed.
            {
                if (_condDat._currentRepeatRate >= _condDat._scriptableCondition._repeatRate)
                {
                    _condDat._scriptableCondition.Init_ConditionEffect(this);
                    _condDat._currentRepeatRate = 0;
                }
                else
                {
                    _condDat._currentRepeatRate += Time.deltaTime;
                }
            }
        }
    }

    // -- Player parameters
    void Spawn_FloatingText(int _setColorIndex, int _oldValue, int _newValue)
    {
        if (!Player._mainPlayer) return;
        if (gameObject.scene != Player._mainPlayer.gameObject.scene) return;

        // Shows the amount lost: 80 to 65 displays "15".
        int _healthLost = _oldValue - _newValue;
        GameManager._current.Spawn_FloatingText($"{_healthLost}", transform.position, _setColorIndex, 9f);
    }
}
