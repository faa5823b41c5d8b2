/*
 * Runs the local player's lexicon panel. Outside UI and chat, Update shows the held text and
 * toggles the window with R. Apply_LexiconInfo replaces the text and pops the icon, which shrinks
 * again after 1.25 seconds.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLexicon : NetworkBehaviour
{
    [Header("Player Lexicon")]
    public Collider _lexiconCollider = null;
    string _lexiconHeldString = "Universal Lexicon";
    [SerializeField] Text _lexiconTextField = null;
    [SerializeField] GameObject _lexiconWindowObject = null;
    [SerializeField] GameObject _lexiconIcoObject = null;

    Player _mainPlayer;

    /// <summary>
    /// Every instance starts with the window hidden, not only the local player's.
    /// </summary>
    void Awake()
    {
        _lexiconWindowObject.SetActive(false);
    }

    public override void OnStartLocalPlayer()
    {
        _mainPlayer = GetComponent<Player>();
    }

    void Update()
    {
        // _mainPlayer is set only in OnStartLocalPlayer, so this guard also keeps the lookups
        // below from reading null.
        if (!isLocalPlayer) { return; }
        // While buffering, the text resets to its default and the icon hides; the text field
        // itself refreshes only once buffering ends.
        if (_mainPlayer._bufferingStatus)
        {
            _lexiconHeldString = "Universal Lexicon";
            _lexiconIcoObject.SetActive(false);
            return;
        }

        if (_mainPlayer._inUI || _mainPlayer._inChat)
        {
            _lexiconIcoObject.SetActive(false);
        }
        else
        {
            _lexiconTextField.text = _lexiconHeldString;
            if (Input.GetKeyDown(KeyCode.R))
            {
                if (!_lexiconWindowObject.activeInHierarchy)
                {
                    _lexiconWindowObject.SetActive(true);
                }
                else
                {
                    _lexiconWindowObject.SetActive(false);
                }
            }
        }
    }

    public void Apply_LexiconInfo(string _stringInfo)
    {
        if (!isLocalPlayer) { return; }
        _lexiconHeldString = _stringInfo;
        _lexiconIcoObject.SetActive(true);
        _lexiconIcoObject.GetComponent<LerpScale>().setScale = Vector3.one * 3.5f;

        // Cancelling first restarts the 1.25-second timer, so repeated calls keep the icon large
        // until the last timer expires.
        if (IsInvoking("ResetLexiconIcon"))
        {
            CancelInvoke("ResetLexiconIcon");
        }
        Invoke("ResetLexiconIcon", 1.25f);
    }

    void ResetLexiconIcon()
    {
        _lexiconIcoObject.GetComponent<LerpScale>().setScale = Vector3.zero;
    }
}
