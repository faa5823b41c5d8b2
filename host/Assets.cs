// The data assets and prefabs the engine's editor would hold, built in code: stat logics values,
// attributes, a race, a base class, weapon types, items, a creep with its item table, a level gain
// table, a condition and a skill; the player, race model, creep, item object, projectile, floating
// text and list-row prefabs. Each Load builds them fresh.
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;
using static Build;

public sealed class Assets
{
    public GameObject PlayerPrefab, ItemPrefab, CreepPrefab, RaceModelPrefab, ProjectilePrefab, FloatingTextPrefab;
    public GameObject PeerRowPrefab, InstanceRowPrefab, CharacterSlotPrefab, ItemRowPrefab, AttributeRowPrefab, ConditionIconPrefab;
    public ScriptablePlayerRace[] Races;
    public ScriptableItem[] Items;
    public ScriptableCreep[] Creeps;
    public ScriptableCondition[] Conditions;
    public ScriptableSkill[] Skills;
    public ScriptableStatAttribute[] Attributes;
    public ScriptableWeaponType[] WeaponTypes;
    public ScriptablePlayerBaseClass BaseClass;
    public ScriptableLevelGainTable LevelGainTable;
    public ScriptableCombatElement Element;

    /// <summary>
    /// The constructor runs inside the Engine.Defer scope. That scope is disposed only once
    /// construction has finished, before the assets are returned.
    /// </summary>
    public static Assets Load()
    {
        using (Engine.Defer()) return new Assets();
    }

