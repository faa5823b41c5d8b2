/*
 * Drives the character select screen. Each frame it orbits the preview camera and, while the menu
 * is in character select, sets which buttons work based on whether the selected profile slot is
 * empty and whether the delete prompt is open. Held vertical input steps the selected file index
 * on a repeating timer. The jump key opens character creation for an empty slot or sends the
 * selected file to the server. Apply_CharacterSelectDisplay mirrors the selected file onto its
 * race model. The sending flag blocks input and repeat sends until the send coroutine clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mirror;
using UnityEngine.EventSystems;



public class CharacterSelectManager : MonoBehaviour
{
    //misc var
    MainMenuManager _mainMenuManager;

    [Header("Character Select Manager")]
    [SerializeField] GameObject _characterSelectPrefab     = null;
    [SerializeField] Transform  _characterSelectListContent= null;

    [Header("UI")]
    [SerializeField] Button     _characterCreateButton     = null;
    [SerializeField] Button     _characterDeleteButton     = null;
    [SerializeField] Button     _enterGameButton           = null;
    [SerializeField] Button     _returnButton              = null;      

    [Header("Character Delete Prompt")]
    [SerializeField] InputField _characterDeleteConfirmInput= null;
    [SerializeField] Button     _characterDeleteConfirmButton=null;

    /// <summary>
    /// While true, Handle_CharacterSelectControl disables every other control each frame, and only
    /// the confirm button can become interactable.
    /// </summary>
    private bool                      _deleteCharacterPrompt=false;
    /// <summary>
    /// Holds one entry per instantiated list item, in creation order. Clear_SelectEntries destroys
    /// them and empties the list.
    /// </summary>
    private List<CharacterSelectListDataEntry> _characterSelectEntries =new List<CharacterSelectListDataEntry>();

    /// <summary>
    /// Set by Send_CharacterFile and cleared by the send coroutine. While it is set, select input
    /// is ignored and further sends are refused.
    /// </summary>
    private bool                      _isSendingCharacterFile=false;
    
    [SerializeField] Transform        _cameraTransform=null;
    [SerializeField] Vector3          _defaultCameraRotation=(Vector3.zero);
    /// <summary>
    /// Degrees of yaw per unit of alternate horizontal input, applied each frame while the right
    /// mouse button is held.
    /// </summary>
    [SerializeField] float            _cameraSensitivity=12.25f;

    void Awake()
    {
        _mainMenuManager=GetComponent<MainMenuManager>();
    }        


    /// <summary>
    /// Called at once and then every 0.2 s by InvokeRepeating while vertical input is held. The
    /// input is truncated to int and negated before being added to the index. An input of 1 moves
    /// index 2 to 1 and -1 moves it to 3, while a partial 0.6 truncates to 0 and changes nothing.
    /// The compound assignment updates _SelectedFileIndex and then passes the new value to
    /// Set_FileIndex.
    /// </summary>
    void ChangeProfileIndex() {

        ProfileDataManager._current.Set_FileIndex(ProfileDataManager._current._SelectedFileIndex+=(-(int)InputControlManager.current.vert_input));
    }

    //update character select UI
    void Update() {
        // Camera handling runs before select input, and each method checks the menu condition
        // itself.
        Handle_CameraControl();
        Handle_CharacterSelectControl();
    }

    public void Reset_CameraRotation() {
        _cameraTransform.eulerAngles=(_defaultCameraRotation);   
    }

     void Handle_CameraControl() {

        // Runs in both character select and character creation, reading the condition through the
        // static MainMenuManager._current.
        if(MainMenuManager._current._mainMenuCondition!=MainMenuCondition.CharacterSelect&&
            MainMenuManager._current._mainMenuCondition!=MainMenuCondition.CharacterCreation ) return;

        InputControlManager _cameraControl=InputControlManager.current;    
        float _horizCam    = _cameraControl.altHoriz_input;
        float _vertCam    = _cameraControl.altVert_input;

        // Skipped while a UI element has focus, so typing into a field doesn't turn the camera.
        if(EventSystem.current.currentSelectedGameObject!=null) return;

        // Holding the right mouse button yaws the camera around its Y axis and hides and locks the
        // cursor. Releasing the button restores the cursor.
        if(Input.GetKey(KeyCode.Mouse1)) {
            _cameraTransform.Rotate(new Vector3(0,_horizCam*_cameraSensitivity,0));

            Cursor.visible=false;
            Cursor.lockState=CursorLockMode.Locked;
        } else {
            Cursor.visible=true;
            Cursor.lockState=CursorLockMode.None;
        }

    }

    void Handle_CharacterSelectControl() {

        if(_mainMenuManager._mainMenuCondition!=MainMenuCondition.CharacterSelect) return;
        // While a send is in flight, no input is read and every button keeps its last state.
        if(_isSendingCharacterFile) return;

        if(_deleteCharacterPrompt) {
            _characterCreateButton.interactable=false;
            _characterDeleteButton.interactable=false;
            _enterGameButton.interactable=false;
            _returnButton.interactable=false;

            for(int i=0;i<_characterSelectEntries.Count;i++) {
                if(_characterSelectEntries[i]._characterFileSelectButton.interactable) {
                    _characterSelectEntries[i]._characterFileSelectButton.interactable=false;
                }
            }

            // Confirm only becomes clickable when the typed text equals the selected character's
            // nickname exactly, case included.
            _characterDeleteConfirmButton.interactable=(_characterDeleteConfirmInput.text==ProfileDataManager._current._characterFile._nickName);

        } else {
            _returnButton.interactable=true;

            // IsInvoking stops a second repeating timer from being stacked, and letting go of the
            // input cancels the timer.
            if(InputControlManager.current.vert_input!=0.0f) {
                        if(!IsInvoking("ChangeProfileIndex")) {
                            InvokeRepeating("ChangeProfileIndex",0.0f,0.2f);
                        }
            } else {
                if(IsInvoking("ChangeProfileIndex")) {
                    CancelInvoke("ChangeProfileIndex");
                }
            }

            // The jump key acts as confirm: an empty slot opens character creation, and an
            // occupied one is sent to the server.
            if(Input.GetKeyDown(InputControlManager.current.jump)) {
                if(ProfileDataManager._current._characterFile._isEmptySlot) {
                    _mainMenuManager.Set_MenuCondition((int)MainMenuCondition.CharacterCreation);
                } else {
                    Send_CharacterFile();
                }
            }

            for(int i=0;i<_characterSelectEntries.Count;i++) {
                if(!_characterSelectEntries[i]._characterFileSelectButton.interactable) {
                    _characterSelectEntries[i]._characterFileSelectButton.interactable=true;
                }
            }
            // Cleared every frame outside the prompt, so reopening the prompt always starts with
            // an empty field.
            _characterDeleteConfirmInput.text=String.Empty;

            // Create is offered only on an empty slot; delete and enter are offered only on an
            // occupied one.
            _characterCreateButton.interactable=ProfileDataManager._current._characterFile._isEmptySlot;
            _characterDeleteButton.interactable=!ProfileDataManager._current._characterFile._isEmptySlot;
            _enterGameButton.interactable=!ProfileDataManager._current._characterFile._isEmptySlot;
        }
    }
    
    public void Apply_CharacterSelectDisplay() {

        // Does nothing outside character select, so calls made during creation or in game leave
        // the preview untouched.
        if(_mainMenuManager._mainMenuCondition!=MainMenuCondition.CharacterSelect) return;

        ProfileDataManager _dataManager     = ProfileDataManager._current;
        PlayerAppearance_Profile _appearance = _dataManager._characterFile._appearanceProfile;

        CharacterCreationManager _creationManger = GetComponent<CharacterCreationManager>();

        // Every race model is hidden first, then only the one whose race entry matches the file's
        // race tag is shown. Index i of _scriptablePlayerRaces picks index i of
        // _raceDisplayModels, so the two arrays must share one order. If no race name matches, all
        // models stay hidden.
        for(int i=0;i<_creationManger._raceDisplayModels.Length;i++) {
            _creationManger._raceDisplayModels[i].gameObject.SetActive(false);
        }

        for(int i=0;i<_creationManger._scriptablePlayerRaces.Length;i++) {
            if(_dataManager._characterFile._appearanceProfile._setRaceTag==_creationManger._scriptablePlayerRaces[i]._raceName) {
                _creationManger._raceDisplayModels[i].gameObject.SetActive(true);

                PlayerRaceModel _display=_creationManger._raceDisplayModels[i];
                // Height/weight scales only the armature's Y axis.
                _display._armatureTransform.localScale=new Vector3(1,_appearance._heightWeight,1);
                _display._displayBoobs=_appearance._displayBoobs;
                // Body blend shapes 0, 1 and 2 take the belly, bottom and torso weights. The armor
                // body mesh gets the same values so it matches the base body.
                _display._baseBodyMesh.SetBlendShapeWeight(0,_appearance._bellyWeight);
                _display._baseBodyMesh.SetBlendShapeWeight(1,_appearance._bottomWeight);
                _display._baseBodyMesh.SetBlendShapeWeight(2,_appearance._torsoWeight);

                _display._armorBodyMesh.SetBlendShapeWeight(0,_appearance._bellyWeight);
                _display._armorBodyMesh.SetBlendShapeWeight(1,_appearance._bottomWeight);
                _display._armorBodyMesh.SetBlendShapeWeight(2,_appearance._torsoWeight);

                _display._baseBoobMesh.SetBlendShapeWeight(0,_appearance._boobWeight);
                _display._armorBoobMesh.SetBlendShapeWeight(0,_appearance._boobWeight);

                _display._baseArmMesh.SetBlendShapeWeight(0,_appearance._armWeight);
                _display._armorArmMesh.SetBlendShapeWeight(0,_appearance._armWeight);

                _display._setSkinColorProfile._hue=_appearance._setSkinColorProfile._hue;
                _display._setSkinColorProfile._brightness=_appearance._setSkinColorProfile._brightness;
                _display._setSkinColorProfile._contrast=_appearance._setSkinColorProfile._contrast;
                _display._setSkinColorProfile._saturation=_appearance._setSkinColorProfile._saturation;

                _display._SetEarIndex=_appearance._setEar;
                _display._SetHairIndex=_appearance._setHairStyle;
                _display._SetEyeIndex=_appearance._setEye;
                _display._SetMouthIndex=_appearance._setMouth;

                // Old gear is cleared before equipped items are reapplied, so switching to a file
                // with less gear leaves nothing behind.
                _display.Remove_ArmorDisplay(ArmorType.Helm);
                _display.Remove_ArmorDisplay(ArmorType.Chest);
                _display.Remove_ArmorDisplay(ArmorType.Leggings);
                _display.Remove_WeaponDisplay();

                // Each equipped inventory entry is looked up by name through GameManager, and
                // names it can't find are skipped. The checks compare exact runtime types, so only
                // items whose type is exactly ScriptableArmor or ScriptableWeapon are displayed.
                for(int e=0;e<_dataManager._characterFile._inventoryProfile.Length;e++) {
                    if(_dataManager._characterFile._inventoryProfile[e]._isEquipped) {
                        ScriptableItem _itemData=GameManager._current.LocateItem(_dataManager._characterFile._inventoryProfile[e]._itemName);
                        if(_itemData!=null) {
                            if(_itemData.GetType()==typeof(ScriptableArmor)) {
                                ScriptableArmor _setArmor=(ScriptableArmor)_itemData;
                                _display.Apply_ArmorDisplay(_setArmor);
                            }
                            if(_itemData.GetType()==typeof(ScriptableWeapon)) {
                                ScriptableWeapon _setWeapon=(ScriptableWeapon)_itemData;
                                _display.Apply_WeaponDisplay(_setWeapon);

                            }
                        }
                    }
                }
                // Plays once for the matching race, after its model is fully updated.
                _creationManger._characterRefreshEffect.Play();
            }
        }
    }

    public void Init_DeleteCharacterPrompt(bool isTrue) {
        if(isTrue) {
            // Opening the prompt focuses the confirm field so the nickname can be typed at once.
            _characterDeleteConfirmInput.ActivateInputField();
        }
        _deleteCharacterPrompt=isTrue;
    }

    public void Init_DeleteCharacter() {
       // Deletes, closes the prompt, then refreshes the preview from the profile data as it stands
       // after deletion.
       ProfileDataManager._current.Delete_ProfileData();
       _deleteCharacterPrompt=false;
       Apply_CharacterSelectDisplay();
   }


    public void Initalize_CharacterFiles(CharacterFile[] _characterFiles) {
        
        // An empty array adds nothing.
        if(_characterFiles.Length==0) return;
        
        for(int i=0;i<_characterFiles.Length;i++) {

            // Entries are appended without clearing the list, and _dataID is the file's position
            // in the passed array. Call Clear_SelectEntries first to rebuild rather than extend
            // the list.
            CharacterSelectListDataEntry _charEntry = Create_CharacterEntry(_characterFiles[i]);
             _charEntry._dataID=i;

        }
    }

    public void Clear_SelectEntries() {
        for(int i=0;i<_characterSelectEntries.Count;i++) {
            // Each entry's GameObject is destroyed before the list is emptied, so no list item
            // outlives its entry.
            Destroy(_characterSelectEntries[i].gameObject);
        }
        _characterSelectEntries.Clear();
    }

    public void Send_CharacterFile() {
        // Nothing is sent unless a Mirror client is active.
        if(!NetworkClient.active) return;
        // The flag is set before starting the coroutine; if the client is not connected, the
        // coroutine ends at once and clears it.
        if(_isSendingCharacterFile) return;

        _isSendingCharacterFile=true;
        StartCoroutine(Process_SendCharacterFile());
    }

    IEnumerator Process_SendCharacterFile() {

         if(!NetworkClient.isConnected) {
            _isSendingCharacterFile=false;
            yield break;
        }

        // The menu switches to in game before the file is sent. This also stops
        // Handle_CharacterSelectControl from reading input.
        _mainMenuManager.Set_MenuCondition((int)MainMenuCondition.In_Game);

       //send character data to server
        AtlyssNetworkManager._current._profileDataSender.Client_SendCharacterFileData(NetworkClient.connection);

        // The flag stays set for 0.85 s after sending, so a repeat send in that window is refused.
        yield return new WaitForSeconds(0.85f);
        

        _isSendingCharacterFile=false;
    }

    CharacterSelectListDataEntry Create_CharacterEntry(CharacterFile _characterFile) {
        GameObject _setSelectEntry = Instantiate(_characterSelectPrefab);
        _setSelectEntry.transform.SetParent(_characterSelectListContent);
        // SetParent keeps the world position, so the entry is then moved to the world origin and
        // given unit scale under the list content.
        _setSelectEntry.transform.position=(Vector3.zero);
        _setSelectEntry.transform.localScale=(Vector3.one);

        CharacterSelectListDataEntry _setDataEntry = _setSelectEntry.GetComponent<CharacterSelectListDataEntry>();
        _setDataEntry._characterFileData=(_characterFile);
        _characterSelectEntries.Add(_setDataEntry);
        return _setDataEntry;

    }

    public void Init_DisconnectClient() {

        // The host is stopped only when this process is both server and connected client. The
        // client is then disconnected and the main menu shown.
        if(NetworkServer.active&&NetworkClient.isConnected) {
            AtlyssNetworkManager._current.StopHost();
        }
        NetworkClient.Disconnect();
        _mainMenuManager.Set_MenuCondition((int)MainMenuCondition.MainMenu);
    }
}
