/*
 * Checks the main menu's canvas switching and each way a session starts and stops: solo host,
 * multiplayer host, dedicated server, joining by address, and three ways to disconnect. Each test
 * starts from the main menu that GameTest loads. The shared AssertStopped check expects the
 * network stopped, the main menu back, and both the console text and the peer list emptied.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SessionTests : GameTest
{
    /// <summary>
    /// Reads a text field of the host console by its field name.
    /// </summary>
    static string Info(string field) => ((Text)Build.Get(HostConsole._current, field)).text;

    [Fact]
    public void MenuCondition_SwitchesCanvases()
    {
        Menu.Set_MenuCondition(2);
        Assert.Equal(MainMenuCondition.CharacterCreation, Menu._mainMenuCondition);
        Assert.True(Menu._characterCreationUIObject.activeSelf);
        Assert.False(Menu._characterSelectUIObject.activeSelf);
        Assert.False(((GameObject)Build.Get(Menu, "_mainMenuCanvasObject")).activeSelf);
    }

    [Fact]
    public void SoloGame_HostsWithoutListening_AndKeepsTheConsoleClosed()
    {
        // Solo hosting keeps the server from listening, and the back quote key does not open the
        // console there.
        Menu.Init_SingleplayerHost();
        Step(0.1f);
        Assert.True(NetworkServer.active && NetworkClient.isConnected && NetworkServer.dontListen);
        Assert.Equal(MainMenuCondition.CharacterSelect, Menu._mainMenuCondition);
        Press(KeyCode.BackQuote);
        Assert.False(HostConsole._current._isOpen);
    }

    [Fact]
    public void MultiplayerHost_TogglesTheConsole_AndShowsServerInfo()
    {
        Menu.Init_MultiplayerHost();
        Step(0.1f);
        Assert.Equal(MainMenuCondition.CharacterSelect, Menu._mainMenuCondition);
        Press(KeyCode.BackQuote);
        Assert.True(HostConsole._current._isOpen);
        Press(KeyCode.BackQuote);
        Assert.False(HostConsole._current._isOpen);
        // The info panel shows the server name, 'No password', port 7777 over TCP, and one
        // connection, the host's own.
        Assert.Equal(AtlyssNetworkManager._current._serverName, Info("_serverNameText"));
        Assert.Equal("No password", Info("_serverPasswordText"));
        Assert.Equal("Port: 7777 (TCP)", Info("_serverPortText"));
        Assert.Equal($"Connections: 1 / {NetworkServer.maxConnections}", Info("_serverConnectionsText"));
    }

    [Fact]
    public void DedicatedServer_RunsServerOnly_WithTheConsoleForcedOpen()
    {
        Menu.Init_MultiplayerServer();
        Step(0.1f);
        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.Equal(MainMenuCondition.ServerMenu, Menu._mainMenuCondition);
        Assert.True(HostConsole._current._isOpen);
        Press(KeyCode.BackQuote);
        Assert.True(HostConsole._current._isOpen);
    }

    [Fact]
    public void Join_WithBlankAddress_TriesLocalhost_AndReturnsToMainMenuOnFailure()
    {
        // With no address entered, joining falls back to localhost. With nothing listening, the
        // attempt fails within 1.2 s and the menu returns to the main menu.
        Menu.Set_MenuCondition(1);
        Menu.Connect_ToServer();
        Step(1.2f);
        Assert.Equal("localhost", AtlyssNetworkManager._current.networkAddress);
        Assert.False(NetworkClient.isConnected);
        Assert.False(NetworkClient.isConnecting);
        Assert.Equal(MainMenuCondition.MainMenu, Menu._mainMenuCondition);
    }

    [Fact]
    public void Join_ReachesAServerListeningInThisProcess()
    {
        // A dedicated server started in this process is reached at the default address, and the
        // joined client shows as one entry in the console's peer list.
        Menu.Init_MultiplayerServer();
        Menu.Connect_ToServer();
        Step(1.2f);
        Assert.True(NetworkClient.isConnected);
        Assert.Equal(MainMenuCondition.CharacterSelect, Menu._mainMenuCondition);
        Assert.Single(HostConsole._current._peerListEntries);
    }

    void AssertStopped()
    {
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.Equal(MainMenuCondition.MainMenu, Menu._mainMenuCondition);
        Assert.Equal("", ConsoleText);
        Assert.Empty(HostConsole._current._peerListEntries);
    }

    [Fact]
    public void Disconnect_ByF2_StopsTheHost()
    {
        Menu.Init_MultiplayerHost();
        Step(0.1f);
        Press(KeyCode.F2);
        AssertStopped();
    }

    [Fact]
    public void Disconnect_FromCharacterSelect_StopsTheHost()
    {
        Menu.Init_MultiplayerHost();
        Step(0.1f);
        Menu.GetComponent<CharacterSelectManager>().Init_DisconnectClient();
        Step(0.1f);
        AssertStopped();
    }

    [Fact]
    public void Disconnect_FromTheConsole_StopsTheServer()
    {
        Menu.Init_MultiplayerServer();
        Step(0.1f);
        HostConsole._current.Init_ServerDisconnect();
        Step(0.1f);
        AssertStopped();
    }
}
