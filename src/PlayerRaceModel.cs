/*
 * Drives a player character model's look. Every frame it may start a blink or an alternate idle
 * animation, then reapplies skin colour, face textures and the chosen ear, hair and tail objects.
 * The wrap-around index properties pick those variants, and Apply_CharacterDisplay reads their
 * backing fields. Armor is layered on separate overlay meshes. Apply_ArmorDisplay writes textures
 * and colour values for one armor slot, and Remove_ArmorDisplay puts a clear texture back. The
 * cached leggings and the robe skirt's active state decide which piece owns the upper-leg
 * material. The weapon methods only trigger sheathe animations or hide weapon renders through
 * other components.
 */
using UnityEngine;
using Mirror;
using System;

public class PlayerRaceModel : MonoBehaviour
{
    /// <summary>
    /// Race asset that supplies the eye and mouth texture arrays and the body material slot indices
    /// used for chest, upper-leg and lower-leg armor.
    /// </summary>
    [SerializeField]
    private ScriptablePlayerRace _scriptablePlayerRace;
    /// <summary>
    /// Every frame its hue, brightness, contrast and saturation are written to all body materials,
    /// then copied to the arms, chest, feet and ears.
    /// </summary>
    public ColorAdjustShader_Profile _setSkinColorProfile;
    /// <summary>
    /// Last leggings applied and not yet removed; Remove_ArmorDisplay replays it when a chest piece
    /// comes off, so the legs get their texture back.
    /// </summary>
    private ScriptableArmor _cachedLegs;
    private int _setEyeIndex;

    /// <summary>
    /// Out-of-range values wrap to the other end: with 4 eye textures, -1 becomes 3 and 4 becomes
    /// 0, but 7 also becomes 0, so this is a one-step wrap, not a modulo. Apply_CharacterDisplay
    /// indexes with the backing field, so only values set through this property are bounded.
    /// </summary>
    public int _SetEyeIndex
    {
        get 
        {
            return _setEyeIndex;
        }

        set
        {
            if (value < 0)
            {
                value = _scriptablePlayerRace._eyeTextures.Length - 1;
            }

            if (value >= _scriptablePlayerRace._eyeTextures.Length)
            {
                value = 0;
            }

            _setEyeIndex = value;
        }
    }

    private int _setMouthIndex;

    /// <summary>
    /// Same one-step wrap as _SetEyeIndex, bounded by the race's mouth texture count.
    /// </summary>
    public int _SetMouthIndex
    {
        get 
        {
            return _setMouthIndex;
        }

        set
        {
            if (value < 0)
            {
                value = _scriptablePlayerRace._mouthTextures.Length - 1;
            }

            if (value >= _scriptablePlayerRace._mouthTextures.Length)
            {
                value = 0;
            }

            _setMouthIndex = value;
        }
    }

    private int _setEarIndex;

    /// <summary>
    /// Wraps against the number of ear objects rather than a texture array; only the ear at this
    /// index is left active.
    /// </summary>
    public int _SetEarIndex
    {
        get
        {
            return _setEarIndex;
        }

        set
        {
            if (value < 0)
            {
                value = _earDisplays.Length - 1;
            }

            if (value >= _earDisplays.Length)
            {
                value = 0;
            }

            _setEarIndex = value;
        }
    }

    public Transform _armatureTransform = null;
    public SkinnedMeshRenderer _baseBodyMesh = null;
    public SkinnedMeshRenderer _baseArmMesh = null;
    public SkinnedMeshRenderer _baseBoobMesh = null;
    public SkinnedMeshRenderer _baseFeetMesh = null;
    /// <summary>
    /// Switches both the base and the armor chest meshes at the end of each Apply_CharacterDisplay
    /// call.
    /// </summary>
    public bool _displayBoobs = false;

    /// <summary>
    /// True while a blink is resting; it blocks new blinks until the delayed Invoke runs
    /// ResetRestBlink.
    /// </summary>
    private bool _restBlink = false;

    /// <summary>
    /// True when an alternate idle may start; cleared when Idle_02 plays and set again by
    /// ResetIdleAlt after a random delay.
    /// </summary>
    private bool _isIdleAnim = true;

    [Header("Armor Overlay / Meshes")]
    public SkinnedMeshRenderer _armorBodyMesh = null;
    public SkinnedMeshRenderer _armorArmMesh = null;
    public SkinnedMeshRenderer _armorBoobMesh = null;
    public SkinnedMeshRenderer _armorFeetMesh = null;
    [SerializeField]
    private Texture _clearTexture = null;

