/*
 * Builds and drives the visible avatar of a networked player. Once the synced race tag arrives, a
 * coroutine spawns the race model under a container, caches its render modifier, animator and
 * model script, and on clients applies armor and weapon displays from the equipped items. Every
 * frame the synced body values are copied onto the model's blend shapes, part indices and skin
 * colour, and for the local player into an appearance profile. Crossfades and playback speed go
 * from a command to all clients by RPC, and visibility is switched by moving the model's objects
 * between a culling layer and the default layer.
 */
using UnityEngine;
using Mirror;
using System.Collections;

public class PlayerVisual : NetworkBehaviour
{
    #region Properties
    private static readonly int _HUE        = Shader.PropertyToID ("_Hue");
    private static readonly int _SATURATION = Shader.PropertyToID ("_Saturation");
    private static readonly int _BRIGHTNESS = Shader.PropertyToID ("_Brightness");
    private static readonly int _CONTRAST   = Shader.PropertyToID ("_Contrast");
    private static readonly int _TINT       = Shader.PropertyToID ("_ColorTint");

    [Header ("Player Visual Parameters")]
    [SyncVar] public string _raceTag                = "";
    [SyncVar] public int _eyeID;
    [SyncVar] public int _mouthID;
    [SyncVar] public int _hairStyleID;
    [SyncVar] public int _earID;
    [SyncVar] public int _tailID;
    [SyncVar] public bool _displayBoobs;
    /// <summary>
    /// Starts at 1 because it becomes the armature's Y scale; 0 would flatten the model.
    /// </summary>
    [SyncVar] public float _heightWeight            = 1;
    /// <summary>
    /// These weights go straight into SetBlendShapeWeight every frame with no clamping.
    /// </summary>
    [SyncVar] public float _torsoWeight;
    [SyncVar] public float _armWeight;
    [SyncVar] public float _boobWeight;
    [SyncVar] public float _bellyWeight;
    [SyncVar] public float _bottomWeight;
    /// <summary>
    /// The four colour values are packed into a ColorAdjustShader_Profile each frame for the
    /// model's skin.
    /// </summary>
    [SyncVar] public float _bodyColorHue;
    [SyncVar] public float _bodyColorBrightness;
    [SyncVar] public float _bodyColorContrast;
    [SyncVar] public float _bodyColorSaturation;
    
    [Header ("Player Model")]
    [SerializeField] private Transform      _raceModelContainer     = null;
    /// <summary>
    /// Read right after Spawn_RaceModel(this), so that call must assign it.
    /// </summary>
    [HideInInspector] public GameObject     _raceModelObject        = null;
    [HideInInspector] public PlayerRaceModel _playerRaceModel       = null;
    [HideInInspector] public RenderModify   _raceModelRenderMod     = null;
    [HideInInspector] public Animator       _visualAnimator         = null;
    [HideInInspector] public bool           _isIdleAnim             = true;
    [SerializeField] private ParticleSystem _teleportEffect         = null;
    public ParticleSystem _dashEffect                               = null;
    [Space]
    public PlayerAppearance_Profile         _playerAppearanceProfile    = null;

    private bool _renderDisplay;

    #endregion
    // =============================================================== \\
    #region MirrorBuiltIn
    // =============================================================== \\
    private void Start ()
    {
        // Only searches when no model exists yet.
        if (!_raceModelObject) { Init_CheckRaceTag (); }
    }

