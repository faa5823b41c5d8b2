/*
 * Each frame on the local client, this checks for one interactable collider near the player, shows
 * a context prompt and, when the interact key is held, sends the matching command: pick up an
 * item, use a portal or fire a trigger. After a request, a client-side buffer blocks further input
 * for a fixed time. On the server, a pickup first checks that the sender is within range of the
 * item. It then either records the item and asks the client to request it, or adds currency
 * directly.
 */
using Mirror;
using UnityEngine;

/* This class requests interactions between the player and any interactable objects within the game scene. */
public class PlayerInteract : NetworkBehaviour
{
    private Player _player;
    private PlayerMove _pMove;
    private PlayerCombat _pCombat;
    private PlayerInventory _pInventory;
    private PlayerVisual _pVisual;
    /// <summary>
    /// While true, all interact handling stops and the prompt is hidden.
    /// </summary>
    private bool _bufferCommandRequest = false;

    #region Cached Callbacks
    private void Awake()
    {
        _player = GetComponent<Player>();
        _pInventory = GetComponent<PlayerInventory>();
        _pMove = GetComponent<PlayerMove>();
        _pCombat = GetComponent<PlayerCombat>();
        _pVisual = GetComponent<PlayerVisual>();
    }

    /* Handle Client Interact Requests */
    private void Update() => Handle_InteractControl();
    #endregion

    #region Command Buffers
    // This function buffers repeated commands being sent to the server, some animations will have to disable commands until they've completed playing.[CLIENT]
    [ClientCallback]
    void Init_CommandBuffer(float time)
    {
        // A call made while a buffer is running is ignored, so the first duration stands. For
        // example, a 4.65 s request made during a 0.25 s buffer changes nothing.
        if (!IsInvoking(nameof(Refresh_CommandBufferRequester)))
        {
            _bufferCommandRequest = true;

            Invoke(nameof(Refresh_CommandBufferRequester), time);
        }
    }

    /* Buffer timed countdown. [CLIENT] */
    [ClientCallback]
    private void Refresh_CommandBufferRequester()
    {
        _bufferCommandRequest = false;
    }
    #endregion

    /* Client handles input requests for interactions within the game world. */
    [ClientCallback]
    private void Handle_InteractControl()
    {
        if (!isLocalPlayer) { return;}
        if (_player._inChat || _player._inUI || _player._bufferingStatus || _bufferCommandRequest) 
        {
            InGameUI._current.ContextPrompt(false, string.Empty);
            return; 
        }

        bool _interactKey = Input.GetKey(InputControlManager.current.interact);
        PhysicsScene _scene = gameObject.scene.GetPhysicsScene();
        // The array holds one entry, so at most one collider is considered each frame.
        Collider[] _hitColliders = new Collider[1];
        // The sphere has a 2.35 radius and includes trigger colliders on the "Interactable" layer.
        _scene.OverlapSphere(transform.position, 2.35f, _hitColliders, LayerMask.GetMask("Interactable"), QueryTriggerInteraction.Collide);

        for (int _h = 0; _h < _hitColliders.Length; _h++)
        {
            if(_hitColliders[_h] != null)
            {
                if (_hitColliders[_h].gameObject.TryGetComponent<ItemObject>(out ItemObject _item))
                {
                    // An item tagged to another identity ends the loop. Items never show a prompt
                    // here.
                    if(_item._taggedID && _item._taggedID != netIdentity) { break; }

                    if (_interactKey)
                    {
                        Cmd_InteractWithItemObject(netIdentity, _item.netIdentity);
                        Init_CommandBuffer(0.25f);
                    }
                    break;
                }

                if (_hitColliders[_h].gameObject.TryGetComponent<Portal>(out Portal _portal))
                {
                    if(_pMove._isJumping) { return; } // Do not request if the player is currently preparing a jump(teleport)
                    if (!_portal._isPortalOpen) { return; }

                    InGameUI._current.ContextPrompt(true, "TELEPORT");
                    if (_interactKey)
                    {
                        // The platform constraint is dropped for 0.1 s so the player is not held
                        // in place during the teleport.
                        GetComponent<PlayerGroundConstraint>().Init_ResetConstraint(0.1f);
                        Cmd_InteractWithPortal(netIdentity, _portal);

                        _pVisual.Cmd_CrossFadeAnim("Idle");
                        // A portal with a non-empty sub-scene gets the longer 4.65 s buffer. Any
                        // other portal gets 0.65 s.
                        if (_portal._scenePortal._subScene != string.Empty)
                        {
                            Init_CommandBuffer(4.65f);
                        }
                        else
                        {
                            Init_CommandBuffer(0.65f);
                        }
                    }
                    break;
                }

                if(_hitColliders[_h].gameObject.TryGetComponent<InteractTrigger>(out InteractTrigger _triggerID))
                {
                    // Triggers that do not need the key are not handled here.
                    if (!_triggerID._requireInteractionKey) { return; }

                    InGameUI._current.ContextPrompt(true, "INTERACT");
                    if (_interactKey)
                    {
                        Cmd_InteractWithTrigger(_triggerID.netIdentity);
                        Init_CommandBuffer(0.85f);
                    }
                    break;
                }
            }
            else
            {
                InGameUI._current.ContextPrompt(false, string.Empty);
            }
        }

        // Hides the prompt in the same frame that a request starts the buffer.
        if (_bufferCommandRequest) { InGameUI._current.ContextPrompt(false, string.Empty); }
    }