    public EquipDisplayArray _helms = null;

    public SkinnedMeshRenderer _robeSkirtMesh = null;
    public GameObject _robeSkirtObject = null;

    public GameObject _capeContainer = null;

    /// <summary>
    /// Element 0 is the left pad and element 1 the right, as the shoulder pad switch in
    /// Apply_ArmorDisplay uses them.
    /// </summary>
    public MeshFilter[] _shoulderPadRenders = new MeshFilter[2];

    [Header("Face")]
    public SkinnedMeshRenderer _faceMesh = null;

    [Header("Misc Objects")]
    public GameObject[] _miscOneDisplays;
    public GameObject[] _miscTwoDisplays;

    [Header("Ears")]
    public GameObject[] _earDisplays = null;

    [SerializeField]
    private bool _tailIsBodyColor = false;

    [Header("Hair Styles")]
    public MeshRenderer[] _hairStyles = null;
    public GameObject _helmHair = null;


    private int _setTailIndex;
    /// <summary>
    /// Same one-step wrap as the other index properties, bounded by the tail object count.
    /// </summary>
    public int _SetTailIndex
    {
        get {
            return _setTailIndex;
        }

        set 
        {
            if (value < 0)
            {
                value = _tailDisplays.Length - 1;
            }

            if (value >= _tailDisplays.Length)
            {
                value = 0;
            }

            _setTailIndex = value;
        }
    }

    [Header("Tails")]
    public GameObject[] _tailDisplays = null;


    public ColorAdjustShader_Profile _setMiscColorProfile;

    /// <summary>
    /// Shader property IDs are looked up once, so the per-frame SetFloat calls avoid string
    /// lookups.
    /// </summary>
    private static readonly int _HUE = Shader.PropertyToID("_Hue");
    private static readonly int _SATURATION = Shader.PropertyToID("_Saturation");
    private static readonly int _BRIGHTNESS = Shader.PropertyToID("_Brightness");
    private static readonly int _CONTRAST = Shader.PropertyToID("_Contrast");
    private static readonly int _TINT = Shader.PropertyToID("_ColorTint");
    public ColorAdjustShader_Profile _setHairStyleColorProfile;
    private int _setHairIndex;
    
    /// <summary>
    /// Same one-step wrap, bounded by the hair style count; the chosen renderer is the only hair
    /// shown and the only one given the hair colour profile.
    /// </summary>
    public int _SetHairIndex
    {
        get 
        {
            return _setHairIndex;
        }

        set 
        {
            if (value < 0)
            {
                value = _hairStyles.Length - 1;
            }

            if (value >= _hairStyles.Length)
            {
                value = 0;
            }

            _setHairIndex = value;
        }
    }


    /// <summary>
    /// Order per frame is a possible blink, then a possible alternate idle, then a full redisplay.
    /// Changes to the index properties or colour profiles therefore show on the next frame with no
    /// further call.
    /// </summary>
    private void Update() 
    {
        Handle_CharacterBlinkEffect();
        Handle_CharacterAltIdle();
        Apply_CharacterDisplay();
    }

    /// <summary>
    /// Invoke calls this by its string name, so renaming it stops the blink reset without any
    /// compile error.
    /// </summary>
    private void ResetRestBlink()
    {
        _restBlink = false;
    }

    private void Handle_CharacterBlinkEffect()
    {
        if(!_restBlink)
        {
            // Range with int arguments leaves out the upper bound, so values run from 0 to 1199.
            // The 1150 threshold gives 50 in 1200, about a 1-in-24 chance on each frame that is
            // not resting.
            int _rInt = UnityEngine.Random.Range(0, 1200);

            if(_rInt >= 1150)
            {
                // Blend shape 0 jumps to full weight, and the rest before another blink can start
                // lasts 0.1 to 4.85 seconds.
                _faceMesh.SetBlendShapeWeight(0, 100);
                this.Invoke("ResetRestBlink", UnityEngine.Random.Range(0.1f, 4.85f));
                _restBlink = true;
            }
        }

        // Runs every frame, including the frame a blink starts, and eases the weight toward 0. At
        // 60 frames per second the factor is 9.5/60 ≈ 0.16, so 100 drops to about 84 after one
        // frame and fades within a fraction of a second.
        _faceMesh.SetBlendShapeWeight(0, Mathf.Lerp(_faceMesh.GetBlendShapeWeight(0), 0, 9.5f * Time.deltaTime));
    }

    
    /// <summary>
    /// Also called by string name through Invoke, from Handle_CharacterAltIdle.
    /// </summary>
    private void ResetIdleAlt()
    {
        _isIdleAnim = true;
    }