    private void Init_CheckRaceTag ()
    => StartCoroutine (Locate_RaceTag ());
    // ------------------------------------------------------------------------
    private IEnumerator Locate_RaceTag ()
    {
        // Waits at least one frame and then polls every frame until the synced tag is non-empty,
        // because SyncVar values may arrive after Start.
        do {
            yield return null;
        } while (_raceTag == string.Empty);

        // A model may have been spawned while waiting, so a second one is not made.
        if (_raceModelObject) { yield break; }
        
        // An unknown tag gives null and skips the model setup below.
        ScriptablePlayerRace        _findRace   = GameManager._current.LocateRace (_raceTag);

        if (_findRace)
        {
            _findRace.Spawn_RaceModel (this);
            // Parenting under the container means the layer changes in Emit_RenderDisplay reach
            // the model.
            _raceModelObject.transform.SetParent (_raceModelContainer);
            
            _raceModelRenderMod   = _raceModelObject.GetComponentInChildren <RenderModify> ();
            _visualAnimator       = _raceModelObject.GetComponentInChildren <Animator> ();
            _playerRaceModel      = _raceModelObject.GetComponent <PlayerRaceModel> ();
            // Set after parenting, so zero is the container's origin; the rotation is world space,
            // matching the player.
            _raceModelObject.transform.localPosition        = Vector3.zero;
            _raceModelObject.transform.rotation             = transform.rotation;

            // The robe skirt starts hidden.
            _playerRaceModel._robeSkirtObject.SetActive (false);

            // The animation manager receives this player's combat component and this visual.
            _playerRaceModel.GetComponentInChildren <PlayerModelAnimManager> ()._pCombat = GetComponent <PlayerCombat> ();
            _playerRaceModel.GetComponentInChildren <PlayerModelAnimManager> ()._pVisual = this;
            // The new model starts hidden; on clients it goes to the culling layer, after 0.2 s if
            // the weapon is sheathed.
            RenderPlayerModel (false);
        }

        // Equipment meshes are only for viewing, so a dedicated server skips them, as does a
        // player whose race was not found and so has no model.
        if (!isClient || !_playerRaceModel) { yield break; }

        // Null equip slots are skipped.
        foreach (EquipData _eq in GetComponent <PlayerEquipment> ()._equips){
            if (_eq._scriptableEquip != null)
            {
                
                // Compares the exact runtime type, so a subclass of ScriptableArmor or
                // ScriptableWeapon matches neither branch.
                if (_eq._scriptableEquip.GetType () == typeof (ScriptableArmor)){
                    
                    ScriptableArmor _sArmor     = (ScriptableArmor) _eq._scriptableEquip;
                    _playerRaceModel.Apply_ArmorDisplay (_sArmor);}
                    
                if (_eq._scriptableEquip.GetType () == typeof (ScriptableWeapon)){
                    
                    ScriptableWeapon _sWeapon   = (ScriptableWeapon) _eq._scriptableEquip;
                    _playerRaceModel.Apply_WeaponDisplay (_sWeapon);}
            }
        }
    }

    private void Update ()
    {
        // Runs on every instance, server and client, every frame.
        Apply_NetworkedCharacterDisplay ();
        HostFunction_CullOutOfScenePeers ();
    }
    #endregion
    // =============================================================== \\
    #region NetworkFunctions

