// The map scenes the engine's editor would hold, built in code into the scene being loaded: each has
// a MapInstance with a spawn point, a skybox camera and a ground plane. The hub adds a portal to the
// field, a ladder with a ledge at its top, a rotating platform, a lift raised and lowered by the key
// interact trigger beside it, a lamp, a zone trigger, a lexicon trigger, a round rock and a collision-only
// mesh; the field, an abstract map
// (each entry loads a copy of its own), a creep spawner, a portal back to the hub and a path follower
// with a waypoint to walk to.
using System;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using static Build;

public static class Maps
{
    public static void Hub()
    {
        var environment = Map("Hub", ZoneType.Town);
        Portal(new Vector3(0, 1, 10), Scenes.Field);
        Box("_ladder", environment, "Ladder", new Vector3(-10, 5, 0), new Vector3(1, 10, 1), true);
        Box("_ladderLedge", environment, "Ground", new Vector3(-9.5f, 9.75f, 4.5f), new Vector3(3, 0.5f, 8), false);
        var platform = Box("_movingPlatform", environment, "Ground", new Vector3(0, 0, -15), new Vector3(6, 1, 6), false, typeof(RotateObject));
        platform.tag = "MovingPlatform";
        Set(platform.GetComponent<RotateObject>(), "_rotY", 1f);
        var lift = Box("_lift", environment, "Ground", new Vector3(13.5f, 0, 0), new Vector3(4, 1, 4), false, typeof(LerpPosition));
        lift.tag = "MovingPlatform";
        var liftTop = Obj("_liftTop", lift.transform).transform;
        liftTop.localPosition = Vector3.up * 6;
        var liftPosition = lift.GetComponent<LerpPosition>();
        Set(liftPosition, "_positionIndex", new[] { Obj("_liftBottom", lift.transform).transform, liftTop });
        var lamp = Obj("_lamp", environment, typeof(Light), typeof(LightSpriteDistance)).GetComponent<LightSpriteDistance>();
        lamp.transform.position = new Vector3(5, 4, 5);
        var flare = Child<SpriteRenderer>(lamp.transform, "_flare");
        Set(Set(lamp, "_flareSpriteTransform", flare.transform), "_flareSpriteRenderer", flare);
        var raise = new UnityEvent();
        raise.AddListener(() => liftPosition.Apply_PositionIndex(1));
        var lower = new UnityEvent();
        lower.AddListener(() => liftPosition.Apply_PositionIndex(0));
        Interact(new Vector3(10, 1, 0), new Vector3(2, 16, 2), true, raise, lower);
        Interact(new Vector3(10, 1, 10), Vector3.one * 2, false, new UnityEvent(), new UnityEvent());
        Box("_lexiconTrigger", null, "Trigger", new Vector3(-10, 1, 10), Vector3.one * 2, true, typeof(LexiconTrigger));
        var rock = Obj("_rock", environment, typeof(SphereCollider));
        rock.layer = LayerMask.NameToLayer("Ground");
        rock.transform.position = new Vector3(-20, 0, -20);
        rock.GetComponent<SphereCollider>().radius = 2;
        var mesh = Obj("_collisionMesh", environment, typeof(MeshCollider));
        mesh.layer = LayerMask.NameToLayer("Ground");
        mesh.transform.position = new Vector3(20, 0, -20);
    }

    public static void Field()
    {
        Map("Field", ZoneType.Field).GetComponentInParent<MapInstance>()._forceAbstractInstance = true;
        Portal(new Vector3(0, 1, 10), Scenes.Hub);
        var spawner = Obj("_creepSpawner", null, typeof(NetworkIdentity), typeof(CreepSpawner)).GetComponent<CreepSpawner>();
        spawner.transform.position = new Vector3(0, 0, 25);
        Set(spawner, "_scriptCreepsToSpawn", GameManager._current._cachedScriptableCreeps);
        Set(spawner, "_maxCreepCapacity", 2);
        Set(spawner, "_spawnRadius", 5f);
        Set(spawner, "_timeBetweenSpawns_floor", 1);
        Set(spawner, "_timeBetweenSpawns_ceiling", 2);
        var path = Obj("_pathfinder", null, typeof(NetworkIdentity), typeof(Rigidbody), typeof(CapsuleCollider), typeof(PathfindController)).GetComponent<PathfindController>();
        path.GetComponent<CapsuleCollider>().center = Vector3.up;
        path.transform.position = path._setPos = new Vector3(-20, 0, 0);
        path._rb = path.GetComponent<Rigidbody>();
        path._foundCorners = new Vector3[0];
        path._baseMovSpeed = 20;
        path._target = Obj("_waypoint", null).transform;
        path._target.position = new Vector3(-20, 0, 25);
        Fill(path.gameObject);
    }

    /// <summary>The map instance with its spawn point and ground; returns the environment group.</summary>
    static Transform Map(string name, ZoneType zone)
    {
        var map = Obj("_mapInstance", null, typeof(NetworkIdentity), typeof(MapInstance)).GetComponent<MapInstance>();
        map._mapName = name;
        map._zoneType = zone;
        map._environmentGroup = Obj("_environment", map.transform);
        map._terrainCollider = Child<TerrainCollider>(map._environmentGroup.transform, "_terrain");
        map._terrainCollider.gameObject.layer = LayerMask.NameToLayer("Ground");
        map._instanceSpawnPoints = new[] { Obj("_spawnPoint", map.transform).transform };
        map._instanceSpawnPoints[0].position = Vector3.up;
        Set(map, "_skyboxCamera", Obj("_skyboxCamera", map.transform, typeof(Camera), typeof(SkyboxCamera)).GetComponent<Camera>());
        Fill(map.gameObject);
        return map._environmentGroup.transform;
    }

    static GameObject Box(string name, Transform parent, string layer, Vector3 position, Vector3 size, bool trigger, params Type[] components)
    {
        var go = Obj(name, parent, components);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    static void Portal(Vector3 position, string scene)
    {
        var portal = Box("_portal", null, "Interactable", position, Vector3.one * 2, true, typeof(NetworkIdentity), typeof(Portal)).GetComponent<Portal>();
        portal._scenePortal = new ScenePortal { _subScene = scene };
        Fill(portal.gameObject);
    }

    static void Interact(Vector3 position, Vector3 size, bool byKey, UnityEvent on, UnityEvent off)
    {
        var trigger = Box(byKey ? "_interactTrigger" : "_zoneTrigger", null, byKey ? "Interactable" : "Trigger", position, size, true,
            typeof(NetworkIdentity), typeof(InteractTrigger)).GetComponent<InteractTrigger>();
        trigger._requireInteractionKey = byKey;
        Set(trigger, "_OnTriggerEvent", on);
        Set(trigger, "_OffTriggerEvent", off);
    }
}
