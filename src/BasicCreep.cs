using Mirror;
using UnityEngine;

/**
 * Basic creep that wanders, chases and jumps at its target.
 **/
public class BasicCreep : Creep
{
    //Clone of the scriptable object reference of script type.
    ScriptableBasicCreep _scriptCreep;

    //BASIC CREEP
    Rigidbody _creepRB = null;

    [Header("Basic Creep Parameters")]
    [SerializeField]
    //Subcollider used for basic collider interactions.
    CapsuleCollider _creepSubCollider = null;
    //Subcollider that is toggled on for movement damage attacks.
    [SerializeField]
    SphereCollider _creepJumpAttackCollider = null;
    //Creep main will use this to run cooldown timer to jump at target.
    bool _jumpAtTargetCooldown = false;
    //If true, then performing special attack
    bool _jumpAttackMode = false;

    [Header("Pathfinding")]
    public RaycastPathFinder _pathFindCtrl = null;
    public WanderBehavior _wanderBehavior = null;

    [ServerCallback]
    public override void Set_ExternalCreepData()
    {
        // This cast requires the assigned scriptable to be a ScriptableBasicCreep, or it throws
        // here.
        _scriptCreep = (ScriptableBasicCreep)_scriptableCreep;

        //SHARED SET VALUES
        if (_scriptCreep._stoppingDistance > 0)
        {
            // A zero or negative value keeps the pathfinder's own stopping distance rather than
            // overriding it.
            _pathFindCtrl._targetStoppingDistance = _scriptCreep._stoppingDistance;
        }
        //Set movement speed unique to individual creeps.
        if (_scriptCreep._movementSpeed >= 0.1f)
        {
            // Speeds below 0.1 are ignored, so the pathfinder keeps its default movement speed.
            _pathFindCtrl._baseMovSpeed = _scriptCreep._movementSpeed;
        }
        //Set wander bahavior values unique to individual creeps.
        _wanderBehavior._wanderingRadius = _scriptCreep._wanderingRadius;
        _wanderBehavior._wanderResetFloor = _scriptCreep._wanderResetTimerFloor;
        _wanderBehavior._wanderResetCeiling = _scriptCreep._wanderResetTimerCeiling;

        _pathFindCtrl.gravityScale = _scriptCreep._gravityScale;
        // A non-positive gravity scale is replaced with 0.001, which keeps gravity always slightly
        // positive.
        if(_scriptCreep._gravityScale <= 0)
        {
            //This is a safety measure against someone disability gravity for all creeps.
            _pathFindCtrl.gravityScale = 0.001f;
        }

        _creepRB.isKinematic = false;
        _creepSubCollider.enabled = true;
        _creepJumpAttackCollider.enabled = false;
    }

    public override void Awake()
    {
        base.Awake();
        _creepRB = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        if (!isServer)
        {
            // Clients make the body kinematic and disable both colliders, so physics and hit
            // detection run only on the server.
            _creepRB.isKinematic = true;
            _creepJumpAttackCollider.enabled = false;
            _creepSubCollider.enabled = false;
        }
    }

