/*
 * Drives the host console through the GameTest Console helper, which hands each typed line to
 * HostConsole and runs one frame, then checks replies by searching the accumulated console text.
 * Most tests start a dedicated server from the main menu first and then issue commands. The
 * countdown tests advance time with Step, which runs whole 1/60 s frames.
 */
using System.IO;
using Mirror;
using UnityEngine;
using Xunit;

public class ConsoleTests : GameTest
{
    [Fact]
    public void Help_ListsCommands_AndUnknownCommandIsRefused()
    {
        Console("/starthost");
        Console("/help");
        Assert.Contains("/shutdown - shuts down the server.", ConsoleText);
        Assert.Contains("/clear - clears console log.", ConsoleText);
        Console("/nothing");
        Assert.Contains("'/nothing' is invalid command.", ConsoleText);
    }

    [Fact]
    public void StartHost_StartsTheServer_ThenRefusesWhileRunning()
    {
        // On its own, starthost brings up only the server, with no local client, and the reply
        // names the server and port 7777.
        Console("/starthost");
        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.Contains($"Server ({AtlyssNetworkManager._current._serverName}) Initialized. Port: 7777.", ConsoleText);
        Console("/starthost");
        Assert.Contains("Server is already running.", ConsoleText);
    }

    [Fact]
    public void Shutdown_WithoutCount_StopsAtOnce()
    {
        MainMenuManager._current.Init_MultiplayerServer();
        Console("/shutdown");
        Assert.False(NetworkServer.active);
        Assert.Equal(MainMenuCondition.MainMenu, MainMenuManager._current._mainMenuCondition);
    }

    [Fact]
    public void Shutdown_Countdown_AnnouncesEveryTenSecondsThenEachSecond_ThenStops()
    {
        MainMenuManager._current.Init_MultiplayerServer();
        Console("/shutdown 20");
        Assert.Contains("The server will be shutting down soon (Set Timer: 20).", ConsoleText);
        Console("/shutdown 5");
        Assert.Contains("Server already undergoing shutdown phase.", ConsoleText);
        // Step rounds to whole frames, so 1.1 s is 66 frames. That is enough for the first
        // announcement of the full 20.
        Step(1.1f);
        Assert.Contains("Server shut down in 20 seconds...", ConsoleText);
        // After 9 more seconds (about 10.1 s in) no 11-second line has appeared. This separates
        // the ten-second announcements from the per-second ones.
        Step(9f);
        Assert.DoesNotContain("Server shut down in 11 seconds...", ConsoleText);
        Step(1.5f);
        Assert.Contains("Server shut down in 10 seconds...", ConsoleText);
        // 10.5 s more (about 22.1 s in) reaches the 0 line while the server is still up. It stops
        // only on the following second.
        Step(10.5f);
        Assert.Contains("Server shut down in 0 seconds...", ConsoleText);
        Assert.True(NetworkServer.active);
        Step(1.1f);
        Assert.False(NetworkServer.active);
    }

    [Fact]
    public void CancelShutdown_StopsTheCountdown_AndIsRefusedWithoutOne()
    {
        MainMenuManager._current.Init_MultiplayerServer();
        Console("/cancelsd");
        Assert.Contains("Server is not undergoing a shutdown.", ConsoleText);
        Console("/shutdown 3");
        Console("/cancelsd");
        Assert.Contains("[SERVER]: Server shutdown cancelled.", ConsoleText);
        // Five seconds outlasts the 3-second count, so a server still active here shows the cancel
        // held.
        Step(5f);
        Assert.True(NetworkServer.active);
        Assert.DoesNotContain("Server shut down in 0 seconds...", ConsoleText);
    }

    [Fact]
    public void Clients_ListsConnections_OrSaysThereAreNone()
    {
        MainMenuManager._current.Init_MultiplayerServer();
        Console("/clients");
        Assert.Contains("There are no connected clients.", ConsoleText);
        // The server is shut down before hosting, so the single listed connection is the host's
        // own local client, shown as connID 0 in character select.
        Console("/shutdown");
        MainMenuManager._current.Init_MultiplayerHost();
        Step(0.1f);
        Console("/clients");
        Assert.Contains("1 connected clients found.", ConsoleText);
        Assert.Contains("[connID: 0] Character Select", ConsoleText);
    }

    [Fact]
    public void MapList_ListsLoadedInstances_OrSaysThereAreNone()
    {
        MainMenuManager._current.Init_MultiplayerServer();
        Console("/maplist");
        Assert.Contains("There are no loaded map instances.", ConsoleText);
        AtlyssNetworkManager._current._mapInstanceManager.Init_LoadSubScene(Scenes.Hub);
        Step(0.5f);
        Console("/maplist");
        Assert.Contains("1 map instances found.", ConsoleText);
        // The pattern only needs a non-blank name after a closing bracket and a numeric ID, so it
        // holds whatever the instance is called.
        Assert.Matches(@"\] \S.* \[ID:\d+\]", ConsoleText);
    }

    [Fact]
    public void SaveLog_WritesTheAuditFile_AndClearEmptiesTheLog()
    {
        MainMenuManager._current.Init_MultiplayerServer();
        Console("/savelog");
        // GameTest points dataPath at a fresh temp folder for each test, so exactly one audit file
        // can exist.
        string[] files = Directory.GetFiles(Path.Combine(Application.dataPath, "AuditLogs"), "AuditLog_[*].rtf");
        Assert.Single(files);
        Assert.Contains("Initialized. Port: 7777.", File.ReadAllText(files[0]));
        Assert.Contains("Audit log saved.", ConsoleText);
        Console("/clear");
        Assert.Equal("", ConsoleText);
    }
}
