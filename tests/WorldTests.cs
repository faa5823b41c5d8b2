/*
 * Drives the game through whole world scenarios and asserts on live objects afterwards: creep
 * spawning, combat, death and respawn, portals and map instances, triggers, network state sync and
 * pathfinding. Each test starts a session through helpers inherited from GameTest, such as Create,
 * Enter, Press and Step. It then moves the player to fixed coordinates and reads private members
 * by name through Build.Get and Build.Set. Many tests start with EnterField, which creates a
 * character, enters and passes through the portal. Several tests end by requiring Errors to be
 * empty.
 */
using System.Linq;
using Mirror;
using Smooth;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldTests : GameTest
{
    /// <summary>
    /// Expression-bodied, so it is read again on every access and follows whichever network manager
    /// is current at that moment.
    /// </summary>
    static MapInstancingManager Maps => AtlyssNetworkManager._current._mapInstanceManager;
    /// <summary>
    /// GetSceneByPath only returns a valid scene for a loaded scene, so false means the map is
    /// unloaded or was never loaded.
    /// </summary>
    static bool Loaded(string map) => SceneManager.GetSceneByPath(map).IsValid();
    /// <summary>
    /// Single throws when no active object of type T has this name, or when more than one does, so
    /// a missing or ambiguous scene object fails the test.
    /// </summary>
    static T Named<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(c => c.name == name);

    /// <summary>Stands the player at the portal ahead of the spawn point and uses it.</summary>
    static void UsePortal(Player player, float wait)
    {
        player.transform.position = new Vector3(0, 1, 8.5f);
        Step(0.1f);
        Press(KeyCode.F);
        // Callers choose how long the transition runs. The tests pass waits from 1 to 5 seconds,
        // either to stop during a load or to let it finish.
        Step(wait);
    }

    static Player EnterField()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        // Callers inspect field state straight after this returns, so they rely on this 5 second
        // wait.
        UsePortal(player, 5f);
        return player;
    }

    /// <summary>Stands the player just behind the creep, facing it, and swings once.</summary>
    static void Swing(Player player, Creep creep)
    {
        // Two units along -Z with identity rotation makes the player face +Z, toward the creep.
        // For example, a creep at (5,0,10) puts the player at (5,0,8).
        player.transform.SetPositionAndRotation(creep.transform.position + Vector3.back * 2, Quaternion.identity);
        Press(KeyCode.Mouse0);
        Step(0.3f);
    }

    [Fact]
    public void Field_SpawnsCreepsUpToItsCapacity_AndRemovesThemWhenThePlayerLeaves()
    {
        Player player = EnterField();
        var spawner = Object.FindObjectOfType<CreepSpawner>();
        // Two creeps must exist. Each must share the player's scene and be registered in
        // NetworkServer.spawned.
        Assert.Equal(2, spawner._spawnedCreeps.Count);
        Assert.All(spawner._spawnedCreeps, c => Assert.Equal(player.gameObject.scene, c.gameObject.scene));
        Assert.All(spawner._spawnedCreeps, c => Assert.Contains(c.netIdentity, NetworkServer.spawned.Values));
        // The models are captured before leaving because the spawner list is emptied afterwards. A
        // destroyed Unity object converts to false, and the later Assert.False(m) relies on that.
        var models = spawner._spawnedCreeps.Select(c => c._creepModel).ToList();
        Assert.All(models, m => Assert.Equal(player.gameObject.scene, m.scene));
        UsePortal(player, 2.5f);
        // Unity's bool conversion checks that the spawner itself is not destroyed, while its
        // creeps and their models must be gone.
        Assert.True(spawner);
        Assert.Empty(spawner._spawnedCreeps);
        Assert.Empty(Object.FindObjectsOfType<Creep>());
        Assert.All(models, m => Assert.False(m));
        Assert.Empty(Errors);
    }

    [Fact]
    public void Creep_WandersThenChasesTheAttacker_AndJumpsAtIt()
    {
        Player player = EnterField();
        var creep = Object.FindObjectOfType<BasicCreep>();
        // Before any attack, the pathfinder target must be a wander marker in the creep's own
        // scene rather than the player.
        Transform marker = creep._pathFindCtrl._target;
        Assert.Equal("_newCastWanderer", marker.name);
        Assert.Equal(creep.gameObject.scene, marker.gameObject.scene);
        var health = player.GetComponent<StatusEntity>();
        Swing(player, creep);
        Assert.Equal(player, creep._playerTagged);
        Assert.Equal(player.netIdentity, creep._targetedNetObj);
        Assert.True(creep.GetComponent<StatusEntity>()._currentHealth < creep._MaxHealth);
        Step(1.5f);
        player.transform.position = creep.transform.position + Vector3.back * 12;
        int before = health._currentHealth;
        float closest = 12;
        // The for increment advances one frame after each sample, so the first distance is taken
        // before any movement. Closest starts at 12, the distance the player was moved to, so it
        // only falls if the creep actually closes in.
        for (int i = 0; i < 150; i++, Engine.Step(Frame)) closest = Mathf.Min(closest, Vector3.Distance(creep.transform.position, player.transform.position));
        Assert.Equal(player.transform, creep._pathFindCtrl._target);
        Assert.True(closest < 4);
        // Health was captured before the chase, so the drop measured here covers the chase and
        // these 4 seconds.
        Step(4f);
        Assert.True(health._currentHealth < before);
        Assert.Empty(Errors);
    }

    [Fact]
    public void KilledCreep_GivesExpAndLoot_ThenRespawnsAfterItsBuffer()
    {
        Player player = EnterField();
        var creep = Object.FindObjectOfType<BasicCreep>();
        ((ScriptableBasicCreep)creep._scriptableCreep)._chanceToJumpAtTarget = 0; // holds it still for the swings
        // At most 30 swings, stopping as soon as the creep is Dead. If 30 are not enough, the next
        // assert fails.
        for (int i = 0; i < 30 && creep._currentCreepCondition != CreepCondition.Dead; i++) Swing(player, creep);
        Assert.Equal(CreepCondition.Dead, creep._currentCreepCondition);
        Assert.True(player.GetComponent<PlayerStats>()._currentExp > 0);
        // The dropped item must be tagged with the killer's net identity and lie in the creep's
        // scene.
        Assert.Contains(Object.FindObjectsOfType<ItemObject>(), i => i._itemName == "Slime Gel" && i._taggedID == player.netIdentity && i.gameObject.scene == creep.gameObject.scene);
        // The renderer is captured now so its enabled flag can be compared while the creep is dead
        // and again after respawn.
        var body = creep._creepModel.GetComponentInChildren<SkinnedMeshRenderer>();
        Vector3 spot = creep.transform.position;
        // Three seconds after death the creep must still be Dead with its body hidden, so the
        // respawn buffer has to be longer than that.
        Step(3f);
        Assert.Equal(CreepCondition.Dead, creep._currentCreepCondition);
        Assert.False(body.enabled);
        // Standing one unit back from where the creep died, two F presses half a second apart come
        // next. The inventory must then hold the gel and some currency. By that point the creep
        // must also be Idle at full health with no tagged player.
        player.transform.position = spot + Vector3.back;
        Press(KeyCode.F);
        Step(0.5f);
        Press(KeyCode.F);
        Step(0.5f);
        var inventory = player.GetComponent<PlayerInventory>();
        Assert.Contains(inventory._heldItems, i => i._itemName == "Slime Gel");
        Assert.True(inventory._currentCurrency > 0);
        Assert.Equal(CreepCondition.Idle, creep._currentCreepCondition);
        Assert.True(body.enabled);
        Assert.Equal(creep._MaxHealth, creep.GetComponent<StatusEntity>()._currentHealth);
        Assert.Null(creep._playerTagged);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Creep_SpawnedBeforeTheLocalPlayerExists_SpawnsWithoutErrors()
    {
        // No character is created or entered, so the creep is spawned before any local player
        // exists.
        Menu.Init_MultiplayerHost();
        Step(0.1f);
        GameObject go = Object.Instantiate(AtlyssNetworkManager._current._networkObjectLibrary._creepObjects[0]);
        // The scriptable creep is assigned before NetworkServer.Spawn, so it is already set when
        // the object goes live.
        go.GetComponent<BasicCreep>()._scriptableCreep = GameManager._current._cachedScriptableCreeps[0];
        NetworkServer.Spawn(go);
        Step(0.5f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void CreepFallenOutOfTheWorld_DiesWithoutExp_AndComesBack()
    {
        Player player = EnterField();
        var creep = Object.FindObjectOfType<BasicCreep>();
        // A y of -130 puts the creep far below the field. Within 0.1 seconds it must be Dead with
        // the player's exp still 0, and after 4 more seconds it must be Idle above y = 0.
        creep.transform.position = Vector3.down * 130;
        Step(0.1f);
        Assert.Equal(CreepCondition.Dead, creep._currentCreepCondition);
        Assert.Equal(0, player.GetComponent<PlayerStats>()._currentExp);
        Step(4f);
        Assert.Equal(CreepCondition.Idle, creep._currentCreepCondition);
        Assert.True(creep.transform.position.y > 0);
    }

    [Fact]
    public void Portal_TakesThePlayerToTheFieldSpawnPoint_AndUnloadsTheEmptyHub()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        // The player reaches the portal by holding W for 0.3 seconds instead of being placed. The
        // 6 second wait then covers the field load and the hub unload.
        Input.Press(KeyCode.W);
        Step(0.3f);
        Input.Release(KeyCode.W);
        Press(KeyCode.F);
        Step(6f);
        // Single requires the hub instance to be gone, leaving exactly one loaded instance.
        MapInstance field = Maps._loadedInstances.Single();
        Assert.Equal(Scenes.Field, field._loadedScene.path);
        Assert.Equal(field._loadedScene, player.gameObject.scene);
        Assert.True(Vector3.Distance(field._instanceSpawnPoints[0].position, player.transform.position) < 1.5f);
        Assert.Contains(player.netIdentity, field._peersInInstance);
        Assert.Equal(GameCondition.In_Game, player._currentGameCondition);
        Assert.False(Loaded(Scenes.Hub));
        Assert.Empty(Errors);
    }

    [Fact]
    public void PortalLoad_CursorGoesDownWithS_AndUpWithW()
    {
        Create("Ada", 0.6f);
        UsePortal(Enter(), 2f);
        // The cursor Rigidbody is reached by field name. The 2 second portal wait leaves the load
        // screen running while S and W are held.
        var cursor = (Rigidbody)Build.Get(LoadSceneManager._current, "_loadCursorRb");
        Input.Press(KeyCode.S);
        Step(0.5f);
        Input.Release(KeyCode.S);
        float low = cursor.position.y;
        Assert.True(low < -1f);
        Input.Press(KeyCode.W);
        Step(0.5f);
        Input.Release(KeyCode.W);
        // W must lift the cursor more than one unit above the low point that S reached.
        Assert.True(cursor.position.y > low + 1f);
    }

    [Fact]
    public void Portal_Closed_DoesNothing_LocalOne_TeleportsInTheMap_EmptyOne_Warns()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        var portal = Object.FindObjectOfType<Portal>();
        // While the portal is disabled, using it must leave the player in the hub.
        portal.Enable_Portal(false);
        UsePortal(player, 2f);
        Assert.Equal(Scenes.Hub, player.gameObject.scene.path);
        portal.Enable_Portal(true);
        // An empty sub-scene plus a local spawn location turns the portal into an in-map teleport,
        // which must land exactly on (20,1,20).
        portal._scenePortal._subScene = string.Empty;
        var spot = new GameObject("_spot").transform;
        spot.position = new Vector3(20, 1, 20);
        Build.Set(portal, "_localSpawnLocation", spot);
        UsePortal(player, 1f);
        Assert.Equal(Scenes.Hub, player.gameObject.scene.path);
        Assert.Equal(new Vector3(20, 1, 20), player.transform.position);
        // With neither a sub-scene nor a local location set, the only expected outcome is the
        // logged warning.
        Build.Set(portal, "_localSpawnLocation", null);
        UsePortal(player, 1f);
        Assert.Contains(Debug.Logs, l => l.Contains("No subscene or local instance position applied to this portal."));
    }

    [Fact]
    public void HostInAMap_GetsCopiesOfItsSolidColliders_WithTheirShapes()
    {
        Create("Ada", 0.6f);
        Enter();
        // The cast throws if this member holds anything other than a List<GameObject>.
        var copies = (System.Collections.Generic.List<GameObject>)Build.Get(Maps._loadedInstances.Single(), "_environmentHostColliders");
        Vector3 ledge = Named<BoxCollider>("_ladderLedge").transform.position, rock = Named<SphereCollider>("_rock").transform.position;
        // Copies are matched to their originals by world position; Vector3 == compares within a
        // small tolerance. Each copy must keep the box size (3,0.5,8) or the sphere radius 2.
        Assert.Equal(new Vector3(3, 0.5f, 8), copies.Single(c => c.transform.position == ledge).GetComponent<BoxCollider>().size);
        Assert.Equal(2, copies.Single(c => c.transform.position == rock).GetComponent<SphereCollider>().radius);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Map_LeftBeforeItsLoadDelay_StaysLoadedUntilTheDelayHasPassed()
    {
        Player player = EnterField();
        // Three seconds after entering the field the player is back in the hub, yet both instances
        // stay loaded. Five seconds later only the hub may remain.
        UsePortal(player, 3f);
        Assert.Equal(Scenes.Hub, player.gameObject.scene.path);
        Assert.True(Loaded(Scenes.Field));
        Assert.Equal(2, Maps._loadedInstances.Count);
        Step(5f);
        Assert.False(Loaded(Scenes.Field));
        Assert.Equal(Scenes.Hub, Maps._loadedInstances.Single()._loadedScene.path);
    }

    [Fact]
    public void AbstractMap_ReenteredWhileItsCopyIsLoaded_TakesThePlayerIntoANewCopyOnly()
    {
        Player player = EnterField();
        // The 4.7 second wait returns the player to the hub while the first field copy is still
        // loaded. The 1.5 second trip that follows must open a second field instance.
        UsePortal(player, 4.7f);
        UsePortal(player, 1.5f);
        MapInstance[] fields = Maps._loadedInstances.Where(m => m._loadedScene.path == Scenes.Field).ToArray();
        Assert.Equal(2, fields.Length);
        // The order of _loadedInstances matters here: the newer copy is expected at index 1,
        // holding only this player.
        Assert.Equal(fields[1]._loadedScene, player.gameObject.scene);
        Assert.Single(fields[1]._peersInInstance);
        Assert.Single(fields[0]._peersInInstance); // the earlier visit only
    }

    [Fact]
    public void Triggers_ToggleByKey_AndByZone_LexiconShowsItsText()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        var key = Named<InteractTrigger>("_interactTrigger");
        // Counts invocations of the trigger's private UnityEvent through an added listener.
        int on = 0;
        ((UnityEvent)Build.Get(key, "_OnTriggerEvent")).AddListener(() => on++);
        // (10,1,1.5) is the key trigger spot, (10,1,9.5) lies inside the zone, (10,1,6) lies
        // outside it, and (-10,1,9.5) is the lexicon spot.
        player.transform.position = new Vector3(10, 1, 1.5f);
        Step(0.1f);
        Press(KeyCode.F);
        Assert.NotEqual(0, on);
        Assert.True((bool)Build.Get(key, "_triggerEnabled"));
        Step(1f);
        // The second press, one second after the first, must switch the key trigger off again.
        Press(KeyCode.F);
        Assert.False((bool)Build.Get(key, "_triggerEnabled"));
        var zone = Named<InteractTrigger>("_zoneTrigger");
        player.transform.position = new Vector3(10, 1, 9.5f);
        Step(0.1f);
        Assert.True((bool)Build.Get(zone, "_triggerEnabled"));
        player.transform.position = new Vector3(10, 1, 6);
        Step(0.1f);
        Assert.False((bool)Build.Get(zone, "_triggerEnabled"));
        var lexicon = player.GetComponent<PlayerLexicon>();
        player.transform.position = new Vector3(-10, 1, 9.5f);
        Step(0.1f);
        Assert.True(((GameObject)Build.Get(lexicon, "_lexiconIcoObject")).activeSelf);
        Press(KeyCode.R);
        Assert.True(((GameObject)Build.Get(lexicon, "_lexiconWindowObject")).activeSelf);
        Assert.Equal("There is nothing of interest here.", ((Text)Build.Get(lexicon, "_lexiconTextField")).text);
    }

    [Fact]
    public void Triggers_OneTimeStaysOn_ResetTimerTurnsOffThenWaitsBeforeRetriggering()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        // The value returned by Build.Set is used as the trigger from here on.
        var key = Build.Set(Named<InteractTrigger>("_interactTrigger"), "_oneTimeOnly", true);
        player.transform.position = new Vector3(10, 1, 1.5f);
        Step(0.1f);
        Press(KeyCode.F);
        Step(1f);
        Press(KeyCode.F);
        // With _oneTimeOnly set, the second press must leave the trigger enabled.
        Assert.True((bool)Build.Get(key, "_triggerEnabled"));
        // With a reset timer of 2 and the player inside the zone, the trigger is on at 1.5 s and
        // off by 2.5 s. It is still off at 3.1 s and on again by 3.7 s, so there is a wait after
        // the reset before it fires again.
        var zone = Build.Set(Named<InteractTrigger>("_zoneTrigger"), "_resetTimer", 2);
        player.transform.position = new Vector3(10, 1, 9.5f);
        Step(1.5f);
        Assert.True((bool)Build.Get(zone, "_triggerEnabled"));
        Step(1f);
        Assert.False((bool)Build.Get(zone, "_triggerEnabled"));
        Step(0.6f);
        Assert.False((bool)Build.Get(zone, "_triggerEnabled"));
        Step(0.6f);
        Assert.True((bool)Build.Get(zone, "_triggerEnabled"));
    }

    [Fact]
    public void SmoothSync_RegistersItsHandlersOnEachStart()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        Assert.True(SmoothControllerMirror.isHandlerRegistered);
        // No Step follows the send, so the position must already be (3,1,3) as soon as the message
        // is sent.
        NetworkClient.connection.Send(new NetworkStateMirror { netId = player.netId, position = new Vector3(3, 1, 3), rotation = Quaternion.identity });
        Assert.Equal(new Vector3(3, 1, 3), player.transform.position);
        Press(KeyCode.F2);
        // F2 must clear the registration flag. Entering again must register the handlers anew so
        // that a server broadcast moves the player.
        Assert.False(SmoothControllerMirror.isHandlerRegistered);
        player = Enter();
        NetworkServer.SendToAll(new NetworkStateMirror { netId = player.netId, position = new Vector3(4, 1, 4), rotation = Quaternion.identity });
        Assert.Equal(new Vector3(4, 1, 4), player.transform.position);
    }

    [Fact]
    public void Pathfinder_WalksTheMeshToItsWaypoint_AndStopsNearIt()
    {
        EnterField();
        var walker = Object.FindObjectOfType<PathfindController>();
        Step(6f);
        Assert.Equal("_waypoint", walker._target.name);
        Assert.True(walker._isStoppedAndNearTarget);
        // InRange is inclusive: the walker must stop at least 3 units from the waypoint and no
        // farther than its stopping distance.
        Assert.InRange(Vector3.Distance(walker.transform.position, walker._target.position), 3, walker._targetStoppingDistance);
    }

    [Fact]
    public void Pathfinder_DropsATargetInAnotherScene_AndHeadsBackToItsPost()
    {
        EnterField();
        var walker = Object.FindObjectOfType<PathfindController>();
        // The distance from the post is measured before retargeting. After 3 seconds the target
        // must be null and the walker more than 2 units closer to _setPos.
        float away = Vector3.Distance(walker.transform.position, walker._setPos);
        walker._target = GameManager._current.transform;
        Step(3f);
        Assert.Null(walker._target);
        Assert.True(Vector3.Distance(walker.transform.position, walker._setPos) < away - 2);
    }
}