    private void HostFunction_CullOutOfScenePeers ()
    {
        // Culling is done only by the server, only for remote players, and only once a main player
        // and a container exist.
        if (!Player._mainPlayer) { return; }
        if (!_raceModelContainer) { return; }
        if (isLocalPlayer) { return; }
        if (!isServer) { return; }

        // A player in another scene than the main player is moved to the culling layer; this runs
        // every frame, so the layer walk repeats each frame.
        if (gameObject.scene != Player._mainPlayer.gameObject.scene){
            Emit_RenderDisplay (false);}
        else{
            Emit_RenderDisplay (true);}
    }
    // --------------------------------------------------------------------
    private void Apply_NetworkedCharacterDisplay ()
    {
        // Nothing is applied until the race model has been spawned.
        if (!_playerRaceModel) { return; }

        _playerRaceModel._displayBoobs                                                  = _displayBoobs;
        // Only Y is scaled; for example 1.1 makes the armature 10% taller.
        _playerRaceModel._armatureTransform.localScale                                  = new Vector3 (1, _heightWeight, 1);
        
        // Indices 0, 1 and 2 are belly, bottom and torso on both the base and armor body meshes,
        // so the armor follows the body shape.
        _playerRaceModel._baseBodyMesh.SetBlendShapeWeight   (0, _bellyWeight);
        _playerRaceModel._baseBodyMesh.SetBlendShapeWeight   (1, _bottomWeight);
        _playerRaceModel._baseBodyMesh.SetBlendShapeWeight   (2, _torsoWeight);
        _playerRaceModel._armorBodyMesh.SetBlendShapeWeight  (0, _bellyWeight);
        _playerRaceModel._armorBodyMesh.SetBlendShapeWeight  (1, _bottomWeight);
        _playerRaceModel._armorBodyMesh.SetBlendShapeWeight  (2, _torsoWeight);

        _playerRaceModel._baseArmMesh.SetBlendShapeWeight    (0, _armWeight);
        _playerRaceModel._armorArmMesh.SetBlendShapeWeight   (0, _armWeight);
        
        _playerRaceModel._robeSkirtMesh.SetBlendShapeWeight  (0, _bottomWeight);

        _playerRaceModel._baseBoobMesh.SetBlendShapeWeight   (0, _boobWeight);
        _playerRaceModel._armorBoobMesh.SetBlendShapeWeight  (0, _boobWeight);

        _playerRaceModel._SetEarIndex                                                   = _earID;
        _playerRaceModel._SetHairIndex                                                  = _hairStyleID;
        _playerRaceModel._SetEyeIndex                                                   = _eyeID;
        _playerRaceModel._SetMouthIndex                                                 = _mouthID;
        _playerRaceModel._SetTailIndex                                                  = _tailID;
        
        // A new profile is built each frame from the synced colour values.
        ColorAdjustShader_Profile   _cProfile   = new ColorAdjustShader_Profile ()
        {
            _hue                = _bodyColorHue,
            _brightness         = _bodyColorBrightness,
            _contrast           = _bodyColorContrast,
            _saturation         = _bodyColorSaturation
        };
        _playerRaceModel._setSkinColorProfile                                           = _cProfile;

        // The local player writes its current synced appearance back into its profile, so
        // _playerAppearanceProfile must be assigned on that instance.
        if (isLocalPlayer)
        {
            _playerAppearanceProfile._setRaceTag            = _raceTag;
            _playerAppearanceProfile._setEye                = _eyeID;
            _playerAppearanceProfile._setMouth              = _mouthID;
            _playerAppearanceProfile._setHairStyle          = _hairStyleID;
            _playerAppearanceProfile._setEar                = _earID;
            _playerAppearanceProfile._setTail               = _tailID;
            _playerAppearanceProfile._displayBoobs          = _displayBoobs;
            _playerAppearanceProfile._heightWeight          = _heightWeight;
            _playerAppearanceProfile._torsoWeight           = _torsoWeight;
            _playerAppearanceProfile._armWeight             = _armWeight;
            _playerAppearanceProfile._bellyWeight           = _bellyWeight;
            _playerAppearanceProfile._boobWeight            = _boobWeight;
            _playerAppearanceProfile._bottomWeight          = _bottomWeight;
            _playerAppearanceProfile._setSkinColorProfile   = _cProfile;
        }
    }
    #endregion
    // =============================================================== \\
    #region CommandsBroadcastsRPCs
    // =============================================================== \\ CrossFadeAnim
    [Command]
    public void Cmd_CrossFadeAnim (string _animName, float _animFadeTime = 0.1f, int _animLayer = 0)
    {
        // Runs on the server: it crossfades the server's own animator, then relays the crossfade
        // to every client.
        if (!_visualAnimator) { return; }
        _visualAnimator.CrossFade (_animName, _animFadeTime, _animLayer);
        Rpc_CrossFadeAnim (_animName, _animFadeTime, _animLayer);
    }

