/*
 * Drives the six-slot action bar HUD for the local main player each frame. Nothing runs until
 * Player._mainPlayer exists. After that, each frame re-fetches the player and its PlayerCasting,
 * hides the cast bar, relabels hotkeys and shrinks a slot when its key is pressed, and eases the
 * shared cooldown overlay. The four slot arrays are indexed in parallel by slot number 0–5, so
 * each needs six entries.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActionBarManager : MonoBehaviour
{
    /// <summary>
    /// Reassigned every Update from Player._mainPlayer, so a change of main player is picked up on
    /// the next frame.
    /// </summary>
    Player _player = null;
    /// <summary>
    /// Handle_GlobalCoolDownDisplay reads cooldown values from this each frame, so it must be set
    /// before that call in Update.
    /// </summary>
    PlayerCasting _pCast = null;

    [Header("Actionbar Manager")]
    [SerializeField] RectTransform[] _actionSlotTransforms = new RectTransform[6];
    /// <summary>
    /// An icon's colour doubles as the empty-slot flag: OnActionkeyPress treats pure white as "no
    /// skill".
    /// </summary>
    [SerializeField] Image[] _skillIcons = new Image[6];
    [SerializeField] Text[] _actionSlotHotkeys = new Text[6];
    [SerializeField] Image[] _skillCoolDowns = new Image[6];

    [Header("Cast Bar Params")]
    [SerializeField] GameObject _castBarObject = null;
    [SerializeField] Image _castBarImage = null;
    [SerializeField] Text _castBarTag = null;

    float castBarFill;
    float castBarMaxFill;
    /// <summary>
    /// Smoothed cooldown fraction shown on every overlay image; it is set back to 1 whenever no
    /// global cooldown is active.
    /// </summary>
    float _globalCoolDownFillAmount;

    private void Update()
    {
        // Uses Unity's object-to-bool check, so this also returns when the main player has been
        // destroyed.
        if (Player._mainPlayer == false)
        { 
            return; 
        }

        _player = Player._mainPlayer;
        _pCast = _player.GetComponent<PlayerCasting>();

        Handle_CastBar();
        Handle_ActionkeyPressControl();
        Handle_GlobalCoolDownDisplay();
    }

    void Handle_ActionkeyPressControl() // Control UI on keypress
    {
        // Labels and key presses are handled only in mouse axis mode, or in other axis modes when
        // the gamepad action-bar flag is on.
        if (InputControlManager.current.axisType != AnalogAxisType.Axis_Mouse)
        {
            if (!InputControlManager.current.isGamePad_Actionbar)
            {
                return;
            }
        }

        // KeyCode.ToString yields enum names such as "Alpha3"; the loop below shortens the top-row
        // digit names to single digits.
        _actionSlotHotkeys[0].text = InputControlManager.current.actionBar_0.ToString();
        _actionSlotHotkeys[1].text = InputControlManager.current.actionBar_1.ToString();
        _actionSlotHotkeys[2].text = InputControlManager.current.actionBar_2.ToString();
        _actionSlotHotkeys[3].text = InputControlManager.current.actionBar_3.ToString();
        _actionSlotHotkeys[4].text = InputControlManager.current.actionBar_4.ToString();
        _actionSlotHotkeys[5].text = InputControlManager.current.actionBar_5.ToString();

        for (int i = 0; i < _actionSlotHotkeys.Length; i++)
        {
            // Example: if actionBar_2 is bound to Alpha3, slot 2 first reads "Alpha3" and then
            // "3". Any other key name stays as ToString returned it.
            if (_actionSlotHotkeys[i].text == "Alpha1")
            {
                _actionSlotHotkeys[i].text = "1";
            }
            if (_actionSlotHotkeys[i].text == "Alpha2")
            {
                _actionSlotHotkeys[i].text = "2";
            }
            if (_actionSlotHotkeys[i].text == "Alpha3")
            {
                _actionSlotHotkeys[i].text = "3";
            }
            if (_actionSlotHotkeys[i].text == "Alpha4")
            {
                _actionSlotHotkeys[i].text = "4";
            }
            if (_actionSlotHotkeys[i].text == "Alpha5")
            {
                _actionSlotHotkeys[i].text = "5";
            }
            if (_actionSlotHotkeys[i].text == "Alpha6")
            {
                _actionSlotHotkeys[i].text = "6";
            }
            if (_actionSlotHotkeys[i].text == "Alpha7")
            {
                _actionSlotHotkeys[i].text = "7";
            }
            if (_actionSlotHotkeys[i].text == "Alpha8")
            {
                _actionSlotHotkeys[i].text = "8";
            }
            if (_actionSlotHotkeys[i].text == "Alpha9")
            {
                _actionSlotHotkeys[i].text = "9";
            }
            if (_actionSlotHotkeys[i].text == "Alpha0")
            {
                _actionSlotHotkeys[i].text = "0";
            }
        }

        // Actionbar Key Control
        if (Input.GetKeyDown(InputControlManager.current.actionBar_0)) OnActionkeyPress(0);
        // GetKeyDown is true only on the frame the key goes down, so holding the key triggers
        // OnActionkeyPress once.
        if (Input.GetKeyDown(InputControlManager.current.actionBar_1)) OnActionkeyPress(1);
        if (Input.GetKeyDown(InputControlManager.current.actionBar_2)) OnActionkeyPress(2);
        if (Input.GetKeyDown(InputControlManager.current.actionBar_3)) OnActionkeyPress(3);
        if (Input.GetKeyDown(InputControlManager.current.actionBar_4)) OnActionkeyPress(4);
        if (Input.GetKeyDown(InputControlManager.current.actionBar_5)) OnActionkeyPress(5);
    }

    /// <summary>
    /// Shrinks the pressed slot to 0.75 when it has no icon and to 0.95 when it has one; index must
    /// be 0–5.
    /// </summary>
    void OnActionkeyPress(int index)
    {
        if (_skillIcons[index].color == Color.white) // In the event no skill icon exists
        {
            _actionSlotTransforms[index].localScale = new Vector2(0.75f, 0.75f);
        }
        else // When a skill icon exists
        {
            _actionSlotTransforms[index].localScale = new Vector2(0.95f, 0.95f);
        }
    }

    void Handle_GlobalCoolDownDisplay()
    {
        // Moves the shown fraction 20% toward cooldownTimer / globalCooldown each frame. Example:
        // shown 1.0, target 0.5 gives 1.0 + (0.5 − 1.0) × 0.2 = 0.9. globalCooldown must be
        // nonzero for a finite target.
        _globalCoolDownFillAmount += ((_pCast.cooldownTimer / _pCast.globalCooldown) - _globalCoolDownFillAmount) * 0.2f;

        foreach (Image image in _skillCoolDowns) if (image != null)
        {
            if (_pCast.underGlobalCooldown)
            {
                image.fillAmount = _globalCoolDownFillAmount;
                image.enabled = true;
            }
            else
            {
                // The reset to 1 happens inside the loop, so it occurs only when at least one
                // overlay image is non-null. The next cooldown then eases down from full.
                _globalCoolDownFillAmount = 1;
                image.enabled = false;
            }
        }
    }

    void Handle_CastBar()
    {
        // Runs every frame, so the cast bar object stays inactive whatever else activates it.
        _castBarObject.SetActive(false);
    }
}