    Assets()
    {
        // The slime and, through ApplyTo, the stat logics default both share this one element.
        Element = Data<ScriptableCombatElement>("comElement_Neutral", e => e._elementName = "Neutral");
        // A single band: every level up to 100 gains experience at 100 percent.
        LevelGainTable = Data<ScriptableLevelGainTable>("lvlGainTbl_All", t => t._expGains = new[] { new ExperienceGain { _stringTag = "1 to 100", _levelRange_ceiling = 100, _experienceGainPercentage = 100 } });
        Attributes = new[]
        {
            Attribute("Strength", a => a._isAttackStat = a._isMaxHealthStat = true),
            Attribute("Dexterity", a => a._isRangedAttackStat = a._isDefenseStat = true),
            Attribute("Mind", a => a._isMagicAttackStat = a._isMaxManaStat = true),
        };
        BaseClass = Data<ScriptablePlayerBaseClass>("baseClass_Fighter", c => c._baseClassName = "Fighter");
        // Order is relied on. Index 0 (Unarmed) is the player's starting weapon type, and indexes
        // 1 (Sword) and 2 (Bow) go to the wooden sword and bow.
        WeaponTypes = new[] { WeaponType("Unarmed", WeaponCombatType.Melee), WeaponType("Sword", WeaponCombatType.Melee), WeaponType("Bow", WeaponCombatType.Ranged) };
        Conditions = new ScriptableCondition[] { Data<ScriptableStatusCondition>("statusCondition_Regeneration", c =>
        {
            c._conditionName = "Regeneration";
            c._conditionIcon = new Sprite();
            c._duration = 3;
            c._repeatRate = 1;
            c._applyHealth = 5;
        }) };
        // Built after Conditions, since Mend outputs Conditions[0].
        Skills = new[] { Data<ScriptableSkill>("skill_Mend", s => { s.abilityName = "Mend"; s.manaCost = 10; s._conditionOutput = Conditions[0]; }) };

        // Built before the items, because the wooden bow takes this prefab's particle system as
        // its projectile.
        ProjectilePrefab = Prefab("_arrow", a =>
        {
            var ps = a.GetComponent<ParticleSystem>();
            // The collision module is a handle onto the particle system, so setting its fields
            // changes the system without assigning the module back.
            var collision = ps.collision;
            collision.enabled = collision.sendCollisionMessages = true;
            // Particles only hit objects on the CreepObject layer, which is the layer the creep
            // prefab puts itself on.
            collision.collidesWith = LayerMask.GetMask("CreepObject");
            Set(Set(a.GetComponent<DamageCollider>(), "_dmgType", DamageType.Ranged), "_particleSystem", ps);
        }, typeof(ParticleSystem), typeof(DamageCollider));
        // Kept in a local so that the item list and the slime's drop table hold the same instance.
        var gel = Data<ScriptableStandardItem>("item_Slime Gel", i => { i._itemName = "Slime Gel"; i._maxStackAmount = 99; });
        Items = new ScriptableItem[]
        {
            Equipment<ScriptableWeapon>("Wooden Sword", w => w.weaponType = WeaponTypes[1]),
            Equipment<ScriptableWeapon>("Wooden Bow", w => { w.weaponType = WeaponTypes[2]; w._rangedProjectile = ProjectilePrefab.GetComponent<ParticleSystem>(); }),
            Equipment<ScriptableShield>("Wooden Shield", s => s._levelRequirement = 2),
            Equipment<ScriptableArmor>("Cloth Shirt", a => { a.armorType = ArmorType.Chest; a._armorTexture = new Texture2D(); }),
            gel,
        };
        var slimeModel = Prefab("_slimeModel", m => Rend<SkinnedMeshRenderer>(m.transform, "_body"), typeof(Animator));
        Creeps = new ScriptableCreep[] { Data<ScriptableBasicCreep>("basicCreep_Slime", c =>
        {
            c._creepName = "Slime";
            c._creepVisualObject = slimeModel;
            c._attackMultiplier = c._defenseMultiplier = 1;
            c._healthMultiplier = 0;
            c._combatElement = Element;
            c._chanceToJumpAtTarget = 50;
            c._stoppingDistance = 3;
            c._scriptableItemTable = Data<ScriptableItemTable>("itemTable_Slime", t => t._itemDrops = new[] { new ItemDrop { _item = gel, _dropQuantity = 3 } });
        }) };
        // Race and model prefab refer to each other. The race is made first and is linked to the
        // model only after the prefab exists.
        var race = Data<ScriptablePlayerRace>("playerRace_Human", r =>
        {
            r._raceName = "Human";
            r._raceDefaultNames = new[] { "Hero" };
            r._eyeTextures = new Texture[] { new Texture2D() };
            r._mouthTextures = new Texture[] { new Texture2D() };
        });
        Races = new[] { race };

        RaceModelPrefab = Prefab("_raceModel", m =>
        {
            var t = m.transform;
            var model = m.GetComponent<PlayerRaceModel>();
            Set(model, "_scriptablePlayerRace", race);
            model._setSkinColorProfile = new ColorAdjustShader_Profile();
            model._baseBodyMesh = Rend<SkinnedMeshRenderer>(t, "_baseBody");
            model._baseArmMesh = Rend<SkinnedMeshRenderer>(t, "_baseArm");
            model._baseBoobMesh = Rend<SkinnedMeshRenderer>(t, "_baseBoob");
            model._baseFeetMesh = Rend<SkinnedMeshRenderer>(t, "_baseFeet");
            model._armorBodyMesh = Rend<SkinnedMeshRenderer>(t, "_armorBody");
            model._armorArmMesh = Rend<SkinnedMeshRenderer>(t, "_armorArm");
            model._armorBoobMesh = Rend<SkinnedMeshRenderer>(t, "_armorBoob");
            model._armorFeetMesh = Rend<SkinnedMeshRenderer>(t, "_armorFeet");
            model._robeSkirtMesh = Rend<SkinnedMeshRenderer>(t, "_robeSkirt");
            // The skirt object is the skirt mesh's own child object.
            model._robeSkirtObject = model._robeSkirtMesh.gameObject;
            // The face is the only renderer here with two material slots; every other renderer has
            // one.
            model._faceMesh = Rend<SkinnedMeshRenderer>(t, "_face", 2);
            model._helms = Child<EquipDisplayArray>(t, "_helms");
            model._helms._displayArray = new[] { Rend<MeshRenderer>(model._helms.transform, "_helm").gameObject };
            model._earDisplays = new[] { Rend<SkinnedMeshRenderer>(t, "_ears").gameObject, Rend<SkinnedMeshRenderer>(t, "_ears2").gameObject };
            model._hairStyles = new[] { Rend<MeshRenderer>(t, "_hair") };
            model._tailDisplays = new[] { Rend<SkinnedMeshRenderer>(t, "_tail").gameObject, Rend<SkinnedMeshRenderer>(t, "_tail2").gameObject };
            var render = m.GetComponent<RenderModify>();
            render._objModel = m;
            render._dynamicObjRenders = new List<MeshRenderer>();
            render._findRendersOnStart = true;
            var animations = m.GetComponent<PlayerModelAnimManager>();
            animations._raceModel = model;
            animations._sheathedWeaponRenders = new MeshRenderer[1];
            animations._unsheathedWeaponRenders = new MeshRenderer[1];
            // The events the attack and dash clips carry.
            m.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "raceModel_Controller",
                events = WeaponTypes.SelectMany(w => Enumerable.Range(1, 3).Select(i => Event(w._weaponTypeAttackClipHandle + i,
                        w._combatType == WeaponCombatType.Ranged ? "Init_RangedWeaponAttack" : "Init_HitboxCollider")))
                    .Append(Event("attack4", "Init_HitboxCollider")).Append(Event("Dash", "PlayDashEffect")).ToList(),
            };
        }, typeof(Animator), typeof(RenderModify), typeof(PlayerRaceModel), typeof(PlayerModelAnimManager));
        // Closes the cycle: the race now points at the model prefab that already points at it.
        race._raceModel = RaceModelPrefab;

