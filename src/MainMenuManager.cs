/*
 * Switches the main menu between its screens and starts Mirror hosting, serving or client
 * connections. Set_MenuCondition handles every screen change: it stores the condition, toggles
 * each canvas to match, then acts on the raw index. Index 0 sets fog and cursor, 1 refreshes
 * character select and 2 randomizes a new character. Each start method sets solo and server mode
 * on the network manager before starting it. Connecting is a coroutine that waits, starts the
 * client, polls until the attempt settles and picks the next screen from the result.
 */
using System;
using Mirror;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class MainMenuManager : MonoBehaviour
{
    CharacterSelectManager _characterSelectManager;

    [Header("Main Menu Management")]
    [SerializeField] GameObject               _mainMenuCanvasObject    =null;   
    [SerializeField] GameObject               _serverMenuCanvasObject  =null;

    [SerializeField] Camera                   _mainMenuCamera          =null;
    /// <summary>
    /// Read each frame by CharacterSelectManager to decide whether its input handling runs.
    /// </summary>
    public    MainMenuCondition               _mainMenuCondition       =MainMenuCondition.MainMenu;

    [Header("Game Start Menu")]
    [SerializeField] InputField               _ipAddressField          =null;
    [SerializeField] InputField               _passwordField           =null;

    [Header("UI Canvas Objects")]
    public GameObject                         _inGameUIObject; 
    public GameObject                         _inGameMenuUIObject;
    public GameObject                         _characterMenuParentObject;
    public GameObject                         _characterSelectUIObject;
    public GameObject                         _characterCreationUIObject;

    [Header("Effects")]
    [SerializeField] Color                    _mainMenuFogColor=Color.white;
    [SerializeField] float                    _mainMenuFogDensity=0.025f;

    [Space]

    [SerializeField] Color                    _characterSelectFogColor=Color.white;
    [SerializeField] float                    _characterselectFogDensity=0.025f;
    
    /// <summary>
    /// Set in Awake, so other code reaches the last MainMenuManager to wake.
    /// </summary>
    public static MainMenuManager             _current {get;private set;}


    void Awake() {
         _characterSelectManager=GetComponent<CharacterSelectManager>();
         _current = this;
    }

    void Start()
    {
        Set_MenuCondition((int)MainMenuCondition.MainMenu);
    }

    void Update() {
      // The main menu camera renders only on the main menu screen.
      _mainMenuCamera.enabled=_mainMenuCondition==MainMenuCondition.MainMenu;
    }

    public void Set_MenuCondition(int _index) {
            // The int is cast through byte first, so values outside 0–255 wrap before becoming a
            // condition.
            _mainMenuCondition=(MainMenuCondition)(byte)_index;

            _mainMenuCanvasObject.SetActive(_mainMenuCondition==MainMenuCondition.MainMenu);
            _inGameUIObject.SetActive(_mainMenuCondition==MainMenuCondition.In_Game);
            _inGameMenuUIObject.SetActive(_mainMenuCondition==MainMenuCondition.In_Game);

            // The character parent stays on for both select and creation while its two child
            // screens swap.
            _characterMenuParentObject.SetActive(_mainMenuCondition==MainMenuCondition.CharacterSelect||_mainMenuCondition==MainMenuCondition.CharacterCreation);
            _characterSelectUIObject.SetActive(_mainMenuCondition==MainMenuCondition.CharacterSelect);
            _characterCreationUIObject.SetActive(_mainMenuCondition==MainMenuCondition.CharacterCreation);


        // These branches test the raw index, not the enum. Fog follows this component's enabled
        // state.
        if(_index==0) {
            RenderSettings.fog=(enabled);
            RenderSettings.fogDensity=(_mainMenuFogDensity);
            RenderSettings.fogColor=(_mainMenuFogColor);

            Cursor.lockState=CursorLockMode.None;
            Cursor.visible=true;
        }

        if (_index==1) {

            RenderSettings.fog=(enabled);
            RenderSettings.fogDensity=(_characterselectFogDensity);
            RenderSettings.fogColor=(_characterSelectFogColor);
            
            // Reapplying the current file index refreshes the selection when select opens.
            ProfileDataManager._current.Set_FileIndex(ProfileDataManager._current._SelectedFileIndex);
            _characterSelectManager.Reset_CameraRotation();
        }

        if (_index==2) {
            CharacterCreationManager _creationManager = GetComponent<CharacterCreationManager>();
            // Entering creation picks a random race among the display models (upper bound
            // excluded), clears the name field and randomizes body and color sliders.
            _creationManager.SelectRace(UnityEngine.Random.Range(0,_creationManager._raceDisplayModels.Length));
             _creationManager.ClearCharacterNameInputField();
             _creationManager.RandomizeBodySliders();
             _creationManager.Randomize_ColorSliders();
        }
    }

    public void Reset_MainMenuConditions() {
        _mainMenuCondition=MainMenuCondition.MainMenu;
        // The selected file index goes back to 0, so the next visit starts at the first slot.
        ProfileDataManager._current._SelectedFileIndex=0;
        Set_MenuCondition((int)MainMenuCondition.MainMenu);
    }

      public void Init_SingleplayerHost() {
        if(NetworkServer.active) return;

        // dontListen keeps a solo host from accepting remote connections.
        NetworkServer.dontListen=true;
        AtlyssNetworkManager._current._inSoloMode=true;
        AtlyssNetworkManager._current._inServerMode=false;  
       AtlyssNetworkManager._current.StartHost();
       Set_MenuCondition((int)MainMenuCondition.CharacterSelect);
   }
    public void Init_MultiplayerHost() {
         if(NetworkServer.active) return;
        
        AtlyssNetworkManager._current._inSoloMode=false;  
        AtlyssNetworkManager._current._inServerMode=false;         
        AtlyssNetworkManager._current.StartHost();
         Set_MenuCondition((int)MainMenuCondition.CharacterSelect);
    }
   public void Init_MultiplayerServer() {
       if(NetworkServer.active) return;

        AtlyssNetworkManager._current._inSoloMode=false; 
        AtlyssNetworkManager._current._inServerMode=true; 
       // A dedicated server starts without a local client and shows the server menu rather than
       // character select.
       AtlyssNetworkManager._current.StartServer();
        Set_MenuCondition((int)MainMenuCondition.ServerMenu);

   }

   public void Connect_ToServer() {
        // Does nothing while a client is already active.
        if(NetworkClient.active) return;
        StartCoroutine(Attempt_Connection());
   }

   IEnumerator Attempt_Connection() {
        yield return new WaitForSeconds(0.85f);

        string _setAddress = _ipAddressField.text;
        // A blank or whitespace-only address falls back to localhost.
        if(String.IsNullOrWhiteSpace(_ipAddressField.text)) {
            _setAddress="localhost";
        }   

        AtlyssNetworkManager._current.networkAddress=_setAddress;
        AtlyssNetworkManager._current.StartClient();


        // Polls once per frame until Mirror stops connecting, then shows character select on
        // success or returns to the main menu.
        while (NetworkClient.isConnecting) {
        yield return null;
        }

         if(NetworkClient.isConnected) {
            Set_MenuCondition((int)MainMenuCondition.CharacterSelect);
         } else {
            Debug.Log("Fail");
            Set_MenuCondition((int)MainMenuCondition.MainMenu);
         }
   }
}
