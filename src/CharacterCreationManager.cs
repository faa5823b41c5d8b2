/*
 * Runs the character creation screen. Picking a race swaps which preview model is shown and
 * rerolls its look, while race icons and tabs are highlighted every frame. During the
 * CharacterCreation menu state the color and body sliders are pushed onto the shown model each
 * frame. CreateCharacter then copies the sliders, feature indices and name into the loaded
 * character file, saves it and returns to character select. _currentRaceSelected indexes
 * _scriptablePlayerRaces, _raceDisplayModels and _raceIcons alike, so all three must list races in
 * the same order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mirror;

public class CharacterCreationManager : MonoBehaviour
{
    public CharacterSelectManager _charSelectManager;

    [Header("Character Creation Manager")]
    public ScriptablePlayerRace[] _scriptablePlayerRaces = new ScriptablePlayerRace[5];
    public PlayerRaceModel[] _raceDisplayModels = new PlayerRaceModel[5];

    [SerializeField] Text _raceDescriptionHeader = null;
    [SerializeField] Text _raceDescriptorField = null;
    /// <summary>
    /// Must stay below the length of all three race arrays, since every per-race lookup uses it
    /// directly.
    /// </summary>
    [SerializeField] int _currentRaceSelected = 0;

    public ParticleSystem _characterRefreshEffect = null;

    [SerializeField] InputField _characterNameInputField = null;
    [SerializeField] Image[] _raceIcons = new Image[5];

    [Header("Customization Tabs")]
    [SerializeField] MenuElement[] _customizationTabs = new MenuElement[4];
    /// <summary>
    /// Index into _customizationTabs of the one tab left enabled each frame.
    /// </summary>
    [SerializeField] int _currentCustomizationTab = 0;

    //Colored Customization Sliders Data
    [Header("Color Customization Sliders")]
    [SerializeField] Slider _hueSlider = null;
    [SerializeField] Slider _brightnessSlider = null;
    [SerializeField] Slider _contrastSlider = null;
    [SerializeField] Slider _saturationSlider = null;

    //Body Customization Sliders Data
    [Header("Body Customization Sliders")]
    [SerializeField] Slider _bodySlider_height = null;
    [SerializeField] Slider _bodySlider_torsoWidth = null;
    [SerializeField] Slider _bodySlider_armWidth = null;
    [SerializeField] Slider _bodySlider_boobSize = null;
    [SerializeField] Slider _bodySlider_bellySize = null;
    [SerializeField] Slider _bodySlider_bottomWidth = null;

    private static readonly int _HUE = Shader.PropertyToID("_Hue");
    private static readonly int _SATURATION = Shader.PropertyToID("_Saturation");
    private static readonly int _BRIGHTNESS = Shader.PropertyToID("_Brightness");
    private static readonly int _CONTRAST = Shader.PropertyToID("_Contrast");
    private static readonly int _TINT = Shader.PropertyToID("_ColorTint");

    private void Update()
    {
        //Update Race Information
        _raceDescriptionHeader.text = _scriptablePlayerRaces[_currentRaceSelected]._raceName;
        _raceDescriptorField.text = _scriptablePlayerRaces[_currentRaceSelected]._raceDescription;

        //Handle Race Selection UI
        foreach (Image raceIcon in _raceIcons)
            raceIcon.color = Color.grey;

        _raceIcons[_currentRaceSelected].color = Color.white;

        //Activate and Deactivate Customization Tabs based on selection
        foreach(MenuElement menuElement in _customizationTabs)
            menuElement.isEnabled = false;

        _customizationTabs[_currentCustomizationTab].isEnabled = true;

        // Race text and highlights refresh in any menu state, but slider values reach the model
        // only during character creation.
        if (MainMenuManager._current._mainMenuCondition != MainMenuCondition.CharacterCreation)
            return;

        Handle_CharacterCreationDisplay();
    }

    public void ClearCharacterNameInputField() => _characterNameInputField.text = string.Empty;

    public void RandomizeCharacterName()
    {
        ScriptablePlayerRace _race = _scriptablePlayerRaces[_currentRaceSelected];
        // Integer Random.Range excludes the max, so any default name can be picked; the race needs
        // at least one name.
        _characterNameInputField.text = _race._raceDefaultNames[Random.Range(0, _race._raceDefaultNames.Length)];
    }
    //Race Selection & Customization
    public void SelectRace(int _raceIndex)
    {
        // Set first because every randomize and reset call below reads the selected index.
        _currentRaceSelected = _raceIndex;
        foreach (PlayerRaceModel _race in _raceDisplayModels)
            _race.gameObject.SetActive(false);

        _raceDisplayModels[_currentRaceSelected].gameObject.SetActive(true);

        // A new race gets random skin colors, face and hair but default body proportions.
        Randomize_ColorSliders();

        Randomize_Face();
        Randomize_HairStyle();
        DefaultBodySliders();

        // Strips helm, chest, leggings and weapon from the preview so the bare model is shown.
        _raceDisplayModels[_currentRaceSelected].Remove_ArmorDisplay(ArmorType.Helm);
        _raceDisplayModels[_currentRaceSelected].Remove_ArmorDisplay(ArmorType.Chest);
        _raceDisplayModels[_currentRaceSelected].Remove_ArmorDisplay(ArmorType.Leggings);
        _raceDisplayModels[_currentRaceSelected].Remove_WeaponDisplay();

        _characterRefreshEffect.Play();
    }

    //Set Selected Customization Tab
    public void SelectCustomizationTab(int _tabIndex)
    {
        _currentCustomizationTab = _tabIndex;
    }

    //Randomize Sliders
    public void Randomize_ColorSliders()
    {
        // Float Random.Range includes both ends, so each slider can land anywhere in its own
        // range.
        _hueSlider.value = Random.Range(_hueSlider.minValue, _hueSlider.maxValue);
        _brightnessSlider.value = Random.Range(_brightnessSlider.minValue, _brightnessSlider.maxValue);
        _contrastSlider.value = Random.Range(_contrastSlider.minValue, _contrastSlider.maxValue);
        _saturationSlider.value = Random.Range(_saturationSlider.minValue, _saturationSlider.maxValue);
    }

    public void DefaultColorSliders()
    {
        // Neutral skin settings: hue, contrast and saturation at 1, brightness at 0.
        _hueSlider.value = 1.0f;
        _brightnessSlider.value = 0.0f;
        _contrastSlider.value = 1.0f;
        _saturationSlider.value = 1.0f;
    }

    public void RandomizeBodySliders()
    {
        _bodySlider_height.value = Random.Range(_bodySlider_height.minValue, _bodySlider_height.maxValue);
        _bodySlider_torsoWidth.value = Random.Range(_bodySlider_torsoWidth.minValue, _bodySlider_torsoWidth.maxValue);
        _bodySlider_armWidth.value = Random.Range(_bodySlider_armWidth.minValue, _bodySlider_armWidth.maxValue);
        _bodySlider_boobSize.value = Random.Range(_bodySlider_boobSize.minValue, _bodySlider_boobSize.maxValue);
        _bodySlider_bellySize.value = Random.Range(_bodySlider_bellySize.minValue, _bodySlider_bellySize.maxValue);
        _bodySlider_bottomWidth.value = Random.Range(_bodySlider_bottomWidth.minValue, _bodySlider_bottomWidth.maxValue);

        // Yields 0 or 1, so the toggle runs about half the time.
        int _toggleBoolean = Random.Range(0, 2);
        if (_toggleBoolean == 0)
            ToggleBoobs();
    }

    public void DefaultBodySliders()
    {
        // Height 1 means no vertical scaling, and blend-shape sliders at 0 leave those shapes
        // unapplied.
        _bodySlider_height.value = 1.0f;
        _bodySlider_torsoWidth.value = 0.0f;
        _bodySlider_armWidth.value = 0.0f;
        _bodySlider_boobSize.value = 0.0f;
        _bodySlider_bellySize.value = 0.0f;
        _bodySlider_bottomWidth.value = 0.0f;
    }

    /// <summary>
    /// Writes the opposite of the base mesh's current enabled state into the profile rather than
    /// the model; Handle_CharacterCreationDisplay copies the flag onto the model on the next frame,
    /// and CreateCharacter saves it without copying it again.
    /// </summary>
    public void ToggleBoobs()
    {
        ProfileDataManager _pManager = ProfileDataManager._current;
        PlayerAppearance_Profile _appearanceData = _pManager._characterFile._appearanceProfile;
     
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];

        if (_raceModel._baseBoobMesh.enabled)
            _appearanceData._displayBoobs = false;
        else
            _appearanceData._displayBoobs = true;
    }

    //Randomize Face Settings
    public void Randomize_HeadSettings()
    {
        Randomize_Face();
        Randomize_HairStyle();
    }

    /// <summary>
    /// Adds a relative step such as +1 or -1 to the current ear index instead of setting it; eyes,
    /// mouth, hair and tail below follow the same pattern.
    /// </summary>
    public void Apply_EarValue(int _value)
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];
        _raceModel._SetEarIndex += _value;
    }

    public void Apply_EyeValue(int _value)
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];
        _raceModel._SetEyeIndex += _value;
    }

    public void Apply_MouthValue(int _value)
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];
        _raceModel._SetMouthIndex += _value;
    }

    public void Apply_HairValue(int _value)
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];
        _raceModel._SetHairIndex += _value;

    }

    public void Apply_TailValue(int _value)
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];
        _raceModel._SetTailIndex += _value;

    }

    public void Randomize_HairStyle()
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];

        // Hair options come from the model's own array, so any index from 0 to length-1 can be
        // picked.
        _raceModel._SetHairIndex = Random.Range(0, _raceModel._hairStyles.Length);
    }

    public void Randomize_Face()
    {
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];

        // Eye and mouth counts come from the race data and the ear count from the model, so each
        // index stays within the array it was drawn from.
        _raceModel._SetEyeIndex = Random.Range(0, _scriptablePlayerRaces[_currentRaceSelected]._eyeTextures.Length);
        _raceModel._SetMouthIndex = Random.Range(0, _scriptablePlayerRaces[_currentRaceSelected]._mouthTextures.Length);
        _raceModel._SetEarIndex = Random.Range(0, _raceModel._earDisplays.Length);
    }

    //Changes CharacterModel[] in real time when attribute sliders are dragged
    private void Handle_CharacterCreationDisplay()
    {
        ProfileDataManager _pManager = ProfileDataManager._current;
        PlayerAppearance_Profile _appearanceData = _pManager._characterFile._appearanceProfile;
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];

        // display changes
        _raceModel._armatureTransform.localScale = new Vector3(1f, _bodySlider_height.value, 1f);
        _raceModel._displayBoobs = _appearanceData._displayBoobs;
        // Blend shape 0 is belly, 1 bottom and 2 torso on both the base and armor body meshes, so
        // armor follows the same proportions.
        _raceModel._baseBodyMesh.SetBlendShapeWeight(0, _bodySlider_bellySize.value);
        _raceModel._baseBodyMesh.SetBlendShapeWeight(1, _bodySlider_bottomWidth.value);
        _raceModel._baseBodyMesh.SetBlendShapeWeight(2, _bodySlider_torsoWidth.value);
        _raceModel._armorBodyMesh.SetBlendShapeWeight(0, _bodySlider_bellySize.value);
        _raceModel._armorBodyMesh.SetBlendShapeWeight(1, _bodySlider_bottomWidth.value);
        _raceModel._armorBodyMesh.SetBlendShapeWeight(2, _bodySlider_torsoWidth.value);
        _raceModel._baseBoobMesh.SetBlendShapeWeight(0, _bodySlider_boobSize.value); //Blendshape can be updated realtime
        _raceModel._armorBoobMesh.SetBlendShapeWeight(0, _bodySlider_boobSize.value);
        _raceModel._baseArmMesh.SetBlendShapeWeight(0, _bodySlider_armWidth.value);
        _raceModel._armorArmMesh.SetBlendShapeWeight(0, _bodySlider_armWidth.value);

        // Skin values go to the model's own color profile each frame; CreateCharacter copies the
        // same slider values into the saved profile.
        _raceModel._setSkinColorProfile._hue = _hueSlider.value;
        _raceModel._setSkinColorProfile._brightness = _brightnessSlider.value;
        _raceModel._setSkinColorProfile._contrast = _contrastSlider.value;
        _raceModel._setSkinColorProfile._saturation = _saturationSlider.value;
    }

    //Selecting a character template and clicking CreateButton. 
    //The CharacterFile will be filled in and saved, then the main menu is shown again
    public void CreateCharacter()
    {
        // Writes into whichever character file ProfileDataManager currently holds, which the
        // character select list sets by slot index.
        ProfileDataManager _pManager = ProfileDataManager._current;
        PlayerAppearance_Profile _appearanceData = _pManager._characterFile._appearanceProfile;
        PlayerRaceModel _raceModel = _raceDisplayModels[_currentRaceSelected];

        // The race is stored by its name string.
        _appearanceData._setRaceTag = _scriptablePlayerRaces[_currentRaceSelected]._raceName;
        _pManager._characterFile._nickName = _characterNameInputField.text;
        _pManager._characterFile._currency = 0; //default
        _pManager._characterFile._statsProfile._currentLevel = 1; //default

        //Setting up PlayerAppearanceProfile
        _appearanceData._setEar = _raceModel._SetEarIndex;
        _appearanceData._setHairStyle = _raceModel._SetHairIndex;
        _appearanceData._setEye = _raceModel._SetEyeIndex;
        _appearanceData._setMouth = _raceModel._SetMouthIndex;
        _appearanceData._setTail = _raceModel._SetTailIndex;
        _appearanceData._heightWeight = _bodySlider_height.value;
        _appearanceData._torsoWeight = _bodySlider_torsoWidth.value;
        _appearanceData._armWeight = _bodySlider_armWidth.value;
        _appearanceData._bellyWeight = _bodySlider_bellySize.value;
        _appearanceData._boobWeight = _bodySlider_boobSize.value;
        _appearanceData._bottomWeight = _bodySlider_bottomWidth.value;
        _appearanceData._setSkinColorProfile._hue = _hueSlider.value;
        _appearanceData._setSkinColorProfile._brightness = _brightnessSlider.value;
        _appearanceData._setSkinColorProfile._contrast = _contrastSlider.value;
        _appearanceData._setSkinColorProfile._saturation = _saturationSlider.value;

        //Save into CharacterProfile
        _pManager.Save_ProfileData();

        //Clear Character Creation Manager Fields
        ClearCharacterNameInputField();

        //*Back to main menu
        MainMenuManager._current.Set_MenuCondition((int)MainMenuCondition.CharacterSelect);
    }
}
