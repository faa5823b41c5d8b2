/*
 * Holds a networked on/off state in the synced _triggerEnabled flag and fires the on or off
 * UnityEvent when it changes. The server changes it from physics contacts when no interaction key
 * is required, or toggles it when OnInteract runs, and invokes the events itself. Clients
 * receiving the new value run OnTriggerEnable to invoke them too. An optional reset timer switches
 * the trigger off after a delay and then blocks contact handling briefly.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class InteractTrigger : NetworkBehaviour, IInteractable
{
    [Header("Network Interact Trigger")]
    [SerializeField] private UnityEvent _OnTriggerEvent;
    [SerializeField] private UnityEvent _OffTriggerEvent;
    // BOOLS //
    [SerializeField, SyncVar(hook = nameof(OnTriggerEnable))] private bool _triggerEnabled = false;
    [SyncVar] public bool _requireInteractionKey = false;
    [SerializeField] private bool _oneTimeOnly = false;
    [SerializeField] private bool _playerOnlyTrigger = true;
    // TIMER //
    [Header("Trigger Timer")]
    [SerializeField] private int _resetTimer = 0;
    private bool _timerBuffer = false;

    /*   INIT TRIGGER INFO  */
    private void Awake()
    {
        // Reads the serialized inspector value at Awake, so a key requirement set later does not
        // move the object onto the Interactable layer.
        if (_requireInteractionKey)
        {
            gameObject.layer = LayerMask.NameToLayer("Interactable");
        }

        _triggerEnabled = false;

        if (transform.parent != null)
        {
            transform.SetParent(null);
        }
    }
    /*   INIT TRIGGER INFO  */

    /*   APPLY TRIGGER INFO TO SYNVAR  */
    private void OnTriggerEnable(bool _oldBool, bool _newBool)
    {
        if (_newBool)
        {
            _OnTriggerEvent.Invoke();
        }
        if (!_newBool)
        {
            // With _oneTimeOnly set, the hook only ever fires the on event.
            if (_oneTimeOnly)
            {
                return;
            }
            _OffTriggerEvent.Invoke();
        }
    }
    /// <summary>
    /// Toggles the state; when the trigger is on and _oneTimeOnly is set, the call does nothing, so
    /// the trigger stays on.
    /// </summary>
    public void Init_InvokeTrigger()
    {
        if (!_triggerEnabled)
        {
            _OnTriggerEvent.Invoke();
            _triggerEnabled = true;
        }
        else if (_triggerEnabled)
        {
            if (_oneTimeOnly)
            {
                return;
            }
            _OffTriggerEvent.Invoke();
            _triggerEnabled = false;
        }
    }
    [ServerCallback]
    private void OnTriggerStay(Collider other)
    {
        // ONLY IF TRIGGER DOESN'T USE INTERACTION KEY //
        if (!_requireInteractionKey)
        {
            // Runs on the server every physics step while a collider overlaps; a running timer or
            // its lockout skips all handling.
            if (_timerBuffer)
            {
                return;
            }
            // PLAYERS ONLY TRIGGER //
            bool _playerDetect = false;
            // Player-only triggers accept the PlayerObject layer; otherwise CreepObject colliders
            // count too.
            if (_playerOnlyTrigger)
            {
                _playerDetect = other.gameObject.layer == LayerMask.NameToLayer("PlayerObject");
            }
            else
            {
                _playerDetect = other.gameObject.layer == LayerMask.NameToLayer("PlayerObject") || other.gameObject.layer == LayerMask.NameToLayer("CreepObject");
            }

            if (!_playerDetect)
            {
                return;
            }
            if (!_triggerEnabled)
            {
                _OnTriggerEvent.Invoke();
                _triggerEnabled = true;
            }
            if (_resetTimer > 0)
            {
                // The coroutine sets _timerBuffer before its first wait, so later steps return
                // early instead of stacking timers.
                StartCoroutine(TriggerTimer(_resetTimer)); // SENDS TIMER INFORMATION //
            }
        }
    }
    [ServerCallback]
    private void OnTriggerExit(Collider other)
    {
        // ONLY IF TRIGGER DOESN'T USE INTERACTION KEY //
        if (!_requireInteractionKey)
        {
            // Leaving the volume during a timer or its lockout is ignored.
            if (_timerBuffer)
            {
                return;
            }
            // PLAYERS ONLY TRIGGER //
            bool _playerDetect = false;
            if (_playerOnlyTrigger)
            {
                _playerDetect = other.gameObject.layer == LayerMask.NameToLayer("PlayerObject");
            }
            else
            {
                _playerDetect = other.gameObject.layer == LayerMask.NameToLayer("PlayerObject") || other.gameObject.layer == LayerMask.NameToLayer("CreepObject");
            }

            if (!_playerDetect)
            {
                return;
            }
            if (_triggerEnabled)
            {
                if (_oneTimeOnly)
                {
                    return;
                }
                _OffTriggerEvent.Invoke();
                _triggerEnabled = false;
            }
        }
    }
    /*   APPLY TRIGGER INFO TO SYNVAR  */

    /*   PROCESS TIMER INFO  */
    [ServerCallback]
    private IEnumerator TriggerTimer(int _timer)
    {
        // Example with _resetTimer 3: three one-second waits, then the off event, then a 1.25
        // second lockout, so contacts count again after 4.25 seconds; this path does not check
        // _oneTimeOnly.
        if (_timerBuffer)
        {
            yield break;
        }
        int _buffer = _timer;
        _timerBuffer = true;
        while (_buffer > 0)
        {
            yield return new WaitForSeconds(1f);
            _buffer--;
        }
        _OffTriggerEvent.Invoke();
        _triggerEnabled = false;

        yield return new WaitForSeconds(1.25f);
        _timerBuffer = false;
    }
    /*   PROCESS TIMER INFO  */

    public void OnInteract(NetworkIdentity _netID)
    {
        Init_InvokeTrigger();
    }
    public void UnspawnObject()
    {
    }
}
