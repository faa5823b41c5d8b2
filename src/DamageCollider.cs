/*
 * Turns trigger and particle hits into damage. Start finds the player or creep that owns the
 * collider from its parent's root, takes a creep's combat element and disables the component on
 * non-server instances. Each hit skips self-hits, dead or respawning creeps, creep-on-creep hits
 * and player hits outside PvP. It then weighs the owner's attack against the target's defense,
 * level and evasion, and passes the result to the target's ITakeDamage. A struck creep with no
 * tagged player records the owner's Player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mirror;



public class DamageCollider : MonoBehaviour
{
    [SerializeField] int _damage;
    [SerializeField] DamageType _dmgType;
    [SerializeField] ScriptableCombatElement _combatElement;
    [Header("Damage Collider Params")]
    public GameObject          _parentObject =null;
    PlayerStats                _isParentPlayer;
    Creep                      _isParentCreep;

    PlayerStats                _hitPlayer   =null;
    Creep                      _hitCreep    =null;

    [Header("Applied Condition")]
    public ScriptableCondition[] _scriptableConditions;

    [Header("Particle Collider")]
    [SerializeField] ParticleSystem _particleSystem = null;
    List<ParticleCollisionEvent> _colEvents = new List<ParticleCollisionEvent>();

    void Start() {
        // Without a parent object neither owner is set, so the serialized _damage is used as the
        // attack.
        if(!_parentObject) return;
        Get_ParentObjectInfo(_parentObject);
    }

    void Get_ParentObjectInfo(GameObject _obj) {
        if(_obj.transform.root.TryGetComponent(out PlayerStats _stats)) {
            _isParentPlayer=_stats;
            if(!_isParentPlayer.isServer) {
                enabled=false;
            }
        }

         if(_obj.transform.root.TryGetComponent(out Creep _creep)) {
             _isParentCreep=_creep;
             _combatElement=_creep._scriptableCreep._combatElement;
            if(!_isParentCreep.isServer) {
                enabled=false;
            }
          }
    }

    void OnTriggerEnter(Collider other) { 
        Init_DamageCollide(other.gameObject);
    }

    void OnParticleCollision(GameObject other) {
        int events = _particleSystem.GetCollisionEvents(other, _colEvents);
        Init_DamageCollide(other.gameObject);
    }

    void Init_DamageCollide(GameObject other) {
        // Anything under the same root as this collider is ignored, so an owner can't hit itself.
        if(other.transform.root==gameObject.transform.root) return;

        // Defaults for a target that is neither a player nor a creep: no level, no evasion and
        // defense 1.
        int _passedLevel=0;
        int _passedDefense=1;
        float _passedEvasion =0.0f;
        

        if(other.gameObject.TryGetComponent(out PlayerStats _stats)) {
            _passedLevel=_stats._currentLevel;
            _passedDefense=_stats._statStruct._defense;
            _passedEvasion=_stats._statStruct._evasionChance;

            // A dead or respawning creep owner does no damage to players, and a player owner only
            // hits players in PvP.
            if(_isParentCreep) {
                if(_isParentCreep._currentCreepCondition==CreepCondition.Dead||
                    _isParentCreep._currentCreepCondition==CreepCondition.Respawning)return;
            }

            if(_isParentPlayer) {
                if(_stats.GetComponent<Player>()._currentVersusCondition!=VersusCondition.Pvp) return;
            }
            _hitPlayer=_stats;
        }

        // Creeps are looked up on the target's root, while players are looked up on the struck
        // object itself. A creep owner returns here, so creeps never damage creeps.
        if(other.gameObject.transform.root.TryGetComponent(out Creep _creep)) {
            _passedLevel=_creep._creepLevel;
            _passedDefense=_creep._defense;
            _passedEvasion=_creep._evasionChance;

            if(_creep._currentCreepCondition==CreepCondition.Dead||
                    _creep._currentCreepCondition==CreepCondition.Respawning) return;
            _hitCreep=_creep;
            if(_isParentCreep) return;
        }

        // Damage only lands if the struck object itself implements ITakeDamage.
        if(other.gameObject.TryGetComponent(out ITakeDamage _damageable)) {
           
          Apply_Damage(_damageable,CalculateDamage(_passedLevel,_passedDefense,_passedEvasion),_combatElement);
            
        }
    }

    int CalculateDamage(int _passedLevel, int _passedDefense,float _passedEvasion) {
       
    int _calculateDamage=1;
    int _passedAttack= _damage;

        if(_isParentPlayer) {
            if(_dmgType==DamageType.Melee) {
                _passedAttack=_isParentPlayer._statStruct._attack;
            }
            if(_dmgType==DamageType.Ranged) {
                _passedAttack=_isParentPlayer._statStruct._rangedAttack;
            }
            if(_dmgType==DamageType.Magic) {
                _passedAttack=_isParentPlayer._statStruct._magicAttack;
            }
        }
        if(_isParentCreep) {
            _passedAttack=_isParentCreep._attack;
        }

        // Evasion scales with how many levels the target is above the owner. A level 5 target
        // against a level 3 owner doubles evasion, so 0.3 becomes 0.6. An equal or higher owner
        // level uses 1, and the result is capped at 0.95.
        int _setLevelClamp=1;
        if(_passedLevel>0) {
            if(_isParentPlayer) {
                _setLevelClamp=_passedLevel-_isParentPlayer._currentLevel;
            }
            if(_isParentCreep) {
                _setLevelClamp=_passedLevel-_isParentCreep._creepLevel;
            }
            if(!(_setLevelClamp>0)) {
                _setLevelClamp=1;
            }

                if(_passedEvasion>0.0f) {
                    _passedEvasion*=_setLevelClamp;
                   _passedEvasion=Mathf.Clamp(_passedEvasion,0.0f,0.95f);
                }
        }

        // Example: attack 20 and defense 10 give 400 / (int)(30 * 1.32 = 39.6 → 39) = 10 by
        // integer division. A random -3 to 3 is then added (the int Range excludes 4), giving 7 to
        // 13. Anything below 1 becomes 1.
        _calculateDamage=(_passedAttack*_passedAttack)/(int)((_passedAttack+_passedDefense)*1.32f);
        _calculateDamage+=UnityEngine.Random.Range(-3,4);

        if(!(_calculateDamage>0)) {
            _calculateDamage=1;
        }

        // A roll below the scaled evasion turns the hit into 0 damage.
        if(_passedEvasion>0.0f) {
            float _setEvadeChance=UnityEngine.Random.Range(0.0f,1.0f);
            if(_passedEvasion>_setEvadeChance) {
                _calculateDamage=0;
            }
            print($"{_setEvadeChance} - chance of evasion / {_passedEvasion} - passed evasion");
        }
        // Returned rather than stored, so the serialized damage stays the base for later hits.
        return _calculateDamage;
    }

    void Apply_Damage(ITakeDamage _damageable, int _damageValue,ScriptableCombatElement _combatElement) {
        if(_damageable==null) return;

        DamageStruct _setDmgStruct = new DamageStruct {
            _damageValue = _damageValue,
            _damageElement=_combatElement
        };
        
        // Only a hit on a creep with no tagged player records the Player above this collider, and
        // the cached creep is cleared once tagged.
        if(_hitCreep) {
            if(_hitCreep._playerTagged==null)
                {
                _hitCreep._playerTagged=(gameObject.GetComponentInParent<Player>());
                _hitCreep=null;
            }    
        }
        _damageable.TakeDamage(_setDmgStruct);
    }
}
