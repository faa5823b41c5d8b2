/*
 * Extends Mirror's NetworkManager to run this game's host and client sessions. On the server it
 * registers profile messages, logs connections to a host console and turns away banned addresses.
 * On the client it registers the spawnable prefabs from the object library. Each frame it also
 * reads keys typed into the process console without blocking, builds a line that is handed to the
 * host console on Enter, and lets F2 end the running session. Stopping either side resets the main
 * menu, and stopping the server also unloads map sub-scenes and clears message handlers.
 */
using UnityEngine;
using Mirror;
using System.Text.RegularExpressions;

[System.Serializable]
public class NetworkObjectLibrary
{
    [Header("Networked Object Library")]
    public GameObject _itemObject = null;
    public GameObject[] _creepObjects = null;
}

public class AtlyssNetworkManager : NetworkManager
{
    /// <summary>
    /// Singleton set in Awake; a later instance waking replaces it.
    /// </summary>
    public static AtlyssNetworkManager _current { get; private set; }
    [Header("Network Object Registry")]
    public NetworkObjectLibrary _networkObjectLibrary;
    /// <summary>
    /// Both are fetched with GetComponent in Awake, so these components must sit on the same
    /// GameObject as this manager.
    /// </summary>
    [HideInInspector] public MapInstancingManager _mapInstanceManager = null;
	[HideInInspector] public ProfileDataSender _profileDataSender = null;

    public string _serverName = "ATLYSS Server";
    public string _serverPassword = string.Empty;
    /// <summary>
    /// Compared by exact string match against each connecting client's address in OnServerConnect.
    /// </summary>
    public System.Collections.Generic.List<string> _bannedAddresses = new System.Collections.Generic.List<string>();
    
    public bool _inSoloMode = false;
    public bool _inServerMode = false;

    public override void Awake()
    {
        base.Awake();
        _current = this;
        _mapInstanceManager = GetComponent<MapInstancingManager>();
        _profileDataSender = GetComponent<ProfileDataSender>();

        // Clear_ConsoleInit runs 1.35 seconds later and does nothing unless the server is active
        // by then.
        Invoke("Clear_ConsoleInit", 1.35f);
    }
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.F2))
        {
            // When hosting, StopHost stops both server and client; the Disconnect below covers a
            // client-only session.
            if (NetworkServer.active && NetworkClient.isConnected)
            {
                StopHost();
            }

            NetworkClient.Disconnect();
        }

        Console_GetInput();
    }
    void Clear_ConsoleInit()
    {
        if (!NetworkServer.active)
            return;

        System.Console.Clear();
        HostConsole._current.New_InitalizeServerMessage();
    }

    /// <summary>
    /// Holds the typed line across frames; it is trimmed before being sent and emptied after each
    /// Enter.
    /// </summary>
    string _consoleInputBuffer = "";

    void ProcessInput() => HostConsole._current.Init_ServerMessage(_consoleInputBuffer);
    void Console_GetInput()
    {
        // Returning when no key is waiting keeps ReadKey from blocking the frame.
        if (!System.Console.KeyAvailable) return;

        System.ConsoleKeyInfo _key = System.Console.ReadKey();

        if (_key.Key == System.ConsoleKey.Backspace)
        {
            if (_consoleInputBuffer.Length > 0)
            {
                // Backspace, space, backspace erases the last character on screen while the buffer
                // drops the same character; on an empty buffer nothing happens.
                System.Console.Write("\b \b");
                _consoleInputBuffer = _consoleInputBuffer.Substring(0, _consoleInputBuffer.Length - 1);
            }
        }
        else if (_key.Key == System.ConsoleKey.Enter)
        {
            // An empty buffer is ignored, but trimming comes after this check, so a buffer of
            // three spaces still reaches ProcessInput as an empty string.
            if (_consoleInputBuffer.Length > 0)
            {
                System.Console.WriteLine();
                _consoleInputBuffer = _consoleInputBuffer.Trim();
                ProcessInput();
                _consoleInputBuffer = "";
            }
        }
        else
        {
            // The class runs from space to tilde, the printable ASCII range, so keys such as
            // arrows or accented letters are neither echoed nor stored.
            if (Regex.IsMatch(_key.KeyChar.ToString(), "[ -~]"))
            {
                System.Console.Write(_key.KeyChar);
                _consoleInputBuffer += _key.KeyChar.ToString();
            }
        }
    }
    public override void OnStartServer()
	{
		base.OnStartServer();
		_profileDataSender.Init_RegisterProfileMessage();
		HostConsole._current.New_InitalizeServerMessage();
	}
	public override void OnStopServer()
	{
		base.OnStopServer();
		_mapInstanceManager.Init_UnloadAllSubScenes();
		MainMenuManager._current.Reset_MainMenuConditions();

		HostConsole._current.Clear_Log();
        // Removing every server message handler here is why OnStartServer registers the profile
        // message again on the next start.
        NetworkServer.ClearHandlers();
    }
	public override void OnStartClient()
	{
		base.OnStartClient();
		Register_NetworkObjects();
	}
	public override void OnStopClient()
	{
		base.OnStopClient();

		MainMenuManager._current.Reset_MainMenuConditions();
        // Dropping the spawner registrations lets Register_NetworkObjects register the prefabs
        // afresh on the next client start.
        NetworkClient.ClearSpawners();
	}
    public override void OnClientConnect()
    {
        base.OnClientConnect();
        MainMenuManager._current._mainMenuCondition = MainMenuCondition.CharacterSelect;
    }
    public override void OnServerConnect(NetworkConnectionToClient _conn)
    {
        base.OnServerConnect(_conn);
        // The ban check runs after the base call; a banned connection is dropped before it is
        // logged or given a peer list entry.
        if (_bannedAddresses.Contains(_conn.address)) { _conn.Disconnect(); return; }
        HostConsole._current.New_LogMessage(string.Format("Client connection occured on the server. [connectionID: {0}]", _conn.connectionId));
        HostConsole._current.Create_PeerListEntry(_conn.connectionId);
    }
    public override void OnServerDisconnect(NetworkConnectionToClient _conn)
    {
        base.OnServerDisconnect(_conn);
        HostConsole._current.New_LogMessage(string.Format("Client disconnection occured on the server. [connectionID: {0}]", _conn.connectionId));
        HostConsole._current.Destroy_PeerListEntry(_conn.connectionId);
    }
    // [CLIENT][UTILITY] Registers all objects that are spawned by the server.
    void Register_NetworkObjects()
    {
        // Null entries in the creep array are skipped, so gaps left in the inspector array are
        // allowed.
        NetworkObjectLibrary _library = _networkObjectLibrary;

        foreach (GameObject _creepPrefab in _library._creepObjects)
            if (_creepPrefab != null) { NetworkClient.RegisterPrefab(_creepPrefab); }

        NetworkClient.RegisterPrefab(_library._itemObject);
    }
}