    public override void Update()
    {
        base.Update();
        //Face the targeted object while stopped near it.
        if (_targetedNetObj && _pathFindCtrl._isStoppedAndNearTarget)
        {
            // The path target is repointed at the network target only while stopped near it, so
            // the creep turns to face it.
            _pathFindCtrl._target = _targetedNetObj.transform;
            LookAt_TargetedNetObj();
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        //Attack if near player target
        Handle_JumpAtTarget();

    }

    //Equivalent to a script based update function for jump at target abiilties.
    [ServerCallback]
    void Handle_JumpAtTarget()
    {
        // Until Set_ExternalCreepData has run, there is no scriptable data and no jump is
        // attempted.
        if (!_scriptCreep) return;

        //Exit if not based on chance.
        if (_scriptCreep._chanceToJumpAtTarget <= 0)
        {
            return;
        }
        //Exit if not near enough to target.
        if (!_pathFindCtrl._isStoppedAndNearTarget)
        {
            return;
        }
        //Exit if a cooldown is in effect for this creep.
        if (_jumpAtTargetCooldown)
        {
            return;
        }
        //Make sure there is a player target.
        if (!_playerTagged)
        {
            return;
        }

        //Roll for chance after conditions are met.
        int _chance = Random.Range(0, 101);
        if (_chance <= _scriptCreep._chanceToJumpAtTarget)
        {

            // A jump already pending within its 0.8 second windup is not queued again.
            if (IsInvoking("Init_JumpAttack"))
            {
                //This is a condition in which the creep is currently preparing to jumpattack already
                return;
            }

            //Delay attack...
            Invoke("Init_JumpAttack", 0.8f);

            //DISABLE SUBCOLLIDER BOX...
            _creepSubCollider.enabled = false;
        }
    }

    //Collider interchange and jump attack force.
    [ServerCallback]
    void Init_JumpAttack()
    {
        // A creep that died during the windup does not leap.
        if (_currentCreepCondition == CreepCondition.Dead)
        {
            return;
        }

        //Use main controller for jump behavior with param taken from scriptable reference of individual creep.
        _pathFindCtrl.Init_Jump(_scriptCreep._jumpAtTargetForce, _scriptCreep._jumpAtTargetForwardForce);

        //Enable specialty collider for jump attack detection.
        _creepJumpAttackCollider.enabled = true;

        //Ensure there is no overlapping attempts to reset
        if (IsInvoking("Reset_Subcollider"))
        {
            // Any earlier pending resets are cancelled so that only the timers from this jump
            // apply.
            CancelInvoke("Reset_Subcollider");
        }
        if(IsInvoking("Reset_JumpAtTargetCooldown"))
        {
            CancelInvoke("Reset_JumpAtTargetCooldown");
        }

        Rpc_CrossFadeAnim("Jump Attack", 0.15f, 0);

        //Init invokes for specific timer based operations...
        //Resets the jump attack cooldown in x amount of time.
        Invoke("Reset_JumpAtTargetCooldown", Random.Range(_scriptCreep._jumpAtTargetCooldown_floor, _scriptCreep._jumpAtTargetCooldown_ceiling));
        //Invoke this function to controll for if it doesn't land on ground, for example, force directed into a wall and on collider dissapears, but creep remains stuck.
        Invoke("Reset_Subcollider", 0.45f);

        //Lock attack control for brief time.
        _jumpAtTargetCooldown = true;
    }
    //Allows ability to attempt future jump attack during certain conditions.
    [ServerCallback]
    void Reset_JumpAtTargetCooldown()
    {
        _jumpAtTargetCooldown = false;
    }

    //Reset collider interchange after jump attack force
    [ServerCallback]
    void Reset_Subcollider()
    {
        // A dead creep keeps both colliders as OnDeath left them.
        if(_currentCreepCondition == CreepCondition.Dead)
        {
            return;
        }
        
        _creepSubCollider.enabled = true;
        _creepJumpAttackCollider.enabled = false;

        Rpc_CrossFadeAnim("Idle", 0.25f, 0);
    }

    public override void OnSpawn()
    {
        base.OnSpawn();
        if (isServer)
        {
            //Enable kinematics when spawning.
            _creepRB.isKinematic = false;
            // This enables the first CapsuleCollider found on this object, which is not
            // necessarily _creepSubCollider.
            GetComponent<CapsuleCollider>().enabled = true;

            //Disable pathfinding when spawned to allow gravity to force creep into stable standing position without resistence.
            _pathFindCtrl.Disable_Pathfinding(1.35f);
        }
    }

    public override void OnAggro()
    {
    }

    public override void OnAttack()
    {
        //Jump attack is driven by Handle_JumpAtTarget.
    }

    public override void OnHurt()
    {
        //Blink
        _rendModify.GlowTintShader(Color.red);
        _rendModify.Enable_RefreshShader();

        //Effect
        _hurtEffect.Play();
        //Hit reaction
        _pathFindCtrl.Disable_Pathfinding(0.65f);

        if(_playerTagged)
        {
            //Look towards center player and apply - knockback...
            Vector3 _targetPosition = _playerTagged.gameObject.transform.position;

            Vector3 _posAdjust = _targetPosition - transform.position;
            _posAdjust.y = 0;
            // Flattening y keeps the look rotation level; if the player stands exactly above, the
            // zero vector gives an identity rotation.
            transform.rotation = Quaternion.LookRotation(_posAdjust);

            // The knockback scales with distance, so a player 4 units away pushes the creep back
            // with an impulse of 5.
            _creepRB.AddForce(-_posAdjust * 1.25f, ForceMode.Impulse);
        }
        //Should just be a hop
        _creepRB.AddForce(0f, 6.5f, 0f, ForceMode.Impulse);
        _creepSubCollider.enabled = false;
        // A hit cancels any pending jump, and the one short reset replaces the timers that were
        // running.
        if (IsInvoking("Init_JumpAttack"))
        {
            CancelInvoke("Init_JumpAttack");
        }
        if (IsInvoking("Reset_Subcollider"))
        {
            CancelInvoke("Reset_Subcollider");
        }
        //LANDING COMPLETED INVOKES...
        Invoke("Reset_Subcollider", 0.35f);
    }

    public override void OnDeath()
    {
        base.OnDeath();

        if(isServer)
        {
            // A kinematic body with pathing disabled leaves the corpse fixed in place on the
            // server.
            _creepRB.isKinematic = true;
            GetComponent<CapsuleCollider>().enabled = false;
            _creepSubCollider.enabled = false;

            _pathFindCtrl._target = null; //clear target

            _pathFindCtrl._disablePathing = true;
        }
    }
}
