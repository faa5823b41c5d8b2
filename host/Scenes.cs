// The scenes the engine's editor would hold, built in code: the bootstrap scene (index 0), the main
// scene (index 1) and the map scenes.
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Build;

public static class Scenes
{
    public const string Hub = "Assets/Scenes/map_hub.unity";
    public const string Field = "Assets/Scenes/map_field.unity";

    public static void Register()
    {
        // Program loads index 0 at start, so the bootstrap scene must keep index 0; index 1 is the
        // main scene and the maps follow it.
        SceneManager.Register(0, "Assets/Scenes/bootstrap.unity", Bootstrap);
        SceneManager.Register(1, "Assets/Scenes/main.unity", MainScene);
        // Hub is also written into MapInstancingManager._hubMap in MainScene, so the registered
        // path and that field share one constant.
        SceneManager.Register(2, Hub, s => Maps.Hub());
        SceneManager.Register(3, Field, s => Maps.Field());
    }

    /// <summary>
    /// The bootstrap scene holds only an AutoLoad object whose isBootStrapScene field is set to
    /// true; the field is given by its name as a string.
    /// </summary>
    static void Bootstrap(Scene scene) => Set(Obj("AutoLoad", null, typeof(AutoLoad)).GetComponent<AutoLoad>(), "isBootStrapScene", true);

    static void MainScene(Scene scene)
    {
        // One Assets result supplies the player, item and creep prefabs to the network manager,
        // the data to GameManager and StatLogics, and the menus.
        var assets = Assets.Load();

        var net = Obj("_networkManager", null, typeof(AtlyssNetworkManager), typeof(MapInstancingManager), typeof(ProfileDataSender), typeof(TelepathyTransport));
        var manager = net.GetComponent<AtlyssNetworkManager>();
        manager.playerPrefab = assets.PlayerPrefab;
        manager._networkObjectLibrary = new NetworkObjectLibrary { _itemObject = assets.ItemPrefab, _creepObjects = new[] { assets.CreepPrefab } };
        // The transport assigned is the TelepathyTransport added to this same object.
        manager.transport = net.GetComponent<TelepathyTransport>();
        net.GetComponent<MapInstancingManager>()._hubMap = Hub;

        var game = Obj("_gameManager", null, typeof(GameManager), typeof(StatLogics), typeof(InputControlManager), typeof(Smooth.SmoothControllerMirror));
        assets.ApplyTo(game.GetComponent<GameManager>(), game.GetComponent<StatLogics>());

        Obj("_eventSystem", null, typeof(EventSystem));
        Obj("_visualManager", null, typeof(VisualManager));
        Menus.Build(assets);
        Fill(net);
        Fill(game);
    }
}
