/*
 * Drives a pooled skill projectile: each activation resets its motion state, starts a dissipation
 * timer, optional interval spawning and optional aiming at the owning player's selected target.
 * Each physics step can push it forward, applies its own growing gravity while airborne, and
 * checks wall and ground overlaps plus a short downward ray. The collision checks lead to
 * Init_Collide, which freezes the object, spawns the collide object and may dissipate it at once.
 * Follow-up objects are requested from PoolManager by prefab name, and the object leaves play by
 * deactivating itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillObject : MonoBehaviour
{
    public static float globalGravity = -25.81f;

    [Header("Object Physics")]
    [SerializeField] Rigidbody rb;
    [SerializeField] float forceVelocity = 75.5f;
    [SerializeField] float constantForwardVelocity = 0f;
    [SerializeField] float upwardsVelocity = 12.5f;
    [SerializeField] bool isStopped = false;
    [SerializeField] float gravityScale = 0.8f;
    [SerializeField] float gravity_groundDetection = 0.02f;
    /// <summary>
    /// Grows while the ray finds no ground and multiplies the gravity force, so the fall speeds up
    /// the longer the object is airborne.
    /// </summary>
    float airTime = 0f;

    [Header("Object Params")]
    public int abilityPotency = 0;
    [SerializeField] float timeToDissipate = 1.45f;
    
    [Header("Object Collisions")]
    [SerializeField] float overlapSphere_wallDetectRadius = 1.5f;
    [SerializeField] float overlapSphere_groundDetectRadius = 1.5f;
    [SerializeField] float overlapSphere_applyUpwardsForce = 0f;
    [SerializeField] bool overlapSphere_stopOnGroundCollide = true;
    [SerializeField] bool overlapSphere_stopOnWallCollide = true;
    [SerializeField] bool dissipateOnCollide = false;
    [SerializeField] bool stopOnEntityCollide = true;
    

    [Header("Object Targeting")]
    [SerializeField] bool lookAtSyncTarget = false;
    [SerializeField] bool alwaysLookAtSyncTarget = false;

    [Header("Object Spawning")]
    [SerializeField] GameObject objectSpawn_OnDissipate;
    [SerializeField] GameObject objectSpawn_OnCollide;
    [Space]
    [SerializeField] GameObject objectSpawn_interval;
    [SerializeField] int spawnIntervals = 0;
    [SerializeField] float spawnIntervalRate = 0.45f;
    [SerializeField] bool interruptInterval_OnWallCollide = false;

    [Header("Buff Output")]
    public ScriptableCondition[] _conditionOutputs = new ScriptableCondition[1];

    public Player player;
    public Creep creep;

    Vector3 gravity;

    bool wallCollide = false;
    /// <summary>
    /// Once set, the overlap and trigger checks are skipped, so those paths reach Init_Collide at
    /// most once per activation.
    /// </summary>
    bool isCollided = false;

    private void OnEnable()
    {
        // With a timeToDissipate of 0 or less no timer runs, and the object stays active until a
        // collision with dissipateOnCollide, a fall below the map, or deactivation from elsewhere.
        if (timeToDissipate > 0)
            Init_DissipateObject(timeToDissipate);

        if (objectSpawn_interval)
            StartCoroutine("SpawnObject_Interval");

        if (lookAtSyncTarget)
            StartCoroutine("Init_LookAtTarget");
        

        // The coroutines above start before this reset, but each yields before it reads any state,
        // so the reset is already in place when they resume.
        if (rb)
            rb.velocity = Vector3.zero;

        gravity = Vector3.zero;
        airTime = 0f;
        isStopped = false;
        isCollided = false;
        wallCollide = false;
    }

    Transform target;

    private IEnumerator Init_LookAtTarget()
    {
        target = null;

        // The player field must be assigned within this delay or no target is found. Only the
        // player's selection is read, so creep-owned objects never aim.
        yield return new WaitForSeconds(0.15f);

        if (!lookAtSyncTarget)
            yield break;

        PlayerTargeting pTargeting;

        if (player)
        {
            pTargeting = player.GetComponent<PlayerTargeting>();

            if (pTargeting._syncSelectedEntity)
                target = pTargeting._syncSelectedEntity.transform;
        }

        if (alwaysLookAtSyncTarget)
        {
            do
            {
                if (!target)
                    yield break;

                // Aims 3.5 units above the target's pivot and re-aims every frame until the target
                // is destroyed or the object is deactivated, which stops its coroutines.
                Vector3 targetPos = new Vector3(target.position.x, target.position.y + 3.5f, target.position.z);
                transform.LookAt(targetPos);


                yield return null;
            } while (target);
        }
        else
        {
            if (!target)
                yield break;

            Vector3 targetPos = new Vector3(target.position.x, target.position.y + 3.5f, target.position.z);
            transform.LookAt(targetPos);
        }
    }


    public void Init_DissipateObject(float time)
    {
        // Both calls use the string name, so calling again restarts the timer instead of running a
        // second one.
        StopCoroutine("DissipateObject");
        StartCoroutine("DissipateObject", time);
    }

    IEnumerator DissipateObject(float time)
    {
        // Even with a time of 0, the object is disabled only after the coroutine resumes, not
        // inside the calling method.
        yield return new WaitForSeconds(time);

        if (objectSpawn_OnDissipate)
        {
            GameObject spawnedObject = PoolManager.current.RequestObject(objectSpawn_OnDissipate.name);
            spawnedObject.transform.position = transform.position;
            spawnedObject.transform.rotation = transform.rotation;
        }

        gameObject.SetActive(false);
    }

    IEnumerator SpawnObject_Interval()
    {
        int currentInterval = 0;
        currentInterval = spawnIntervals;

        yield return new WaitForSeconds(0.25f);

        // The do-while always spawns at least once, even with spawnIntervals of 0. With 3
        // intervals at 0.45 s, spawns land about 0.25, 0.70 and 1.15 s after enabling.
        do
        {
            if (wallCollide && interruptInterval_OnWallCollide)
                yield break;

            GameObject spawnedObject = PoolManager.current.RequestObject(objectSpawn_interval.name);
            spawnedObject.transform.position = transform.position;
            spawnedObject.transform.rotation = transform.rotation;

            yield return new WaitForSeconds(spawnIntervalRate);

            currentInterval--;
        }
        while (currentInterval > 0);
    }

    private void Update()
    {
        
    }

    void FixedUpdate()
    {
        // Replaces the horizontal velocity every physics step while keeping the vertical part, so
        // any horizontal push from Init_Force is overwritten.
        if (constantForwardVelocity > 0)
        {
            Vector3 forwardVelocity = transform.forward * constantForwardVelocity;
            forwardVelocity.y = rb.velocity.y;

            rb.velocity = forwardVelocity;
        }

        Handle_Gravity();
    }

    public void Init_Force(Vector3 dir)
    {
        if (!rb)
            return;

        // The vertical part of dir is discarded by the next line. With mass 1 and dir (0,0,1),
        // velocity gains (0,0,75.5) and then y is set to 12.5.
        rb.velocity += dir * forceVelocity / rb.mass;
        rb.velocity = new Vector3(rb.velocity.x, upwardsVelocity, rb.velocity.z);
    }

    public void Init_Collide()
    {
        isCollided = true;
        isStopped = true;

        if (rb)
            rb.velocity = Vector3.zero;

        if (objectSpawn_OnCollide)
        {
            GameObject spawnedObject = PoolManager.current.RequestObject(objectSpawn_OnCollide.name);
            spawnedObject.transform.position = transform.position;
            spawnedObject.transform.rotation = transform.rotation;
        }

        if (dissipateOnCollide)
            Init_DissipateObject(0f);
    }

    void Handle_Gravity()
    {
        if (!rb)
            return;

        // Gravity runs before ground detection, so each step's force uses the airTime from the
        // previous step, and the first airborne step adds no force.
        Handle_GravityOverride();
        Handle_OverlapSphere();
        Handle_GroundDetection();

        if (transform.position.y < -125) //Turns off object if not colliding and outside of the map
        {
            // This path skips the dissipate spawn.
            StopAllCoroutines();
            gameObject.SetActive(false);
        }
    }

    void Handle_GravityOverride()
    {
        if (isStopped)
            return;

        gravity = (globalGravity * gravityScale) * Vector3.up;

        if (!RayGroundCheck())
        {
            // The force is applied in world space and grows with time in the air. After 0.5 s,
            // airTime is 9.25, giving -25.81 × 0.8 × 9.25 ≈ -191.
            rb.AddForce(gravity * airTime);
        }
        else //The object is on the ground
        {
            // A ground or wall hit under the ray counts as landing and triggers the full collision
            // response.
            Init_Collide();
        }
    }

    void Handle_OverlapSphere()
    {
        if (isCollided)
            return;

        // If either layer name has no layer in the project, its mask finds nothing.
        Collider[] wallOverlaps = Physics.OverlapSphere(transform.position, overlapSphere_wallDetectRadius, LayerMask.GetMask("Wall"));
        Collider[] groundOverlaps = Physics.OverlapSphere(transform.position, overlapSphere_groundDetectRadius, LayerMask.GetMask("Ground"));

        if (wallOverlaps.Length > 0)
        {
            wallCollide = true;

            if (overlapSphere_stopOnWallCollide)
            {
                Init_Collide();
            }
            else
            {
                // Without stopping, the upward push repeats on every step the sphere overlaps. The
                // default of 0 adds nothing, and touching wall and ground at once adds it twice.
                rb.velocity += new Vector3(0, overlapSphere_applyUpwardsForce, 0);
            }
        }
        else
            wallCollide = false;

        // The !isCollided test stops a wall hit in this same step from running Init_Collide a
        // second time.
        if(groundOverlaps.Length > 0 && !isCollided)
        {
            if (overlapSphere_stopOnGroundCollide)
            {
                Init_Collide();
            }
            else
            {
                rb.velocity += new Vector3(0, overlapSphere_applyUpwardsForce, 0);
            }
        }
    }

    void Handle_GroundDetection()
    {
        if (!RayGroundCheck())
        {
            // Inside FixedUpdate, Time.deltaTime equals the fixed step, so at 0.02 s airTime rises
            // by 0.37 per step.
            airTime = airTime + 18.5f * Time.deltaTime;
        }
        else
        {
            // Runs even after the object has stopped, holding it still while the ray touches
            // ground.
            rb.velocity = Vector3.zero;
            airTime = 0f;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isCollided)
            return;

        if (!stopOnEntityCollide)
            return;

        // Only creep-owned objects stop here, and only on a Player, so player-owned objects ignore
        // every trigger contact.
        if(creep)
            if (other.gameObject.GetComponent<Player>())
            {
                Init_Collide();
                return;
            }
    }

    public bool RayGroundCheck()
    {
        LayerMask groundLayerMask = LayerMask.GetMask("Ground");
        LayerMask wallLayerMask = LayerMask.GetMask("Wall");

        // The rays reach only gravity_groundDetection (0.02 by default) below the pivot, and wall
        // surfaces count as ground.
        if (Physics.Raycast(transform.position, Vector3.down, gravity_groundDetection, groundLayerMask)
            || Physics.Raycast(transform.position, Vector3.down, gravity_groundDetection, wallLayerMask))
            return true;
        else
            return false;
    }
}
