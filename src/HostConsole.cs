/*
 * Runs the host's server console: a log panel, an input field for chat and slash commands, and
 * live lists of connected peers and loaded map instances. Each frame Update refreshes button
 * states and prompts, prunes dead instance rows, handles opening, closing and focus, and rewrites
 * the server info labels. Typed text reaches Init_ServerMessage, which either passes a slash
 * command to the ConsoleCommandManager on the same GameObject or broadcasts the text to every
 * client as a ServerMessage. Log lines are timestamped, appended to the on-screen text, echoed to
 * the standard console and can be saved as an audit file. Other scripts reach the console through
 * the static _current instance.
 */
using Mirror;
using System.IO; 
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HostConsole : MonoBehaviour
{
    AtlyssNetworkManager _nM; 
    ConsoleCommandManager _cmdManager; 


    [Header("Host Console")]
    [SerializeField] MenuElement _hostConsoleElement = null; 
    [SerializeField] Text _hostConsolePressPrompt = null; 
    [SerializeField] Camera _hostConsoleCamera = null; 


    
    /// <summary>
    /// Copied from the menu element at the end of Update, so during that frame's other steps it
    /// holds the previous frame's open state.
    /// </summary>
    public bool _isOpen = false;
    public bool _focusedInInput = false;

    [Header("Console Log")]
    [SerializeField] Text _consoleTextField = null; 
    [SerializeField] InputField _consoleInputField = null; 
    [SerializeField] ScrollRect _consoleLogContent = null; 
    [SerializeField] Button _consoleClearFieldButton = null; 
    [SerializeField] Button _consoleAuditSaveButton = null; 
    string _dataPath = string.Empty; 



    [Header("Data Entry Lists")]
    [SerializeField] GameObject _peerListDataEntryPrefab = null; 
    [SerializeField] GameObject _instanceListDataEntryPrefab = null; 
    /// <summary>
    /// Public so the command manager and profile sender can find and update rows by connection ID.
    /// </summary>
    public List<HC_PeerListEntry> _peerListEntries = new List<HC_PeerListEntry>(); 
    public List<HC_InstanceListEntry> _instanceListEntries = new List<HC_InstanceListEntry>();
    #region Control Methods 
    public static HostConsole _current
    {
        get;
        private set;
    }
    void Awake()
    {
        // The last Awake wins; other scripts rely on this single instance.
        _current = this;
        // Audit files are written to an AuditLogs folder under the application's data path.
        _dataPath = Application.dataPath + "/AuditLogs/";
        _hostConsolePressPrompt.enabled = false;
        _cmdManager = base.GetComponent<ConsoleCommandManager>();
    }
    void Start()
    {
        _nM = AtlyssNetworkManager._current;
    }
    void ScrollToBottom()
    {
        // A ScrollRect vertical value of 0 is the bottom, so this shows the newest log line.
        _consoleLogContent.verticalScrollbar.value = 0;        
    }
    void Update()
    {
        // _nM is only assigned in Start, so the frame loop waits until the network manager is
        // known.
        if (!_nM) return; 

        _hostConsoleCamera.enabled = MainMenuManager._current._mainMenuCondition == MainMenuCondition.ServerMenu; 

        _consoleClearFieldButton.interactable = !string.IsNullOrWhiteSpace(_consoleTextField.text);
        _consoleAuditSaveButton.interactable = !string.IsNullOrWhiteSpace(_consoleTextField.text);
        // The prompt shows only for a listen host playing in the game, not for a dedicated server
        // or solo play.
        _hostConsolePressPrompt.enabled = NetworkServer.active && !_nM._inServerMode && !_nM._inSoloMode; 

        _focusedInInput = _consoleInputField.isFocused && _isOpen; 

        Iterate_DataListEntries(); 
        Handle_HostConsoleControl();
        Handle_ServerInfo(); 

        // Updated last, after Handle_HostConsoleControl may have toggled the element, so the new
        // state takes effect on the next frame.
        _isOpen = _hostConsoleElement.isEnabled; 
    }

    #region Host Console 
    void Handle_HostConsoleControl()
    {
        // Solo play never uses the console, so none of its input handling runs.
        if (AtlyssNetworkManager._current._inSoloMode) return;

        _consoleInputField.interactable = _isOpen;

        if (!NetworkServer.active)
        {
            // Without a running server the console is forced closed and its log wiped.
            _hostConsoleElement.isEnabled = false;
            _consoleTextField.text = string.Empty;
        }
        else
        {
            if (_isOpen) 
            {
                // Return only activates the field when it is not already focused, so pressing
                // Return while typing does not re-activate it.
                if (Input.GetKeyDown(KeyCode.Return)) 
                    if (!_consoleInputField.isFocused) 
                        _consoleInputField.ActivateInputField(); 
            }
            else _consoleInputField.text = string.Empty;

            // In dedicated server mode the console is always open; otherwise the backquote key
            // toggles it, and closing it resets the scroll to the bottom.
            if (_nM._inServerMode) _hostConsoleElement.isEnabled = true; 
            else 
            {
                if (Input.GetKeyDown(KeyCode.BackQuote))
                    _hostConsoleElement.isEnabled = !_hostConsoleElement.isEnabled;

                if (!_hostConsoleElement.isEnabled)
                    _consoleLogContent.verticalScrollbar.value = 0; 
            } 
        }
    }
    #region Server Info
    [SerializeField] Text _serverNameText = null; 
    [SerializeField] Text _serverPasswordText = null; 
    [SerializeField] Text _serverPortText = null; 
    [SerializeField] Text _serverConnectionsText = null; 

    [SerializeField] Transform _peerListContent = null; 
    [SerializeField] Transform _instanceListContent = null; 
    void Handle_ServerInfo() 
    {
        _serverNameText.text = _nM._serverName; 
        if (!string.IsNullOrWhiteSpace(_nM._serverPassword)) 
            _serverPasswordText.text = $" Password: {_nM._serverPassword}";
        else _serverPasswordText.text = "No password"; 
        // Reads the port from the Telepathy transport on the network manager, so that component
        // must be present.
        _serverPortText.text = $"Port: {_nM.GetComponent<TelepathyTransport>().port} (TCP)"; 
        _serverConnectionsText.text = $"Connections: {NetworkServer.connections.Count} / {NetworkServer.maxConnections}";
    }
    #endregion
    public void Init_ServerDisconnect() 
    {
        if (!NetworkServer.active) return; 

        // Rows are cleared first so none remain that point at connections about to close.
        Clear_DataEntryLists(); 

        // A connected local client means this is a host, which is stopped as a whole; otherwise
        // only the server is stopped.
        if (NetworkClient.isConnected) _nM.StopHost();
        else _nM.StopServer(); 
    }

    #endregion Host Console
    #region Console Log 
    public void Clear_Log() 
    {
        _consoleTextField.text = string.Empty; 
    }
    public void New_InitalizeServerMessage() 
    {
        New_LogMessage($"Server ({_nM._serverName}) Initialized. Port: {_nM.GetComponent<TelepathyTransport>().port}."); 
        New_LogMessage($"Type '/help' for listing of console commands."); 
    }
    public void New_LogMessage(string _message)
    {
        // Checked before appending, since new text changes the scroll position; the 0.15 margin
        // lets a view slightly above the bottom still follow new lines.
        bool _wasScrolledToBottom = _consoleLogContent.verticalScrollbar.value <= 0.15f; 

        // Hour and minute are not zero-padded, so 9:05 prints as [9:5].
        string _messageText = $"[{DateTime.Now.Hour}:{DateTime.Now.Minute}] " + _message + "\n"; 
        _consoleTextField.text += _messageText;

        Console.ForegroundColor = ConsoleColor.Yellow; 
        Console.WriteLine("{0}", _messageText); 
        Console.ResetColor(); 

        if (_wasScrolledToBottom)
        {
            // Cancelling a pending call first collapses a burst of messages into one scroll, and
            // the short delay lets the text grow before the scrollbar is moved.
            if (base.IsInvoking("ScrollToBottom")) 
                base.CancelInvoke("ScrollToBottom"); 
            base.Invoke("ScrollToBottom", 0.085f); 
        }
    }
    public void Save_AuditFile()
    {
        // Nothing is written for an empty log.
        if (string.IsNullOrWhiteSpace(_consoleTextField.text)) return; 

        if (!Directory.Exists(_dataPath)) Directory.CreateDirectory(_dataPath); 

        // The name holds month, day, hour and minute but no year or seconds, so two saves within
        // the same minute target the same file and WriteAllText replaces it.
        string _fileName = string.Format("AuditLog_[{0}-{1}-{2}-{3}].rtf", DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute); 
        File.WriteAllText(_dataPath + _fileName, _consoleTextField.text);

        New_LogMessage("Audit log saved. (" + _fileName + ")."); 
    }
    #endregion
    #region Server Messages
    public void Send_ServerMessage(string _message) 
    {
        // Acts only on the frame Return is pressed, so calls on other frames send nothing.
        if (!Input.GetKeyDown(KeyCode.Return)) return; 

        if (!string.IsNullOrWhiteSpace(_message)) 
        {
            // Deselecting the field ends editing before the text is handled.
            EventSystem.current.SetSelectedGameObject(null); 
            // Messages containing '<' or '>' are dropped
            if (_message.Contains('<') || _message.Contains('>')) _message = string.Empty; 
            // An emptied message stops at Init_ServerMessage's empty check, while the input field
            // is still cleared.
            Init_ServerMessage(_message); 
            _consoleInputField.text = string.Empty;
        }
    }

    public void Init_ServerMessage(string _message) 
    {
        if (_message == string.Empty) return; 

        // Worked example: '/kick 2' split on '/' and space gives '', 'kick', '2', so the name is
        // 'kick'; split on space it gives '/kick', '2', so the argument is '2'. Only the first
        // word after the command is kept.
        string[] _slashValidation = _message.Split('/', ' '); 
        string[] _cmdValidation = _message.Split(' '); 

        string _commandName = string.Empty;
        string _commandOutput = string.Empty;  
        if (_slashValidation.Length > 1)
            _commandName = _slashValidation[1]; 
        if (_cmdValidation.Length > 1)
            _commandOutput = _cmdValidation[1]; 

        // Text not starting with '/' is broadcast even if the split found a second word; 'hello
        // world' yields the name 'world' but is sent as chat.
        if (_commandName != string.Empty && _message.StartsWith('/')) 
        {
            // The command is echoed to the log before it runs, so its results appear beneath it.
            New_LogMessage(_message); 
            _cmdManager.Init_ConsoleCommand(_commandName, _commandOutput);
        }
        else 
        {
            ServerMessage _sMessage = new ServerMessage()
            {
                servMsg = _message
            };  
            NetworkServer.SendToAll<ServerMessage>(_sMessage); 
            string _messageField = $"[SERVER]: " + _message; 
            New_LogMessage(_messageField); 
        }
    }
    #endregion
    #region List Data Entries 
    void Iterate_DataListEntries() 
    {
        if (!NetworkServer.active) return; 
        // Walks backwards so RemoveAt does not skip the next entry; a row is dropped when its own
        // object or its map instance's NetworkIdentity has been destroyed, which Unity's == null
        // test reports.
        for (int i = _instanceListEntries.Count - 1; i >= 0; i--)
        {
            if (_instanceListEntries[i] == null || _instanceListEntries[i]._netId == null)
            {
                if (_instanceListEntries[i] != null) Destroy(_instanceListEntries[i].gameObject); 
                _instanceListEntries.RemoveAt(i); 
            }
        }
    }
    /// <summary>
    /// Destroys each row's object before emptying both lists.
    /// </summary>
    public void Clear_DataEntryLists()
    {
        for (int i = 0; i < _peerListEntries.Count; i++)
        {
            Destroy(_peerListEntries[i].gameObject); 
        }
        for (int i = 0; i < _instanceListEntries.Count; i++)
        {
            Destroy(_instanceListEntries[i].gameObject); 
        }

        _peerListEntries.Clear(); 
        _instanceListEntries.Clear(); 
    }
    public void Create_PeerListEntry(int _connID)
    {
        GameObject _newDataEntry = Instantiate(_peerListDataEntryPrefab); 
        _newDataEntry.transform.SetParent(_peerListContent); 
        // SetParent keeps the world transform, so position and scale are reset afterwards.
        _newDataEntry.transform.position = Vector3.zero; 
        _newDataEntry.transform.localScale = Vector3.one; 

        HC_PeerListEntry _listEntryData = _newDataEntry.GetComponent<HC_PeerListEntry>();
        _listEntryData._dataID = _connID; 
        // A new peer has no Player yet, so its row reads like '[connID: 3] Character Select '
        // until a profile is assigned.
        _listEntryData.Apply_PeerDataEntry();

        _peerListEntries.Add(_listEntryData); 
    }
    public void Destroy_PeerListEntry(int _connID)
    {
        // Rows whose ID matches the connection ID are destroyed and removed from the list.
        for (int i = 0; i < _peerListEntries.Count; i++)
            if (_peerListEntries[i]._dataID == _connID)
            {
                Destroy(_peerListEntries[i].gameObject); 
                _peerListEntries.RemoveAt(i); 
            }
    }
    public void Create_InstanceListEntry(NetworkIdentity _netId)
    {
        // A null or destroyed identity creates no row.
        if (!_netId) return; 

        GameObject _newDataEntry = Instantiate(_instanceListDataEntryPrefab); 
        _newDataEntry.transform.SetParent(_instanceListContent); 
        _newDataEntry.transform.position = Vector3.zero; 
        _newDataEntry.transform.localScale = Vector3.one; 

        HC_InstanceListEntry _listEntryData = _newDataEntry.GetComponent<HC_InstanceListEntry>();
        _listEntryData._netId = _netId; 
        _listEntryData.Apply_MapInstanceData();

        _instanceListEntries.Add(_listEntryData); 
    }
    #endregion
    #endregion

}
/// <summary>
/// List row for a map instance, labelled from the MapInstance component on its NetworkIdentity's
/// object.
/// </summary>
public class HC_InstanceListEntry : ListDataEntry 
{
    [Header("Host Console Instance List Entry")]
    public NetworkIdentity _netId = null; 
    public MapInstance _mapInstance = null; 
    public void Apply_MapInstanceData()
    {
        if (!_netId) return; 

        if (!_mapInstance) 
            _mapInstance = _netId.GetComponent<MapInstance>();

        // The row's ID is the instance's network ID, e.g. netId 12 becomes _dataID 12; the label
        // adds the map name and instance ID.
        _dataID = (int) _mapInstance.netId; 
        _dataNameText.text = $"{_mapInstance._mapName} [ID:{_mapInstance._instanceID}]";
    }
}   
/// <summary>
/// List row for one client connection; its _dataID is the connection ID that kick and profile
/// assignment look up.
/// </summary>
public class HC_PeerListEntry : ListDataEntry 
{
    [Header("Host Console Peer List Entry")]
    public NetworkIdentity _netId; 
    public Player _peerPlayer; 
    public void Apply_PeerDataEntry() 
    {
        string _playerName = "Character Select"; 
        string _peerStatus = string.Empty;
        if (_peerPlayer) 
        {
            _playerName = _peerPlayer._nickname; 
        }

        // _peerStatus is always empty here, so the label ends with a space.
        _dataNameText.text = $"[connID: {_dataID}] {_playerName} {_peerStatus}"; 
    }
}
