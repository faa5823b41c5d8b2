/*
 * Drives a dropped item that lives on the server and is mirrored to clients. At spawn the server
 * gives it an upward impulse with a small random sideways push and keeps pickup off until a
 * delayed call turns it back on. Each frame the server runs two timers: a tag timer that clears
 * the tagged owner, then a destroy timer that starts the mesh flashing and finally unspawns the
 * object. OnInteract schedules the unspawn and tells every client to pull the item toward the
 * player who picked it up. SyncVar hooks rebuild the visual when the name or currency amount
 * changes.
 */
using UnityEngine;
using System;
using Mirror;

public class ItemObject : NetworkBehaviour, IInteractable {

    // References - Attached Components: Header Title : Item Object General Parameters
    [Header("Item Object General Parameters")]
    [SyncVar] public NetworkIdentity _taggedID;
    [SyncVar(hook = nameof(OnItemNameApply))]
    public string _itemName;
    [SyncVar] public int _itemQuantity;
    [SyncVar] public int _itemMaxQuantity;
    [SyncVar(hook = nameof(OnCurrencyApply))]
    public int _currencyDropAmount;
    [HideInInspector] public ScriptableItem _foundItem;
    [HideInInspector] public NetworkIdentity _playerPickupParentID;
    public bool _isPickedUp = false;
    //Header Title: Equipment Sync Parameters
    [Header("Equipment Sync Parameters")]
    [SyncVar] public int _attackStat;
    [SyncVar] public int _defenseStat;
    [SyncVar] public int _magicAttackStat;
    [SyncVar] public int _rangedAttackStat;

    // References - Can Be Obtained From Another Script
    private ItemObjectVisual _itemObjVisual = null;

    // Item Object Bools
    public bool _canPickUp = true;

    // References - Physics: Header Title: Item Object Physics
    [Header("Item Object Physics")]
    public Rigidbody _rb = null;
    [SerializeField] float _gravityMultiplier = 3.5f;
    [SerializeField] float _jumpForceAtSpawn = 16.5f;
    bool _canCheckGround = false;

    // Item Object Timers: Header Title: Item Object Timers
    [Header("Item Object Timers")]
    [SerializeField] float _tagResetTimer = 6.5f;
    [SerializeField] float _destroyObjectTimer = 35.5f;
    bool _beginDestroy = false;
    /// <summary>
    /// Both countdowns drop by 3.25 per second. With the defaults, the tag clears after 6.5 / 3.25
    /// = 2 seconds and the object is removed about 35.5 / 3.25 ≈ 10.9 seconds later.
    /// </summary>
    float _currentTagResetTimer;
    float _currentDestroyObjectTimer;


    #region ***Server Item Unspawn Calls***

    [ServerCallback]
    public void OnInteract(NetworkIdentity _netID){

        if (!NetworkServer.active) return;

        if (!IsInvoking(nameof(UnspawnObject))) {
            // The guard stops repeated interactions within the 0.6 second delay from queuing
            // several unspawns.
            Invoke(nameof(UnspawnObject), 0.6f);
        }

        // The RPC runs only on clients (a host included), so the server marks the pickup itself;
        // everyone then starts the fly-to-player motion before the object is gone.
        _canPickUp = false;
        _isPickedUp = true;
        _playerPickupParentID = _netID;
        Rpc_Pickup(_netID);
    }

    [ServerCallback]
    public void UnspawnObject(){

        if (!NetworkServer.active) return;

        // Unspawning removes the object from clients before the server copy is destroyed.
        NetworkServer.UnSpawn(gameObject);
        Destroy(gameObject);
    }

    #endregion


    #region ***Server SyncVar Hook Functions***

    /// <summary>
    /// Fires when the synced name changes, and rebuilds the visual only on a real change of value.
    /// </summary>
    void OnItemNameApply(string _oldString, string _newString){

        if (_newString != _oldString) {
            _itemObjVisual.Apply_ItemObjectVisual();
        }
    }

    void OnCurrencyApply(int _oldAmount, int _newAmount){
        
        if (_newAmount != _oldAmount) {
            _itemObjVisual.Apply_ItemObjectVisual();
        }
    }

    #endregion


    void Awake(){
        _itemObjVisual = GetComponent<ItemObjectVisual>();
    }

    void Start(){

        // Only the server simulates physics; clients stay kinematic until a pickup turns their
        // body back on.
        _rb.isKinematic = !isServer;

        if (isServer) {
            _rb.AddForce(UnityEngine.Random.Range(-0.8f, 0.8f), _jumpForceAtSpawn, UnityEngine.Random.Range(-0.8f, 0.8f), ForceMode.Impulse);
            Invoke(nameof(Enable_GroundCheckToVelocityZero), 1.65f);
            _currentTagResetTimer = _tagResetTimer;
            _currentDestroyObjectTimer = _destroyObjectTimer;
            // Pickup stays off until Enable_GroundCheckToVelocityZero runs 1.65 seconds later,
            // which also arms the ground stop.
            _canPickUp = false;
        }
    }

    void Update(){

        //Timer for the removal of the item
        Handle_TimerParams();
    }