    private void Handle_CharacterAltIdle()
    {
        // Losses animation priority over spells and other animations

        if(GetComponentInParent<PlayerVisual>())
        {
            PlayerVisual _playerVis = GetComponentInParent<PlayerVisual>();

            // Only the local player's model checks the main player's action buffer; models of
            // other players skip this check.
            if(_playerVis.isLocalPlayer && Player._mainPlayer._actionBuffer)
            {
                return;
            }
        }

        if(_isIdleAnim)
        {
            int _rInt = UnityEngine.Random.Range(0, 1200);

            // Same 50-in-1200 roll as blinking. If the Animator reports movement, the roll is
            // dropped and _isIdleAnim stays true, so another roll happens next frame.
            if(_rInt >= 1150)
            {
                if(GetComponentInChildren<Animator>().GetBool("_inMovement"))
                {
                    return;
                }

                // Zero transition on layer 0 starts Idle_02 at once; the next alternate idle can't
                // begin for 6.85 to 20.25 seconds.
                GetComponentInChildren<Animator>().CrossFade("Idle_02", 0, 0);
                _isIdleAnim = false;
                this.Invoke("ResetIdleAlt", UnityEngine.Random.Range(6.85f, 20.25f));
            }
        }
    }

    public void Apply_CharacterDisplay()
    {
        // Bodyh
        Material[] _bodyMaterials = _baseBodyMesh.materials;
        foreach(Material _mat in _bodyMaterials)
        {
            _mat.SetFloat(_HUE, _setSkinColorProfile._hue);
            _mat.SetFloat(_BRIGHTNESS, _setSkinColorProfile._brightness);
            _mat.SetFloat(_CONTRAST, _setSkinColorProfile._contrast);
            _mat.SetFloat(_SATURATION, _setSkinColorProfile._saturation);
        }

        // Must come before the copies below. The arms, chest, feet and ears read from the body
        // renderer's first material, so they pick up the skin values just written.
        _baseBodyMesh.materials = _bodyMaterials;

        // This may not be needed, but just want to be safe
        // Apply arm values
        _baseArmMesh.material.SetFloat(_HUE, _baseBodyMesh.material.GetFloat(_HUE));
        _baseArmMesh.material.SetFloat(_BRIGHTNESS, _baseBodyMesh.material.GetFloat(_BRIGHTNESS));
        _baseArmMesh.material.SetFloat(_CONTRAST, _baseBodyMesh.material.GetFloat(_CONTRAST));
        _baseArmMesh.material.SetFloat(_SATURATION, _baseBodyMesh.material.GetFloat(_SATURATION));

        // Apply boob values
        _baseBoobMesh.material.SetFloat(_HUE, _baseBodyMesh.material.GetFloat(_HUE));
        _baseBoobMesh.material.SetFloat(_BRIGHTNESS, _baseBodyMesh.material.GetFloat(_BRIGHTNESS));
        _baseBoobMesh.material.SetFloat(_CONTRAST, _baseBodyMesh.material.GetFloat(_CONTRAST));
        _baseBoobMesh.material.SetFloat(_SATURATION, _baseBodyMesh.material.GetFloat(_SATURATION));
        
        // Apply feet values
        _baseFeetMesh.material.SetFloat(_HUE, _baseBodyMesh.material.GetFloat(_HUE));
        _baseFeetMesh.material.SetFloat(_BRIGHTNESS, _baseBodyMesh.material.GetFloat(_BRIGHTNESS));
        _baseFeetMesh.material.SetFloat(_CONTRAST, _baseBodyMesh.material.GetFloat(_CONTRAST));
        _baseFeetMesh.material.SetFloat(_SATURATION, _baseBodyMesh.material.GetFloat(_SATURATION));


        // HANDLE FACE
        Material[] _faceMaterials = _faceMesh.materials;

        // Eyes
        _faceMaterials[0].mainTexture = _scriptablePlayerRace._eyeTextures[_setEyeIndex];

        // Mouths
        _faceMaterials[1].mainTexture = _scriptablePlayerRace._mouthTextures[_setMouthIndex];

        // HANDLE EARS

        for (int i = 0; i < _earDisplays.Length; i++)
        {
            // Exactly one ear object stays active, and every other ear is hidden again each frame.
            if (i != _SetEarIndex)
            {
                _earDisplays[i].gameObject.SetActive(false);
            }
            else
            {
                _earDisplays[i].gameObject.SetActive(true);
            }
        }

        // The ear's renderer is found among the selected ear's children and takes the body's
        // first-material colour values.
        SkinnedMeshRenderer _setEarRenderer = _earDisplays[_setEarIndex].GetComponentInChildren<SkinnedMeshRenderer>();

        // Match Mats and Hues
        _setEarRenderer.material.SetFloat(_HUE, _baseBodyMesh.material.GetFloat(_HUE));
        _setEarRenderer.material.SetFloat(_BRIGHTNESS, _baseBodyMesh.material.GetFloat(_BRIGHTNESS));
        _setEarRenderer.material.SetFloat(_CONTRAST, _baseBodyMesh.material.GetFloat(_CONTRAST));
        _setEarRenderer.material.SetFloat(_SATURATION, _baseBodyMesh.material.GetFloat(_SATURATION));
        
        // Hair gets its own colour profile, _setHairStyleColorProfile.
        MeshRenderer _setHairRenderer = _hairStyles[_setHairIndex];

        // Only the selected style is recoloured; hidden styles keep whatever values they already
        // had.
        _setHairRenderer.material.SetFloat(_HUE, _setHairStyleColorProfile._hue);
        _setHairRenderer.material.SetFloat(_BRIGHTNESS, _setHairStyleColorProfile._brightness);
        _setHairRenderer.material.SetFloat(_CONTRAST, _setHairStyleColorProfile._contrast);
        _setHairRenderer.material.SetFloat(_SATURATION, _setHairStyleColorProfile._saturation);

        for (int i = 0; i < _hairStyles.Length; i++)
        {
            if (i != _setHairIndex)
            {
                _hairStyles[i].gameObject.SetActive(false);
            }
            else
            {
                _hairStyles[i].gameObject.SetActive(true);
            }
        }

        // Same one-active-object rule for tails.
        for (int i = 0; i < _tailDisplays.Length; i++)
        {
            if (i != _setTailIndex)
            {
                _tailDisplays[i].gameObject.SetActive(false);
            }
            else
            {
                _tailDisplays[i].gameObject.SetActive(true);
            }
        }

        SkinnedMeshRenderer _setTailRenderer = _tailDisplays[_setTailIndex].GetComponentInChildren<SkinnedMeshRenderer>();

        // Match Mats and Hues
        if (_tailIsBodyColor == true)
        {
            // Copies the body's first-material values, like the ear step above.
            _setTailRenderer.material.SetFloat(_HUE, _baseBodyMesh.material.GetFloat(_HUE));
            _setTailRenderer.material.SetFloat(_BRIGHTNESS, _baseBodyMesh.material.GetFloat(_BRIGHTNESS));
            _setTailRenderer.material.SetFloat(_CONTRAST, _baseBodyMesh.material.GetFloat(_CONTRAST));
            _setTailRenderer.material.SetFloat(_SATURATION, _baseBodyMesh.material.GetFloat(_SATURATION));
        }


        // Enable renders

        _baseBoobMesh.enabled = _displayBoobs;
        // The armor chest overlay follows the same flag, so chest armor is hidden along with the
        // base chest mesh.
        _armorBoobMesh.enabled = _displayBoobs;
    }