        PlayerPrefab = Prefab("_player", p =>
        {
            p.layer = LayerMask.NameToLayer("PlayerObject");
            var controller = p.GetComponent<CharacterController>();
            // The hitbox sits 1.5 units in front of the player, is a trigger, and starts inactive.
            var hitBox = Obj("_meleeHitBox", p.transform, typeof(BoxCollider), typeof(DamageCollider));
            hitBox.layer = LayerMask.NameToLayer("PlayerHitbox");
            hitBox.transform.localPosition = Vector3.forward * 1.5f;
            hitBox.GetComponent<BoxCollider>().isTrigger = true;
            Set(hitBox.GetComponent<DamageCollider>(), "_dmgType", DamageType.Melee)._parentObject = p;
            hitBox.SetActive(false);
            var player = p.GetComponent<Player>();
            player._levelupEffect = Child<ParticleSystem>(p.transform, "_levelupEffect");
            Child<LerpScale>(player._levelupEffect.transform, "_light");
            Set(player, "_nicknameText", Tag(p.transform));
            var move = p.GetComponent<PlayerMove>();
            Set(move, "_playerController", controller);
            // Jump falloff eases from 1 at time 0 down to 0 at time 0.65.
            Set(move, "jumpFallOff", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.65f, 0)));
            Set(move, "_baseGravityMultiplier", 1f);
            move.baseNormalSpeed = 25;
            Set(move, "dashSpeed", 1.2f);
            var combat = p.GetComponent<PlayerCombat>();
            combat._meleeHitBox = hitBox;
            combat._scriptableWeaponType = WeaponTypes[0];
            // One slot per ArmorType name, then Weapon and Shield. The equip menu builds its slots
            // in the same order, so the two must change together.
            p.GetComponent<PlayerEquipment>()._equips = Enum.GetNames(typeof(ArmorType)).Concat(new[] { "Weapon", "Shield" }).Select(n => new EquipData { _equipTag = n }).ToArray();
            // Six skill slots, one per action bar key (actionBar_0 to actionBar_5); only the first
            // holds Mend.
            p.GetComponent<PlayerCasting>()._skillLoadout = new[] { Skills[0], null, null, null, null, null };
            p.GetComponent<PlayerVisual>()._playerAppearanceProfile = new PlayerAppearance_Profile();
            p.GetComponent<PlayerStats>()._playerStatsProfile = new PlayerStats_Profile();
            Set(p.GetComponent<PlayerGroundConstraint>(), "_parentConstraint", p.GetComponent<ParentConstraint>());
            var lexicon = p.GetComponent<PlayerLexicon>();
            lexicon._lexiconCollider = controller;
            Set(lexicon, "_lexiconIcoObject", Obj("_lexiconIcon", p.transform, typeof(LerpScale)));
        }, typeof(CharacterController), typeof(NetworkIdentity), typeof(NetworkTransform), typeof(ParentConstraint), typeof(StatusEntity), typeof(ChatBehaviour),
            typeof(Player), typeof(PlayerMove), typeof(PlayerStats), typeof(PlayerCombat), typeof(PlayerVisual), typeof(PlayerClimbing), typeof(PlayerGroundConstraint),
            typeof(PlayerInteract), typeof(PlayerInventory), typeof(PlayerEquipment), typeof(PlayerCasting), typeof(PlayerTargeting), typeof(PlayerLexicon));

        CreepPrefab = Prefab("_creep", c =>
        {
            c.layer = LayerMask.NameToLayer("CreepObject");
            // The jump attack is a trigger sphere of radius 1.5 on the CreepHitbox layer.
            var jump = Obj("_jumpAttack", c.transform, typeof(SphereCollider), typeof(DamageCollider));
            jump.layer = LayerMask.NameToLayer("CreepHitbox");
            var sphere = jump.GetComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 1.5f;
            jump.GetComponent<DamageCollider>()._parentObject = c;
            var creep = c.GetComponent<BasicCreep>();
            var body = c.GetComponent<CapsuleCollider>();
            // With its centre 1.5 up and a height of 5, the capsule reaches from 1 unit below the
            // root to 4 units above it.
            body.center = Vector3.up * 1.5f;
            body.height = 5;
            Set(creep, "_creepSubCollider", body);
            Set(creep, "_creepJumpAttackCollider", sphere);
            Set(creep, "_creepTag", Tag(c.transform));
            creep._pathFindCtrl = c.GetComponent<RaycastPathFinder>();
            creep._wanderBehavior = c.GetComponent<WanderBehavior>();
            c.GetComponent<RenderModify>()._dynamicObjRenders = new List<MeshRenderer>();
        }, typeof(NetworkIdentity), typeof(NetworkTransform), typeof(Rigidbody), typeof(CapsuleCollider), typeof(StatusEntity), typeof(ItemDropEntity),
            typeof(RenderModify), typeof(RaycastPathFinder), typeof(WanderBehavior), typeof(BasicCreep));
        // Made by the scripts when the creep spawns and first wanders.
        CreepPrefab.GetComponent<BasicCreep>()._creepModel = null;
        // Both are cleared after Prefab returns, because its Fill would otherwise have filled
        // them.
        Set(CreepPrefab.GetComponent<WanderBehavior>(), "_wanderPositionTarget", null);

        ItemPrefab = Prefab("_itemObject", i =>
        {
            i.layer = LayerMask.NameToLayer("Interactable");
            i.GetComponent<ItemObject>()._rb = i.GetComponent<Rigidbody>();
            var visual = i.GetComponent<ItemObjectVisual>();
            visual._itemNameText = Tag(i.transform);
            // Four money bag slots, left empty.
            Set(visual, "_moneyBagSpriteIcons", new Sprite[4]);
        }, typeof(NetworkIdentity), typeof(NetworkTransform), typeof(Rigidbody), typeof(CapsuleCollider), typeof(ItemObject), typeof(ItemObjectVisual));

        FloatingTextPrefab = Prefab("_floatingText", f => f.GetComponent<FloatingValue>()._floatGradients = new TMP_ColorGradient[4],
            typeof(TextMeshPro), typeof(LerpScale), typeof(FloatingValue));
        // Row and entry prefabs need no build step, only their component.
        PeerRowPrefab = Prefab("_peerListEntry", null, typeof(HC_PeerListEntry));
        InstanceRowPrefab = Prefab("_instanceListEntry", null, typeof(HC_InstanceListEntry));
        CharacterSlotPrefab = Prefab("_characterSelectEntry", null, typeof(CharacterSelectListDataEntry));
        ItemRowPrefab = Prefab("_itemListEntry", null, typeof(ItemListDataEntry));
        AttributeRowPrefab = Prefab("_attributeListEntry", null, typeof(AttributeListDataEntry));
        ConditionIconPrefab = Prefab("_conditionIcon", null, typeof(ConditionListDataEntry));
    }

    /// <summary>
    /// Writes fixed stat settings into logics, then hands logics and the cached asset lists to gm.
    /// </summary>
    public void ApplyTo(GameManager gm, StatLogics logics)
    {
        logics._defaultCombatElement = Element;
        logics._expGainTable = LevelGainTable;
        logics._baseMaxHealth = 100;
        logics._baseMaxMana = 50;
        logics._maxHealth_Mod = 1.03f;
        logics._maxMana_Mod = 1.02f;
        logics._mainLevel_GrowthModifier = 1.2f;
        logics._statAttributes = Attributes;
        // Only the one base class is offered.
        logics._baseClasses = new[] { BaseClass };
        gm._statLogics = logics;
        gm._cachedScriptableItems = Items;
        gm._cachedScriptableCreeps = Creeps;
        gm._cachedScriptableRaces = Races;
        gm._cachedScriptableConditions = Conditions;
        gm._floatingTextPrefab = FloatingTextPrefab;
    }

    /// <summary>A prefab: its root and everything built under it stay assets; empty references are filled.</summary>
    static GameObject Prefab(string name, Action<GameObject> build, params Type[] components)
    {
        // Build runs before Fill, so only references the build left empty get filled.
        var root = Engine.NewPrefab(name, components);
        build?.Invoke(root);
        Fill(root);
        return root;
    }

    /// <summary>A renderer on a new child, with blank materials of the colour-adjust shader.</summary>
    static T Rend<T>(Transform parent, string name, int materials = 1) where T : Renderer
    {
        var r = Child<T>(parent, name);
        // Each renderer gets its own new materials; none are shared with another renderer.
        r.sharedMaterials = Enumerable.Range(0, materials).Select(i => new Material(Shader.Find("Unlit/ColorAdjust"))).ToArray();
        return r;
    }

    /// <summary>A name tag: a text under its own holder, which the scripts show and hide.</summary>
    static Text Tag(Transform parent) => Child<Text>(Obj("_nameTag", parent).transform, "_text");

    /// <summary>
    /// Every event uses the same state time, 0.1.
    /// </summary>
    static AnimationStateEvent Event(string state, string method) => new AnimationStateEvent { State = state, Time = 0.1f, Method = method };

    /// <summary>
    /// Both multipliers and the dampen start at 1. flags runs last, so it can override them.
    /// </summary>
    static ScriptableStatAttribute Attribute(string name, Action<ScriptableStatAttribute> flags) => Data<ScriptableStatAttribute>("attribute_" + name, a =>
    {
        a._attributeName = name;
        a._attributeValueMultiplier = a._statMultiplier = 1;
        a._statDampen = 1;
        flags(a);
    });

    static ScriptableWeaponType WeaponType(string name, WeaponCombatType type) => Data<ScriptableWeaponType>("weaponType_" + name, w =>
    {
        w._weaponTypeName = name;
        w._combatType = type;
        w._weaponTypeSheatheClipHandle = "Hold_" + name;
        w._weaponTypeUnsheatheClipHandle = "PutAway_" + name;
        // The race model controller appends 1 to 3 to this handle, so Sword gives Sword_atk1 to
        // Sword_atk3. Bow's events call Init_RangedWeaponAttack; the others call
        // Init_HitboxCollider.
        w._weaponTypeAttackClipHandle = name + "_atk";
        // A hitbox scale of 3 on every axis.
        w._hitboxScale = Vector3.one * 3;
    });

    static T Equipment<T>(string name, Action<T> init) where T : ScriptableEquipment => Data<T>("item_" + name, e =>
    {
        e._itemName = name;
        e._isEquipmentItem = true;
        e._itemIcon = new Sprite();
        // Attack and defense range from 1 at the floor to 3 at the ceiling.
        e._statArrayFloor = new EquipmentStatArray { _attack = 1, _defense = 1 };
        e._statArrayCeiling = new EquipmentStatArray { _attack = 3, _defense = 3 };
        // init runs after the defaults, so a caller may override any of them.
        init(e);
    });
}