    #region Client Interactions
    /* Request Interaction with Trigger. [CLIENT] */
    [Command]
    void Cmd_InteractWithTrigger(NetworkIdentity _triggerID)
    {
        var _trigger = _triggerID.GetComponent<InteractTrigger>();
        _trigger.Init_InvokeTrigger();
    }

    /* Request Interaction with Portal [CLIENT] */
    [Command]
    void Cmd_InteractWithPortal(NetworkIdentity _playerID, Portal _portal) 
    {
        // The weapon is sheathed on the server before the portal runs. The portal gets the
        // server-side identity.
        _pCombat._currentSheathCondition = WeaponSheathCondition.Sheathed;
        _portal.OnInteract(netIdentity);
    }

    /* Request Interaction with ItemObject [CLIENT] */
    [Command]
    void Cmd_InteractWithItemObject(NetworkIdentity _playerID, NetworkIdentity _itemObjNetdID) 
    {
        ItemObject _item = _itemObjNetdID.GetComponent<ItemObject>();
        PhysicsScene _scene = gameObject.scene.GetPhysicsScene();
        // The buffer has one slot per allowed connection. Overlaps beyond that count are not
        // returned.
        Collider[] _hitColliders = new Collider[NetworkServer.maxConnections];
        // A 3.25 radius around the item, larger than the client's 2.35, so a request made at the
        // edge of the client's range still passes.
        int _hitCount = _scene.OverlapSphere(_item.transform.position, 3.25f, _hitColliders, LayerMask.GetMask("PlayerObject"), QueryTriggerInteraction.Collide);

        if (_hitColliders[0] != null)
        {
            for (int _h = 0; _h < _hitCount; _h++)
            {
                // The sender's own identity: the one the client sends is not trusted.
                if (_hitColliders[_h].GetComponent<NetworkIdentity>() == netIdentity)
                {
                    if (_item._isPickedUp) { return; }
                    if (!_item._canPickUp) { return; }

                    if (_item._currencyDropAmount <= 0)
                    {
                        // The quantity is at least 1, so 0 becomes 1. The grant is recorded on the
                        // server before the client is told to request the item.
                        _pInventory._grantedPickups.Add(new ItemStruct { _itemName = _item._itemName, _itemQuantity = Mathf.Max(_item._itemQuantity, 1) });
                        Target_PickupRequest(_item);
                    }
                    else
                    {
                        _pInventory.AddCurrency(_item._currencyDropAmount);
                        string _message = $"Picked up {GameManager._current._statLogics._currencyName}. (+{_item._currencyDropAmount})";
                        GetComponent<ChatBehaviour>().Target_GameLogicMessaage(_message);
                    }

                    // The item is notified after the grant. The break stops the scan once the
                    // sender is found.
                    _item.OnInteract(netIdentity);
                    break;
                }
            }
        }
    }

    /* Request Item Pickup */
    [TargetRpc]
    void Target_PickupRequest(ItemObject _itemObj)
    {
        // Built on the client from the item object's fields. Unlike the server record, the
        // quantity is not raised to at least 1.
        ItemStruct _newItem = new ItemStruct
        {
            _itemName = _itemObj._itemName,
            _itemMaxQuantity = _itemObj._itemMaxQuantity,
            _itemQuantity = _itemObj._itemQuantity,
            _attack = _itemObj._attackStat,
            _defense = _itemObj._defenseStat,
            _magicAttack = _itemObj._magicAttackStat,
            _rangedAttack = _itemObj._rangedAttackStat,
        };

        // Sends the item back to the server through PlayerInventory's command.
        _pInventory.Cmd_GetItem(_newItem, 0, false);
    }    
    #endregion
}