    /// <summary>
    /// Writes one armor piece onto the overlay meshes according to its armorType. Helms use their
    /// own colour parameters, while chests and leggings share _colorAdjustParams. Only the slots of
    /// that type change, except that a robe-skirt chest also takes the upper-leg slot.
    /// </summary>
    public void Apply_ArmorDisplay(ScriptableArmor _scriptArmor)
    {
        // Null input returns before FindRenders runs.
        if (_scriptArmor == null) { return; }

        Material[] _bodyMaterials = _armorBodyMesh.materials;
        Material[] _feetMaterials = _armorFeetMesh.materials;
        Material[] _boobMaterials = _armorBoobMesh.materials;

        float _hue = _scriptArmor._colorAdjustParams._hue;
        float _saturation = _scriptArmor._colorAdjustParams._saturation;
        float _brightness = _scriptArmor._colorAdjustParams._brightness;
        float _contrast = _scriptArmor._colorAdjustParams._contrast;

        ScriptablePlayerRace _playerRace = _scriptablePlayerRace;

        // Every helm display is hidden first, so only the entry at _helmIndex is visible; that
        // display's own MeshRenderer then takes the helm colour values.
        if (_scriptArmor.armorType == ArmorType.Helm)
        {
            foreach (GameObject _obj in _helms._displayArray)
            {
                _obj.SetActive(false);
            }

            _helms._displayArray[_scriptArmor._helmIndex].SetActive(true);

            MeshRenderer _rend = _helms._displayArray[_scriptArmor._helmIndex].GetComponent<MeshRenderer>();

            _rend.material.SetFloat(_HUE, _scriptArmor._helmColorAdjustParams._hue);
            _rend.material.SetFloat(_BRIGHTNESS, _scriptArmor._helmColorAdjustParams._brightness);
            _rend.material.SetFloat(_CONTRAST, _scriptArmor._helmColorAdjustParams._contrast);
            _rend.material.SetFloat(_SATURATION, _scriptArmor._helmColorAdjustParams._saturation);
        }

        if (_scriptArmor.armorType == ArmorType.Chest)
        {
            // The race decides which body slot is the chest. For example, if _bodyMaterialIndex is
            // 1, only materials[1] of the armor body mesh gets the chest texture and colour.
            _bodyMaterials[_playerRace._bodyMaterialIndex].mainTexture = _scriptArmor._armorTexture;
            _bodyMaterials[_playerRace._bodyMaterialIndex].SetFloat(_HUE, _hue);
            _bodyMaterials[_playerRace._bodyMaterialIndex].SetFloat(_SATURATION, _saturation);
            _bodyMaterials[_playerRace._bodyMaterialIndex].SetFloat(_BRIGHTNESS, _brightness);
            _bodyMaterials[_playerRace._bodyMaterialIndex].SetFloat(_CONTRAST, _contrast);

            // The armor chest mesh uses its first material for the chest texture.
            _boobMaterials[0].mainTexture = _scriptArmor._armorTexture;
            _boobMaterials[0].SetFloat(_HUE, _hue);
            _boobMaterials[0].SetFloat(_SATURATION, _saturation);
            _boobMaterials[0].SetFloat(_BRIGHTNESS, _brightness);
            _boobMaterials[0].SetFloat(_CONTRAST, _contrast);

            // Arms change only when the piece asks for it; otherwise the arm overlay keeps its
            // current texture.
            if (_scriptArmor._textureArms == true)
            {
                _armorArmMesh.material.mainTexture = _scriptArmor._armorTexture;
                _armorArmMesh.material.SetFloat(_HUE, _hue);
                _armorArmMesh.material.SetFloat(_SATURATION, _saturation);
                _armorArmMesh.material.SetFloat(_BRIGHTNESS, _brightness);
                _armorArmMesh.material.SetFloat(_CONTRAST, _contrast);
            }

            // A robe skirt also paints the upper-leg body slot with the chest texture. While the
            // skirt object is active, leggings skip that slot, so the chest keeps it whichever
            // piece is applied first.
            if(_scriptArmor._useRobeSkirt == true)
            {
                _robeSkirtObject.SetActive(true);

                _robeSkirtMesh.material.mainTexture = _scriptArmor._armorTexture;
                _robeSkirtMesh.material.SetFloat(_HUE, _hue);
                _robeSkirtMesh.material.SetFloat(_SATURATION, _saturation);
                _robeSkirtMesh.material.SetFloat(_BRIGHTNESS, _brightness);
                _robeSkirtMesh.material.SetFloat(_CONTRAST, _contrast);

                _bodyMaterials[_playerRace._upperLegMaterialIndex].mainTexture = _scriptArmor._armorTexture;
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_HUE, _hue);
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_SATURATION, _saturation);
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_BRIGHTNESS, _brightness);
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_CONTRAST, _contrast);
            }
            else
            {
                // With the skirt inactive, the next leggings application paints the upper-leg slot
                // again.
                _robeSkirtObject.SetActive(false);
            }

            // Shoulder Pads
            switch (_scriptArmor._shoulderPadDisplayType)
            {
                // Left and Right map to elements 0 and 1; an enum value not listed here leaves
                // both pads as they were.
                case ScriptableArmor.ShoulderPadDisplayType.None:
                    _shoulderPadRenders[0].gameObject.SetActive(false);
                    _shoulderPadRenders[1].gameObject.SetActive(false);
                    break;
                case ScriptableArmor.ShoulderPadDisplayType.Both:
                    _shoulderPadRenders[0].gameObject.SetActive(true);
                    _shoulderPadRenders[1].gameObject.SetActive(true);
                    break;
                case ScriptableArmor.ShoulderPadDisplayType.Left:
                    _shoulderPadRenders[0].gameObject.SetActive(true);
                    _shoulderPadRenders[1].gameObject.SetActive(false);
                    break;
                case ScriptableArmor.ShoulderPadDisplayType.Right:
                    _shoulderPadRenders[0].gameObject.SetActive(false);
                    _shoulderPadRenders[1].gameObject.SetActive(true);
                    break;
            }

            // Shoulderpad mesh
            if (_scriptArmor._shoulderpadMesh)
            {
                // A piece with no shoulder pad mesh keeps the previous mesh and texture; when one
                // is set, both sides share it and its texture.
                _shoulderPadRenders[0].mesh = _scriptArmor._shoulderpadMesh;
                _shoulderPadRenders[1].mesh = _scriptArmor._shoulderpadMesh;

                _shoulderPadRenders[0].GetComponent<MeshRenderer>().material.mainTexture = _scriptArmor._shoulderpadTexture;
                _shoulderPadRenders[1].GetComponent<MeshRenderer>().material.mainTexture = _scriptArmor._shoulderpadTexture;
            }
        }

        if (_scriptArmor.armorType == ArmorType.Leggings)
        {
            // Cached before any texture work, so a later chest removal can replay these leggings.
            _cachedLegs = _scriptArmor;

            // Pieces marked upper-leg-only leave the lower-leg slot untouched.
            if (!_scriptArmor._textureUpperLegOnly)
            {
                _bodyMaterials[_playerRace._lowerLegMaterialIndex].mainTexture = _scriptArmor._armorTexture;
                _bodyMaterials[_playerRace._lowerLegMaterialIndex].SetFloat(_HUE, _hue);
                _bodyMaterials[_playerRace._lowerLegMaterialIndex].SetFloat(_SATURATION, _saturation);
                _bodyMaterials[_playerRace._lowerLegMaterialIndex].SetFloat(_BRIGHTNESS, _brightness);
                _bodyMaterials[_playerRace._lowerLegMaterialIndex].SetFloat(_CONTRAST, _contrast);
            }
            
            // The skirt's state comes from the last chest applied; when a robe-skirt chest is on,
            // the upper leg keeps the chest texture.
            if (!_robeSkirtObject.activeInHierarchy)
            {
                _bodyMaterials[_playerRace._upperLegMaterialIndex].mainTexture = _scriptArmor._armorTexture;
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_HUE, _hue);
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_SATURATION, _saturation);
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_BRIGHTNESS, _brightness);
                _bodyMaterials[_playerRace._upperLegMaterialIndex].SetFloat(_CONTRAST, _contrast);
            }

            // The feet overlay uses its first material and changes only when the piece textures
            // feet.
            if (_scriptArmor._textureFeet == true)
            {
                _feetMaterials[0].mainTexture = _scriptArmor._armorTexture;
                _feetMaterials[0].SetFloat(_HUE, _hue);
                _feetMaterials[0].SetFloat(_SATURATION, _saturation);
                _feetMaterials[0].SetFloat(_BRIGHTNESS, _brightness);
                _feetMaterials[0].SetFloat(_CONTRAST, _contrast);
            }
        }

        // Runs after every non-null piece, including types other than Helm, Chest and Leggings,
        // and needs a RenderModify on the same object.
        GetComponent<RenderModify>().FindRenders();
    }

    /// <summary>
    /// Undoes one armor slot by putting _clearTexture on its overlay materials. Only textures
    /// change, so colour values written by Apply_ArmorDisplay stay on those materials.
    /// </summary>
    public void Remove_ArmorDisplay(ArmorType _armorType)
    {
        Material[] _bodyMaterials = _armorBodyMesh.materials;
        Material[] _feetMaterials = _armorFeetMesh.materials;
        Material[] _boobMaterials = _armorBoobMesh.materials;

        ScriptablePlayerRace _playerRace = _scriptablePlayerRace;

        if (_armorType == ArmorType.Helm)
        {
           // Hiding every helm display is enough, so no helm index is needed.
           foreach (GameObject _obj in _helms._displayArray)
           {
                _obj.SetActive(false);
           }
        }

        if (_armorType == ArmorType.Chest)
        {
            _bodyMaterials[_playerRace._bodyMaterialIndex].mainTexture = _clearTexture;
            _armorArmMesh.material.mainTexture = _clearTexture;
            _boobMaterials[0].mainTexture = _clearTexture;
            _robeSkirtObject.SetActive(false);

            _shoulderPadRenders[0].gameObject.SetActive(false);
            _shoulderPadRenders[1].gameObject.SetActive(false);

            // With the skirt now inactive, replaying the cached leggings repaints the upper-leg
            // slot the skirt had taken, along with the lower leg and feet as that piece specifies.
            // With no leggings cached, both leg slots are cleared.
            if (_cachedLegs)
            {
                Apply_ArmorDisplay(_cachedLegs);
            }
            else
            {
                _bodyMaterials[_playerRace._lowerLegMaterialIndex].mainTexture = _clearTexture;
                _bodyMaterials[_playerRace._upperLegMaterialIndex].mainTexture = _clearTexture;
            }
        }

        if (_armorType == ArmorType.Leggings)
        {
            _bodyMaterials[_playerRace._lowerLegMaterialIndex].mainTexture = _clearTexture;
            
            // If a robe-skirt chest is active, its texture owns the upper leg and is left in
            // place.
            if (!_robeSkirtObject.activeInHierarchy)
            {
                _bodyMaterials[_playerRace._upperLegMaterialIndex].mainTexture = _clearTexture;
            }

            // Feet are cleared even when the leggings never textured them.
            _feetMaterials[0].mainTexture = _clearTexture;

            // Cleared so a later chest removal does not bring these leggings back.
            _cachedLegs = null;
        }
    }


    /// <summary>
    /// Plays a sheathe or unsheathe animation for the weapon's type and shows no weapon object
    /// itself; a null clip handle is passed as an empty string.
    /// </summary>
    public void Apply_WeaponDisplay(ScriptableWeapon _scriptWeapon)
    {
        if (!_scriptWeapon) { 
            return;
        }
        
        // With a PlayerCombat above, the sheath state picks the clip: Sheathed uses the unsheathe
        // handle and Unsheathed uses the sheathe handle, both sent through the PlayerVisual found
        // above. Any other state plays nothing.
        if(GetComponentInParent<PlayerCombat>())
        {    
            PlayerCombat _playerCombat = GetComponentInParent<PlayerCombat>();
            PlayerVisual _playerVisual = GetComponentInParent<PlayerVisual>();

            if(_playerCombat._currentSheathCondition == WeaponSheathCondition.Sheathed)
            {
                _playerVisual.Local_CrossFadeAnim(_scriptWeapon.weaponType._weaponTypeUnsheatheClipHandle != null ? _scriptWeapon.weaponType._weaponTypeUnsheatheClipHandle : "", 0, 2);
            }

            if(_playerCombat._currentSheathCondition == WeaponSheathCondition.Unsheathed)
            {
                _playerVisual.Local_CrossFadeAnim(_scriptWeapon.weaponType._weaponTypeSheatheClipHandle != null ? _scriptWeapon.weaponType._weaponTypeSheatheClipHandle : "", 0, 2);
            }
        }
        else
        {
            // Without a PlayerCombat above, the child Animator cross-fades straight to the sheathe
            // clip on layer 2 with zero transition time.
            GetComponentInChildren<Animator>().CrossFade(_scriptWeapon.weaponType._weaponTypeSheatheClipHandle != null ? _scriptWeapon.weaponType._weaponTypeSheatheClipHandle : "", 0, 2);
        }     
    }

    /// <summary>
    /// Hides both the sheathed and unsheathed weapon renders through the PlayerModelAnimManager
    /// found among the children; no animation is played.
    /// </summary>
    public void Remove_WeaponDisplay()
    {
        PlayerModelAnimManager _modelAnimManager = GetComponentInChildren<PlayerModelAnimManager>();

        _modelAnimManager.Hide_SheathedWeaponRenders();
        _modelAnimManager.Hide_UnsheathedWeaponRenders();
    }
}