    [ServerCallback]
    void Handle_TimerParams(){

        if (!NetworkServer.active) return;

        if (_isPickedUp) {
            return;
        }

        // A null or destroyed tag counts as false, so an untagged item goes straight to the
        // destroy countdown. A tagged item returns early each frame until its tag timer runs out.
        if (_taggedID) {
        
            if (_currentTagResetTimer > 0f) {
                _currentTagResetTimer -= 3.25f * Time.deltaTime;
            }

            if (_currentTagResetTimer <= 0f) {
                _beginDestroy = true;
                _taggedID = null;
                _currentTagResetTimer = 0f;
            }

            return;
        }
        else {
            _beginDestroy = true;
        }

        if (_beginDestroy) {

            if (_currentDestroyObjectTimer > 0f) {
                _currentDestroyObjectTimer -= 3.25f * Time.deltaTime;
            }

            // With the defaults the flash threshold is 35.5 / 4.5 ≈ 7.9, reached about 8.5 seconds
            // into the countdown, which leaves roughly 2.4 seconds of flashing.
            if (_currentDestroyObjectTimer <= _destroyObjectTimer / 4.5f && !_itemObjVisual._flashItemMesh) {
                _itemObjVisual._flashItemMesh = true;
            }

            if (_currentDestroyObjectTimer <= 0f) {
                _currentDestroyObjectTimer = 0f;
                UnspawnObject();
            }
        }
    }

    [ServerCallback]
    void Enable_GroundCheckToVelocityZero(){

        if (!NetworkServer.active) return;

        _canCheckGround = true;
        _canPickUp = true;
    }

    void FixedUpdate(){

        // Clients run this only after a pickup, when each one moves the item locally toward the
        // player.
        if (!isServer && !_isPickedUp) {
            return;
        }

        _rb.AddForce(0f, -_gravityMultiplier, 0f, ForceMode.Impulse);

        if (_isPickedUp) {
            // The collider is turned off so the item can pass through anything on its way to the
            // player.
            GetComponent<CapsuleCollider>().enabled = false;
            Vector3 _direction = _playerPickupParentID.gameObject.transform.position - transform.position;
            // The direction is in world space, so the force is applied in world axes.
            _rb.AddForce(_direction.normalized * 14.5f, ForceMode.Force);
        }

        Handle_CheckItemObjectCollider();
    }

    void Init_FollowPlayerOnPickup() => _itemObjVisual._followPlayerOnPickup = true;

    [ServerCallback]
    void Handle_CheckItemObjectCollider(){

        if (!NetworkServer.active) return;

        if (!isServer) {
            return;
        }

        if (_isPickedUp) {
            return;
        }

        Vector3 _origin = new Vector3(transform.position.x, transform.position.y, transform.position.z);

        PhysicsScene _physicsScene = gameObject.scene.GetPhysicsScene();
        if(_physicsScene.Raycast(_origin, Vector3.down, 0.85f, LayerMask.GetMask("ItemObject"), QueryTriggerInteraction.UseGlobal)) {
            Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * 3.5f;
            randomOffset.y = 0;
        }

        // Velocity is zeroed near the ground only once the spawn delay has armed the check, so the
        // spawn arc is not cut short.
        if (_physicsScene.Raycast(_origin, Vector3.down, 1.25f, LayerMask.GetMask("Ground"), QueryTriggerInteraction.UseGlobal)) {
            if (_canCheckGround) {
                _rb.velocity = Vector3.zero;
            }
        }

        if (transform.position.y <= -125f) {
            UnspawnObject();
        }
    }

    //Server
    [ServerCallback]
    public void SetItemData(ItemStruct _itemStruct){

        // Copying into SyncVars sends the values to clients, and assigning the name fires its hook
        // there.
        if (!NetworkServer.active) return;

        _itemName = _itemStruct._itemName;
        _itemMaxQuantity = _itemStruct._itemMaxQuantity;
        _itemQuantity = _itemStruct._itemQuantity;
        _attackStat = _itemStruct._attack;
        _defenseStat = _itemStruct._defense;
        _magicAttackStat = _itemStruct._magicAttack;
        _rangedAttackStat = _itemStruct._rangedAttack;
    }

    //For Clients
    [ClientRpc]
    void Rpc_Pickup(NetworkIdentity _netID){

        _canPickUp = false;
        _isPickedUp = true;

        _playerPickupParentID = _netID;

        // On a host the visual is reparented to this object and the flashing stops.
        if (isServer) {
            _itemObjVisual._flashItemMesh = false;
            _itemObjVisual._itemVisualObject.gameObject.transform.SetParent(transform);
        }
        
        StopAllCoroutines();
        _itemObjVisual._itemObjectParticle.Stop();

        // Position sync is turned off so each peer's local physics, not the server's transform,
        // drives the flight.
        GetComponent<NetworkTransform>().syncPosition = false;
        _rb.isKinematic = false; //allow item to player follow
        // The item first pops upward, then after 0.35 seconds the visual starts following the
        // player.
        _rb.velocity = new Vector3(0f, 12.5f, 0f);
        Invoke(nameof(Init_FollowPlayerOnPickup), 0.35f);
    }
}
