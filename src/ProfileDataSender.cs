/*
 * Carries a player's saved character data from client to server and builds the player from it. On
 * the client, once the connection is ready, the loaded character file is packed into a
 * PlayerProfileDataMessage and sent. On the server, a handler registered by
 * Init_RegisterProfileMessage starts a staged coroutine that spawns the player prefab, links it to
 * the host console's peer row and adds it to the connection. It then applies stats, appearance and
 * inventory with pauses between each before sending the player to the hub map. The network manager
 * on the same GameObject supplies the prefab and the map instance manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using Mirror;

public class ProfileDataSender : MonoBehaviour
{
    AtlyssNetworkManager _nM;


    private void Awake()
    {
        _nM = base.GetComponent<AtlyssNetworkManager>();

    }

    public void Init_RegisterProfileMessage() 
    {
        // The second argument makes Mirror accept this message only from authenticated
        // connections; this must run on the server before clients send profiles.
        NetworkServer.RegisterHandler<PlayerProfileDataMessage>(OnRecieve_PlayerProfileData, true); 
    }


    // Client 
    public void Client_SendCharacterFileData(NetworkConnection _conn) 
    {
        // The passed connection is not used; the client's own NetworkClient.connection is sent to,
        // and the load screen shows right away while the send waits.
        base.StartCoroutine(Init_ClientConnectionToServer(NetworkClient.connection)); 
        LoadSceneManager._current.Init_LoadScreen();
    }
    IEnumerator Init_ClientConnectionToServer(NetworkConnection _conn) 
    {
        // Polls once per frame until Mirror marks the client ready, then sends.
        while (!NetworkClient.ready) { yield return null; }
        OnSend_CharacterFileData(_conn); 
    }
    void OnSend_CharacterFileData(NetworkConnection _conn) 
    {
        // Reads the character file already loaded by ProfileDataManager._current.
        ProfileDataManager _dataManager = ProfileDataManager._current;
        PlayerProfileDataMessage pMessage = new PlayerProfileDataMessage() 
        {
            _nickName = _dataManager._characterFile._nickName, 
            _currency = _dataManager._characterFile._currency, 
            _statsProfile = _dataManager._characterFile._statsProfile, 
            _inventoryProfile = _dataManager._characterFile._inventoryProfile, 
            _appearanceProfile = _dataManager._characterFile._appearanceProfile
        };
        _conn.Send(pMessage);  
    }



    void OnRecieve_PlayerProfileData(NetworkConnectionToClient _conn, PlayerProfileDataMessage _message) 
    {
        // The work runs as a coroutine so its staged delays do not block message handling.
        base.StartCoroutine(Assign_PlayerData(_conn, _message)); 
    }

    #region Assign Player Data
    IEnumerator Assign_PlayerData(NetworkConnectionToClient _conn, PlayerProfileDataMessage _message) 
    {
        HostConsole._current.New_LogMessage($"Profile player data recieved from connection ID {_conn.connectionId}.");

        // Total wait before the player is sent to a map is 0.65 s plus five 1.35 s pauses, about
        // 7.4 s.
        yield return new WaitForSeconds(0.65f);
        // A connection that dropped during the delay gets no player object.
        if (!NetworkServer.connections.ContainsKey(_conn.connectionId)) yield break;

        GameObject newPlayer = Instantiate(_nM.playerPrefab); 
        Player player = newPlayer.GetComponent<Player>();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>(); 
        PlayerStats stats = player.GetComponent<PlayerStats>(); 
        PlayerVisual visual = player.GetComponent<PlayerVisual>(); 
        // The new player starts in loading and connecting states while its profile is applied.
        player._currentGameCondition = GameCondition.Loading_Game;
        player._currentPlayerCondition = PlayerCondition.Connecting;

        // The peer row whose ID equals this connection ID gets the Player and its identity, and
        // its label is rebuilt.
        for (int i = 0; i < HostConsole._current._peerListEntries.Count; i++) 
            if (HostConsole._current._peerListEntries[i]._dataID == _conn.connectionId) 
            {
                HostConsole._current._peerListEntries[i]._peerPlayer = player; 
                HostConsole._current._peerListEntries[i]._netId = player.netIdentity; 
                HostConsole._current._peerListEntries[i].Apply_PeerDataEntry(); 
            }
        
        HostConsole._current.New_LogMessage($"Player object created. nick: {player._nickname}.");


        // The player is owned by the connection and the connection marked ready before any profile
        // data is applied in the later stages.
        NetworkServer.AddPlayerForConnection(_conn, newPlayer);
        NetworkServer.SetClientReady(_conn); 

        yield return new WaitForSeconds(1.35f);

        Assign_PlayerStats(player, stats, _message); 

        HostConsole._current.New_LogMessage($"Stats profile applied for {player._nickname}.");

        yield return new WaitForSeconds(1.35f);

        Assign_PlayerVisual(visual, _message);

        HostConsole._current.New_LogMessage($"Visual profile applied for {player._nickname}.");

        yield return new WaitForSeconds(1.35f);

        Assign_PlayerInventory(inventory, _message);

        HostConsole._current.New_LogMessage($"Inventory profile applied for {player._nickname}.");

        yield return new WaitForSeconds(1.35f);

        // Runs after stats and inventory are both in place.
        stats.Apply_StatCalculations(); 

        HostConsole._current.New_LogMessage($"Initial Stat calculations applied for {player._nickname}.");

        yield return new WaitForSeconds(1.35f);

        // If no map instance is loaded yet, the hub sub-scene is loaded first so the player has
        // somewhere to go.
        if (_nM._mapInstanceManager._loadedInstances.Count == 0)
        {
            _nM._mapInstanceManager.Init_LoadSubScene(_nM._mapInstanceManager._hubMap);
        }
        _nM._mapInstanceManager.Init_SendPeer_ToScene(_conn, string.Empty, _nM._mapInstanceManager._hubMap, 0); 
    }
    void Assign_PlayerStats(Player _player, PlayerStats _pStats, PlayerProfileDataMessage _message) 
    {
        PlayerStats_Profile sProfile = _message._statsProfile; 
        string nickName = _message._nickName;
        
        // If nick contains the following characters make it base "null"
        if (string.IsNullOrWhiteSpace(nickName) || nickName.Contains('<') || nickName.Contains('>'))
            nickName = "null";    

        _player._nickname = nickName; 
        _pStats._currentLevel = sProfile._currentLevel;
        _pStats._currentExp = _message._statsProfile._currentExp;
        _pStats._currentBaseClassID = sProfile._baseClassID;
        _pStats._currentSubClassID = sProfile._subClassID; 
        _pStats._currentSkillPoints = sProfile._skillPoints;
        _pStats._currentAttributePoints = sProfile._attributePoints;
        // Attributes are written by index, so _syncAttributes must already hold at least as many
        // slots as the message sends; each element is copied field by field.
        for (int i = 0; i < _message._statsProfile._attributes.Length; i++) 
        {
            AttributeStruct _attributeData = new AttributeStruct() 
            {
                _attributeID = _message._statsProfile._attributes[i]._attributeID, 
                _attributeName = _message._statsProfile._attributes[i]._attributeName, 
                _attributeValue = _message._statsProfile._attributes[i]._attributeValue
            }; 
            _pStats._syncAttributes[i] = _attributeData;
        }
    }
    void Assign_PlayerInventory(PlayerInventory _pInventory, PlayerProfileDataMessage _message)
    {
        _pInventory._currentCurrency = _message._currency; 
        // Each item is appended to the synced inventory, so items already on the player are kept.
        for (int i = 0; i < _message._inventoryProfile.Length; i++)
        {
            ItemData[] _iData = _message._inventoryProfile; 
            ItemStruct _itemData = 
            new ItemStruct()
            {
                _itemName = _iData[i]._itemName, 
                _itemQuantity = _iData[i]._quantity, 
                _itemMaxQuantity = _iData[i]._maxQuantity, 
                _isEquipped = _iData[i]._isEquipped,

            // load stats
                _attack = _iData[i]._attack, 
                _defense = _iData[i]._defense, 
                _magicAttack = _iData[i]._magicAttack, 
                _rangedAttack = _iData[i]._rangedAttack
            };

            _pInventory._syncInventory.Add(_itemData); 
        }
    }
    void Assign_PlayerVisual(PlayerVisual _pVisual, PlayerProfileDataMessage _message)
    {
        // Copies appearance fields one to one; the skin colour comes from the profile's nested
        // colour settings.
        PlayerAppearance_Profile _vProfile = _message._appearanceProfile; 
        _pVisual._raceTag = _vProfile._setRaceTag;
        _pVisual._eyeID = _vProfile._setEye;
        _pVisual._mouthID = _vProfile._setMouth;
        _pVisual._hairStyleID = _vProfile._setHairStyle;
        _pVisual._earID = _vProfile._setEar;
        _pVisual._tailID = _vProfile._setTail;
        _pVisual._displayBoobs = _vProfile._displayBoobs; 
        _pVisual._heightWeight = _vProfile._heightWeight; 
        _pVisual._torsoWeight = _vProfile._torsoWeight; 
        _pVisual._armWeight = _vProfile._armWeight; 
        _pVisual._bellyWeight = _vProfile._bellyWeight; 
        _pVisual._boobWeight = _vProfile._boobWeight; 
        _pVisual._bottomWeight = _vProfile._bottomWeight; 
        _pVisual._bodyColorHue = _vProfile._setSkinColorProfile._hue; 
        _pVisual._bodyColorBrightness = _vProfile._setSkinColorProfile._brightness; 
        _pVisual._bodyColorContrast = _vProfile._setSkinColorProfile._contrast; 
        _pVisual._bodyColorSaturation = _vProfile._setSkinColorProfile._saturation; 
    }
    #endregion
}
