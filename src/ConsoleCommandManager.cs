/*
 * Turns parsed console commands into server actions. The host console's parser hands each command
 * name and its first argument to Init_ConsoleCommand, which branches on the name and reports
 * results back through HostConsole's log. A timed shutdown runs as a coroutine that counts down
 * once per second and announces the time left before it disconnects the server. The
 * _isEmittingShutdown flag is shared by that coroutine, the cancel command and Update, so only one
 * countdown runs and every stop of the coroutines also clears the flag. The ban command reuses the
 * kick path by calling Init_ConsoleCommand again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Mirror;

public class ConsoleCommandManager : MonoBehaviour
{
    /// <summary>
    /// True while a shutdown countdown coroutine is active; it is checked to refuse a second
    /// countdown and to let cancelsd and the coroutine itself bail out.
    /// </summary>
    bool _isEmittingShutdown = false;
    HostConsole _hostConsole;


    void Awake()
    {
        // Taken from the same GameObject; every command reports through it, so a HostConsole must
        // sit beside this component.
        _hostConsole = base.GetComponent<HostConsole>();   
    }

    void Update()
    {
        // Once the server stops, any countdown is abandoned and the flag reset, so a later
        // /shutdown on a restarted server can start a fresh one.
        if (!NetworkServer.active) 
        {
            base.StopAllCoroutines(); 
            _isEmittingShutdown = false;
        }
    }
    #region Command Validation
    public void Init_ConsoleCommand(string _name, string _output)
    {
        int _target = -1;
        // TryParse leaves 0 on failure, so the value is forced back to -1; otherwise '/kick abc'
        // would target connection 0.
        if (!Int32.TryParse(_output, out _target))
            _target = -1;

        string _errorMessage = $"'/{_name}' is invalid command.";
        string _invalidOutput = "Invalid output."; 
        
        if (_name == "help")
        {
            string _cmdsMessage = 
@"Commands: 
/shutdown - shuts down the server. Add a number output to apply a countdown. (ex: /shutdown 5)
/cancelsd - cancels an ongoing server shutdown counter. Must have a countdown going.
/starthost - initalizes the server. Server instance must be shut down to initalize.
/kick - kicks a connected client. Must have a output of the connection ID number. (ex: /kick 2)
/ban - same as kick, but also bans the client's address from connecting to the server. (ex: /ban 2)
/clients - displays all clients that are connected to the server with Connnection IDs.
/maplist - displays all loaded map instances on the server.
/savelog - saves an audit log file from the server session to the game build directory.
/clear - clears console log.";  
            _hostConsole.New_LogMessage(_cmdsMessage); 
        } 
        else if (_name == "shutdown")
        {
            // A positive argument starts a countdown; a missing, non-numeric, zero or negative
            // argument shuts down at once, e.g. '/shutdown' or '/shutdown 0'.
            if (_target > 0)
            {
                if (!_isEmittingShutdown) 
                    base.StartCoroutine(ShutDown_Countdown(_target));
                else _hostConsole.New_LogMessage("Server already undergoing shutdown phase."); 
            }
            else _hostConsole.Init_ServerDisconnect();
        }
        else if (_name == "cancelsd")
        {
            if (!_isEmittingShutdown) 
                _hostConsole.New_LogMessage("Server is not undergoing a shutdown.");
            else
            {
                _hostConsole.Init_ServerMessage("Server shutdown cancelled.");
                // StopAllCoroutines ends the countdown between its one-second waits, and clearing
                // the flag also makes the coroutine's own checks exit if it resumes.
                base.StopAllCoroutines(); 
                _isEmittingShutdown = false; 
            }
        }
        else if (_name == "starthost")
        {
            if (NetworkServer.active) 
                _hostConsole.New_LogMessage("Server is already running.");
            else AtlyssNetworkManager._current.StartServer();
        }
        else if (_name == "kick")
        {
            // An empty argument is rejected here, and a non-numeric one by the _target > -1 test
            // below.
            if (_output == string.Empty) 
                _hostConsole.New_LogMessage(_invalidOutput);
            else if (_target > -1)
            {
                if (NetworkServer.connections.Count > 0)
                {
                    bool _foundTarget = false;
                    // Targets are looked up by the connection ID stored in each peer-list entry,
                    // so a connection with no entry counts as not found.
                    for (int i = 0; i < _hostConsole._peerListEntries.Count; i++) 
                    {
                        if (_hostConsole._peerListEntries[i]._dataID == _target)
                        {
                            // The kick notice uses the nickname of the Player linked to the entry
                            // once its profile has been assigned.
                            string _message = _hostConsole._peerListEntries[i]._peerPlayer._nickname + " was kicked from the server."; 
                            ServerMessage _sMessage = new ServerMessage()
                            {
                                servMsg = _message
                            }; 
                            NetworkServer.SendToAll(_sMessage); 

                            _hostConsole.New_LogMessage($"Kicked connectionID {_target}.");
                            // The connection is indexed directly by _target, the same ID that
                            // matched the peer entry; its list row is removed afterwards.
                            NetworkServer.connections[_target].Disconnect(); 
                            HostConsole._current.Destroy_PeerListEntry(_hostConsole._peerListEntries[i]._dataID); 
                            _foundTarget = true;
                            break; 
                        }
                    }
                    if (!_foundTarget) _hostConsole.New_LogMessage($"connectionID {_target} does not exist."); 
                }
                else _hostConsole.New_LogMessage("There are no connected clients.");
            }
            else _hostConsole.New_LogMessage(_invalidOutput);
        }
        else if (_name == "ban")
        {
            if (_output == string.Empty) 
                _hostConsole.New_LogMessage(_invalidOutput); 
            else
            {
                // The address is banned only if the parsed ID is a live connection; the kick then
                // runs regardless, so its own messages cover missing or invalid IDs.
                if (NetworkServer.connections.TryGetValue(_target, out NetworkConnectionToClient _conn))
                    AtlyssNetworkManager._current._bannedAddresses.Add(_conn.address);
                Init_ConsoleCommand("kick", _output);
            }
        }
        else if (_name == "clients")
        {
            // The emptiness test uses the server's connection table, but the count and the lines
            // printed come from the peer-list entries.
            if (NetworkServer.connections.Count > 0)
            {
                _hostConsole.New_LogMessage($"{_hostConsole._peerListEntries.Count} connected clients found."); 

                for (int i = 0; i < _hostConsole._peerListEntries.Count; i++) 
                {
                    string clientsMsg = _hostConsole._peerListEntries[i]._dataNameText.text; 
                    _hostConsole.New_LogMessage($"{clientsMsg}");
                }
            }
            else _hostConsole.New_LogMessage("There are no connected clients."); 
        }
        else if (_name == "maplist")
        {
            if (_hostConsole._instanceListEntries.Count > 0)
            {
                _hostConsole.New_LogMessage($"{_hostConsole._instanceListEntries.Count} map instances found."); 

                for (int i = 0; i < _hostConsole._instanceListEntries.Count; i++) 
                {
                    string instanceMsg = _hostConsole._instanceListEntries[i]._dataNameText.text; 
                    _hostConsole.New_LogMessage($"{instanceMsg}");
                }
            }
            else _hostConsole.New_LogMessage("There are no loaded map instances."); 
        }
        else if (_name == "savelog")
        {
            _hostConsole.Save_AuditFile(); 
        }
        else if (_name == "clear")
        {
            _hostConsole.Clear_Log(); 
            // Clears both the on-screen log and the standard console window that log messages are
            // echoed to.
            Console.Clear();
        }
        else _hostConsole.New_LogMessage(_errorMessage); 
    }
    #endregion

    #region Shutdown Events 
    /// <summary>
    /// Worked example for _timer 25: one announcement, a one-second wait, then a loop from 25 down
    /// to 0 that messages only at 20 above ten and every second from 10 down; after 26 more seconds
    /// the server disconnects, about 27 seconds in all.
    /// </summary>
    IEnumerator ShutDown_Countdown(int _timer)
    {
        _isEmittingShutdown = true; 

        int _currentTimer = _timer; 
        _hostConsole.Init_ServerMessage($"The server will be shutting down soon (Set Timer: {_currentTimer}).");

        yield return new WaitForSeconds(1);

        do 
        {
            // Checked after every wait so a cleared flag stops the countdown even if the coroutine
            // itself was not stopped.
            if (!_isEmittingShutdown) yield break;
            if (_currentTimer > 10) 
            {
                if (_currentTimer % 10 == 0)
                    _hostConsole.Init_ServerMessage($"Server shut down in {_currentTimer} seconds...");
            }
            else _hostConsole.Init_ServerMessage($"Server shut down in {_currentTimer} seconds...");
            _currentTimer--; 
            yield return new WaitForSeconds(1); 
        }
        while (_currentTimer > -1); 
        // The loop's last wait can end after a cancel, so the flag is checked again before
        // disconnecting.
        if (!_isEmittingShutdown) yield break;
        _hostConsole.Init_ServerDisconnect(); 
        _isEmittingShutdown = false; 
    }
    #endregion
}
