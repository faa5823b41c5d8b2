/*
 * Handles skill casting for a player. The local player's action-bar keys pass a slot index to
 * Init_Ability, which checks the slot and the global cooldown on the client, then asks the server
 * through Cmd_InitAbility to start that loadout skill on the player's StatusEntity. Update runs in
 * one of two modes: slot selection, where horizontal input steps currentSelectedSlot between 0 and
 * 3, or normal play, where it ticks the cooldown and reads the action-bar keys. The interrupt
 * command tells every client to stop the learning particle effect and clears the cast state on the
 * server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class PlayerCasting : NetworkBehaviour
{
    //local refs
    Player _player = null;
    StatusEntity _pStatus = null;
    PlayerCombat _pCombat = null;
    PlayerMove _pMov = null;

    //base skillset template for abilities
    public ScriptableSkill[] _skillLoadout = new ScriptableSkill[4];

    [SerializeField] ParticleSystem learningEffect = null;
    /// <summary>
    /// Update forces this back to 0 whenever isCasting is false.
    /// </summary>
    float castTimer = 0f;
    public ScriptableSkill _setSkill = null;
    public bool isCasting = false;

    [Header("Ability Apply Params")]

    public int currentSelectedSlot = 0;
    public bool selectingSlot = false;
    bool inputBuffer = false;

    //short global cooldown
    [Header("Ability Global Cooldown")]
    public float globalCooldown = 0.25f;
    public float cooldownTimer = 0f;
    public bool underGlobalCooldown = false;

    //-------------------------------------------------------------
    void Awake()
    {
        _player = GetComponent<Player>();
        _pStatus = GetComponent<StatusEntity>();
        _pCombat = GetComponent<PlayerCombat>();
        _pMov = GetComponent<PlayerMove>();
    }
    /// <summary>
    /// FUNCTION SECTION
    /// </summary>

    void Handle_SelectSlotControl()
    {
        float axisInput = InputControlManager.current.horiz_input;

        // Each step starts AbilitySelection, which blocks further steps for 0.15 seconds. Holding
        // the axis therefore moves one slot per 0.15 seconds instead of one per frame.
        if (!inputBuffer)
        {
            if (axisInput < 0)
            {
                // Stepping is clamped to slots 0 to 3, but the coroutine still starts at either
                // end.
                if (currentSelectedSlot > 0) currentSelectedSlot--;
                StartCoroutine(AbilitySelection());
            }


            if (axisInput > 0)
            {
                if (currentSelectedSlot < 3) currentSelectedSlot++;
                StartCoroutine(AbilitySelection());
            }
        }

        // Jump or attack confirms the selection through Apply_AbilityOverride, which resets the
        // slot to 0 and leaves selection mode.
        if (Input.GetKeyDown(InputControlManager.current.jump)
            || Input.GetKeyDown(InputControlManager.current.attack))
            Apply_AbilityOverride(currentSelectedSlot);


    }

    void Apply_AbilityOverride(int index)
    {
        currentSelectedSlot = 0;
        selectingSlot = false;
    }

    IEnumerator AbilitySelection()
    {
        inputBuffer = true;
        yield return new WaitForSeconds(0.15f);
        inputBuffer = false;
    }

    public void Handle_AbilityControl()
    {
        // Only the local player reads the action-bar keys; other players' copies cast from their own client.
        if (!isLocalPlayer) return;

        if (_player._currentGameCondition != GameCondition.In_Game) return;

        if (selectingSlot) return;

        // Action-bar keys are read only with mouse axis input or when the gamepad action bar is
        // enabled.
        if (InputControlManager.current.axisType != AnalogAxisType.Axis_Mouse
            && !InputControlManager.current.isGamePad_Actionbar) return;

        if (Input.GetKeyDown(InputControlManager.current.actionBar_0))
            Init_Ability(0);

        if (Input.GetKeyDown(InputControlManager.current.actionBar_1))
            Init_Ability(1);

        if (Input.GetKeyDown(InputControlManager.current.actionBar_2))
            Init_Ability(2);

        if (Input.GetKeyDown(InputControlManager.current.actionBar_3))
            Init_Ability(3);

        if (Input.GetKeyDown(InputControlManager.current.actionBar_4))
            Init_Ability(4);

        if (Input.GetKeyDown(InputControlManager.current.actionBar_5))
            Init_Ability(5);
    }

    #region INITIALIZE_ABILITY_SECTION

    [Client]
    void Init_Ability(int _index)
    {
        if (!NetworkClient.active) return;

        // _index reaches 5, so the loadout holds one entry per action-bar key (six).
        if (_skillLoadout[_index] == null)
        {
            ErrorPromptTextManager.current.Init_ErrorPrompt("No Skill");
            return; 
        }

        if (underGlobalCooldown)
        {
            ErrorPromptTextManager.current.Init_ErrorPrompt("On Cooldown");
            return;
        }

        // isCasting is set here on the client copy; Cast_Ability sets it on the server copy.
        isCasting = true;

        Cmd_InitAbility(_index);

        //initial ability casting countdown: the global cooldown.
        cooldownTimer = globalCooldown;
        // The flag is set at once rather than left for Update, so any other action-bar key pressed
        // in the same frame is rejected as on cooldown. Example: with a 0.25 second cooldown,
        // Update counts down by frame time, about 15 frames at 60 fps.
        underGlobalCooldown = true;
    }

    #endregion

    #region INIT_CMD_CASTING_COMPONENTS

    /// <summary>
    /// Runs on the server for this player's object, and the skill's Init_Ability receives this
    /// player's StatusEntity.
    /// </summary>
    [Command]
    public void Cmd_InitAbility(int abilityIndex)
    {
        Rpc_DisplayCastChannelEffect(abilityIndex, true);
        _skillLoadout[abilityIndex].Init_Ability(_pStatus);

        StopCoroutine("EndCast_UnHideWeapon");
    }

    [ClientRpc]
    void Rpc_DisplayCastChannelEffect(int abilityIndex, bool isTrue)
    {

    }

    #endregion

    #region INTERRUPT_CMD_CASTING_COMPONENTS

    [Command]
    void Cmd_DisplayCastInterruptEffect() 
    {
        Rpc_DisplayCastInterruptEffect();
    }

    [ClientRpc]
    void Rpc_DisplayCastInterruptEffect()
    {
        // Each client stops the learning effect only if it is playing.
        if (learningEffect.isPlaying)
        {
            learningEffect.Stop();
        }
    }

    #endregion

    #region SERVER_CASTING_COMPONENTS

    /// <summary>
    /// Records the skill, soft-locks movement if the skill channels with movement locked, and marks
    /// the server copy as casting.
    /// </summary>
    [Server]
    public void Cast_Ability(ScriptableSkill ability)
    {
        if (!NetworkServer.active) return;

        _setSkill = ability;

        if (_setSkill.lockMovementWhileChanneling)
        {
            _pMov._movementLockType = MovementLockType.Soft_lock;
        }

        isCasting = true;
    }
    #endregion

    //UPDATE_SECTION
    void Update()
    {

        // Outside selection mode, the cooldown, the key reading and the effect logic all run. In
        // selection mode none of them run, so the cooldown timer pauses.
        if (selectingSlot)
        {
            if (isLocalPlayer) Handle_SelectSlotControl();
            
        }
        else
        {
            // globalCooldown is overwritten from GameManager every frame, so the serialized value
            // matters only until the first Update.
            if (!isCasting) castTimer = 0;

            //-------------------------------------------------
            globalCooldown = GameManager._current._statLogics._skillGlobalCooldown;
            //-------------------------------------------------

            underGlobalCooldown = (cooldownTimer > 0) ? true : false;

            if (underGlobalCooldown)
            {
                if (cooldownTimer > 0) cooldownTimer -= Time.deltaTime;

                // The timer is clamped at zero, so underGlobalCooldown turns false on the next
                // frame.
                if (cooldownTimer <= 0) cooldownTimer = 0;
            }

            Handle_AbilityControl();

            Handle_EffectLogic();
        }
    }


    #region INTERRUPT_CASTING_COMPONENT

    /// <summary>
    /// The server stops the effect on all clients, ends the channel, then clears isCasting and
    /// castTimer on its own copy.
    /// </summary>
    [Command]
    void Cmd_InitCastInterrupt()
    {
        Rpc_DisplayCastInterruptEffect();

        Server_EndCastChannel(false);
        isCasting = false;
        castTimer = 0;
    }

    /// <summary>
    /// The isSuccessful argument is not read; both outcomes send the same RPC.
    /// </summary>
    [Server]
    void Server_EndCastChannel(bool isSuccessful)
    {
        if (!NetworkServer.active) return;


        //for some reason we need to pass 0 & false with enable but visible var from commander on local client to properly disbable FX
        Rpc_DisplayCastChannelEffect(0, false);
    }

    #endregion

    /// <summary>
    /// Returns at once unless casting, and runs only outside selection mode.
    /// </summary>
    void Handle_EffectLogic()
    {
        if (!isCasting) return;
    }
}