    [ClientRpc]
    public void Rpc_CrossFadeAnim (string _animName, float _animFadeTime, int _animLayer)
    {
        if (!_visualAnimator) { return; }

        // On the base layer, any animation except "Idle" sets _inMovement true; "Idle" sets it
        // false.
        if (_animLayer == 0)  { _visualAnimator.SetBool ("_inMovement", _animName != "Idle"); }

        if (_animLayer != 0)
        {
            // On other layers, a character that is not moving is snapped to "Idle" on the base
            // layer with no fade before the layered animation plays.
            if (!_visualAnimator.GetBool ("_inMovement")) { _visualAnimator.CrossFade ("Idle", 0f, 0); }
        }
        _visualAnimator.CrossFade (_animName, _animFadeTime, _animLayer);
    }
    // ------------------------------------------------------------------- LocalCrossFadeAnim
    [ClientCallback]
    public void Local_CrossFadeAnim (string _animName, float _animFadeTime, int _animLayer)
    {
        // Plays only on this machine with no network message, and only while a client is active.
        if (!NetworkClient.active) { return; }
        if (!_visualAnimator) { return; }
        _visualAnimator.CrossFade (_animName, _animFadeTime, _animLayer);
    }
    // ------------------------------------------------------------------- PlaybackSpeed

    [Command]
    public void Cmd_SetPlaybackSpeed (float _value)
    {
        // The server does not change its own animator speed here; it only relays the value, which
        // on a host still reaches the host's client side through the RPC.
        if (!_visualAnimator) { return; }
        Rpc_SetPlaybackSpeed (_value);
    }

    [ClientRpc]
    private void Rpc_SetPlaybackSpeed (float _value)
    {
        if (!_visualAnimator) { return; }
        _visualAnimator.speed = _value;
    }
    #endregion
    // =============================================================== \\
    #region ModelFunctions

    public void RenderPlayerModel (bool _isTrue)
    {
        // Only clients show or hide models.
        if (!isClient) { return; }
        if (!_playerRaceModel) { return; }
        // With no renderers there is nothing to show or hide.
        if (_raceModelRenderMod._skinnedObjRenders.Length == 0) { return;}

        // When the weapon is sheathed the switch waits 0.2 s; otherwise it happens at once.
        if (GetComponent <PlayerCombat> ()._currentSheathCondition == WeaponSheathCondition.Sheathed){
            StartCoroutine (Delay_ShowRenders (_isTrue));}
        else {
            Emit_RenderDisplay (_isTrue);
            // The teleport effect plays both when showing and when hiding.
            _teleportEffect.Play ();
        }
    }
    // --------------------------------------------------------------------
    private IEnumerator Delay_ShowRenders (bool _isTrue)
    {
        yield return new WaitForSeconds (0.2f);

        Emit_RenderDisplay (_isTrue);
        _teleportEffect.Play ();
    }
    // --------------------------------------------------------------------
    private void Emit_RenderDisplay (bool _isTrue)
    {
        if (!_playerRaceModel) { return; }
        if (!_raceModelRenderMod) { return; }
        // FindRenders is called on the render modifier before every layer switch.
        _raceModelRenderMod.FindRenders ();

        if (!_isTrue){
            // GetComponentsInChildren includes the container itself, so the container and every
            // descendant move to the "Cull Object Render" layer; hiding relies on cameras leaving
            // that layer out.
            foreach (Transform _tChild in _raceModelContainer.gameObject.GetComponentsInChildren <Transform> ()) {
                _tChild.gameObject.layer = LayerMask.NameToLayer ("Cull Object Render");
            }
        }
        else{
            foreach (Transform _tChild in _raceModelContainer.gameObject.GetComponentsInChildren <Transform> ()) {
                // Showing puts every object back on "Default", so any other layer a child had
                // before is not restored.
                _tChild.gameObject.layer = LayerMask.NameToLayer ("Default");
            }
        }
    }
    #endregion
}
