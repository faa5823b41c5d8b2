/*
 * Runs the main in-game HUD. Awake sets a singleton and destroys any duplicate. Each frame sets
 * the canvas alpha, then either looks for the main player or refreshes the readouts. Before a
 * player is found, every readout is reset to placeholders. Afterwards, name, level, health, mana,
 * experience, currency and map card come from PlayerStats, StatusEntity and PlayerInventory.
 * Readouts wait 1.45 s after the player is found before showing. Currency counts toward the real
 * amount one unit per repeating tick.
 */
using Mirror;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour
{
    PlayerInventory _pInventory;
    PlayerStats _pStats;
    StatusEntity _playerStatus;

    public static InGameUI _current
    {
        get;
        private set;
    }

    void Awake()
    {
        // The first instance claims the static slot; any later instance destroys its own
        // GameObject.
        if (_current == null)
        {
            _current = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    [SerializeField] Text fpsCounter = null;
    [SerializeField] TMP_ColorGradient[] _zoneTypeGradients;

    [Header("In-Game UI Parameters")] // Display In-Game UI Parameters
    [SerializeField] CanvasGroup _baseCanvasGroup = null;

    /// <summary>
    /// Read at the start of the next Update to set the canvas alpha to 1 or 0.
    /// </summary>
    bool _displayUI = false;
    Player _mainPlayer = null;
    /// <summary>
    /// Blocks Handle_InGameUI until Init_DisableInfoBuffer clears it 1.45 s after the player is
    /// found.
    /// </summary>
    bool _bufferPlayerInfo = true;

    [Header("Subscene Name Card")]
    [SerializeField] TextMeshProUGUI _text_sceneCardName = null;
    [HideInInspector] public MapInstance _setInstance = null;

    [Header("Context Prompt")]
    [SerializeField] MenuElement _contextPromptElement = null;
    [SerializeField] Text _contextPromptText = null;
    [SerializeField] Text _interactKeyText = null;

    [Header("Player Info Cell")]
    [SerializeField] Text _text_mainPlayerNickname = null;
    [SerializeField] Text _text_mainPayerClassInfo = null;

    [Header("Player Stats Cell")]
    [SerializeField] Text _text_currentHealthCounter = null;
    [SerializeField] Text _text_maxHealthCounter = null;
    [SerializeField] Text _text_currentManaCounter = null;
    [SerializeField] Text _text_maxManaCounter = null;
    [SerializeField] Text _text_experienceCounter = null;
    [SerializeField] Image _barFill_health;
    [SerializeField] Image _barFill_mana;
    [SerializeField] Image _barFill_experience;
    float _healthFillAmount;
    float _manaFillAmount;
    float _expFillAmount;

    [Header("Buffs / Conditions Cell")]
    [SerializeField] GameObject _conditionIconPrefab = null;
    [SerializeField] Transform _conditionIconContent = null;

    /// <summary>
    /// Data Storage for ALL Condition Icons:
    /// Call 'Add_ConditionListEntry' to add a new entry
    /// </summary>
    public List<ConditionListDataEntry> _conditionDataEntires = new List<ConditionListDataEntry>();

    [Header("Bag Stats Cell")]
    [SerializeField] Text _text_CurrencyNameTag = null;
    [SerializeField] Text _text_currencyCounter = null;
    [SerializeField] float _currencyTallySpeed = 0.085f;
    /// <summary>
    /// The shown currency value, stepped one unit per CurrencyTally call toward the inventory
    /// amount.
    /// </summary>
    [HideInInspector] public int _currencyTally;

    private void Update_FpsCounter()
    {
        // Unscaled delta ignores timeScale; a 0.02 s frame gives 50.
        float current = 1 / Time.unscaledDeltaTime;
        current = Mathf.RoundToInt(current);
        fpsCounter.text = string.Format("FPS: {0}", current);
    }

    private void Update()
    {
        if (_displayUI)
        {
            _baseCanvasGroup.alpha = 1;
        }
        else
        {
            _baseCanvasGroup.alpha = 0;
        }

        // Unity's bool check treats a destroyed player as missing, so the reset branch runs every
        // frame until a player exists.
        if (_mainPlayer == false)
        {
            RefreshParams_LocatePlayer();
        }
        else
        {
            Handle_InGameUI();
            Update_FpsCounter();
        }
    }

    private void OnDisable()
    {
        _displayUI = false;
        _baseCanvasGroup.alpha = 0f;
    }

    void RefreshParams_LocatePlayer() // Refresh UI Params when getting in/out of character
    {
        _text_mainPlayerNickname.text = "-";
        _text_mainPayerClassInfo.text = "-";
        _text_currentHealthCounter.text = "- / -";
        _text_currentManaCounter.text = "- / -";
        _text_experienceCounter.text = "- / -";
        _barFill_health.fillAmount = 0;
        _barFill_mana.fillAmount = 0;
        _barFill_experience.fillAmount = 0;
        _text_CurrencyNameTag.text = string.Empty;
        _text_currencyCounter.text = "0";
        _currencyTally = 0;
        _displayUI = false;
        _bufferPlayerInfo = true;

        // Stops the tally so it does not keep running without a player; Handle_InGameUI restarts
        // it once the buffer clears.
        if (IsInvoking("CurrencyTally"))
        {
            CancelInvoke("CurrencyTally");
        }

        // Once found, the components are cached, and the next Update takes the other branch.
        if(Player._mainPlayer != false) // Locate Main Player Params
        {
            _mainPlayer = Player._mainPlayer;
            _pInventory = _mainPlayer.GetComponent<PlayerInventory>();
            _pStats = _mainPlayer.GetComponent<PlayerStats>();
            _playerStatus = _mainPlayer.GetComponent<StatusEntity>();
            Invoke("Init_DisableInfoBuffer", 1.45f);
        }
    }

    void Init_DisableInfoBuffer() => _bufferPlayerInfo = false;

    void Handle_InGameUI()
    {
        if (GameManager._current == false)
        {
            return;
        }

        if (_bufferPlayerInfo)
        {
            return;
        }

        // During loading the canvas is hidden, but the values below are still refreshed.
        if(LoadSceneManager._current._isLoadingScreen) // Should not display when in-Loading Screen
        {
            _displayUI = false;
        }
        else
        {
            _displayUI = true;
        }

        GameManager _gm = GameManager._current;
        StatStruct _pStatStruct = _pStats._statStruct;

        _text_mainPlayerNickname.text = _mainPlayer._nickname;
        string className;

        // A player with no base class is shown with the configured empty class name.
        if (_pStats._baseClass == false)
        {
            className = string.Format("Lv. {0} {1}", _pStats._currentLevel, _gm._statLogics._emptyClassName);
        }
        else
        {
            className = string.Format("Lv. {0} {1}", _pStats._currentLevel, _pStats._baseClass._baseClassName);
        }

        _text_mainPayerClassInfo.text = className;

        int _currentHealth = _playerStatus._currentHealth;
        // The clamp only affects the text; the bar fill below uses the raw, possibly negative,
        // health.
        if (_playerStatus._currentHealth < 0)
        {
            _currentHealth = 0;
        }

        _text_currentHealthCounter.text = string.Format("{0}", _currentHealth);
        _text_maxHealthCounter.text = string.Format("{0}", _pStatStruct._maxHealth);
        // Eases the fill 20% toward the health fraction. Example: fill 0.5 with 80/100 health
        // gives 0.5 + (0.8 − 0.5) × 0.2 = 0.56. A 0/0 fraction yields NaN, which resets the fill
        // to 0.
        _healthFillAmount += ((float)_playerStatus._currentHealth / (float)_pStatStruct._maxHealth - _healthFillAmount) * 0.20f;
        if(float.IsNaN(_healthFillAmount))
        {
            _healthFillAmount = 0f;
        }
        _barFill_health.fillAmount = _healthFillAmount;

        int _currentMana = _playerStatus._currentMana;
        if (_playerStatus._currentMana < 0)
        {
            _currentMana = 0;
        }
        _text_currentManaCounter.text = string.Format("{0}", _currentMana);
        _text_maxManaCounter.text = string.Format("{0}", _pStatStruct._maxMana);
        // Same 20% easing as health, with the same NaN reset when both mana values are zero.
        _manaFillAmount += ((float)_playerStatus._currentMana / (float)_pStatStruct._maxMana - _manaFillAmount) * 0.20f;
        if (float.IsNaN(_manaFillAmount))
        {
            _manaFillAmount = 0f;
        }
        _barFill_mana.fillAmount = _manaFillAmount;

        if (_pStats._currentLevel < _gm._statLogics._maxMainLevel)
        {
            // Example: 250 of 1000 experience shows "250 (25.00%)".
            float expPercent = (float)_pStats._currentExp / _pStatStruct._maxExp * 100;
            _text_experienceCounter.text = string.Format("{0} ({1}%)", _pStats._currentExp, expPercent.ToString("F2"));
            _expFillAmount += ((float)_pStats._currentExp / (float)_pStatStruct._maxExp - _expFillAmount) * 0.20f;
            if (float.IsNaN(_expFillAmount))
            {
                _expFillAmount = 0f;
            }
            _barFill_experience.fillAmount = _expFillAmount;
        }
        else
        {
            // At or above the max level, the bar is pinned full with no easing.
            _text_experienceCounter.text = "MAX";
            _barFill_experience.fillAmount = 1f;
        }

        _text_CurrencyNameTag.text = _gm._statLogics._currencyName;
        // Starts the tally only once; it repeats every _currencyTallySpeed seconds until
        // cancelled.
        if(IsInvoking("CurrencyTally") == false)
        {
            InvokeRepeating("CurrencyTally", 0f, _currencyTallySpeed);
        }

        if(_setInstance != null) // PLAYER MAP CARD DISPLAY
        {
            _text_sceneCardName.text = string.Format("{0} ({1})", _setInstance._mapName, _setInstance._zoneType);
            // Casts the zone type to byte to index the gradients, so the array needs an entry for
            // every zone type value used.
            _text_sceneCardName.colorGradientPreset = _zoneTypeGradients[(byte)_setInstance._zoneType];
        }
    }

    /// <summary>
    /// Add a new ConditionDataEntry prefab object:
    /// Create custom ConditionData within object and place script within target 
    /// </summary>
    public void Add_ConditionListEntry(ConditionData _conditionData)
    {
        // SetParent keeps the world position by default, and the icon is then placed at world
        // origin.
        GameObject _conditionIcon = Instantiate(_conditionIconPrefab);
        _conditionIcon.transform.SetParent(_conditionIconContent);
        _conditionIcon.transform.position = Vector3.zero;

        // The prefab must carry a ConditionListDataEntry, or this returns null.
        ConditionListDataEntry _cListDataEntry = _conditionIcon.GetComponent<ConditionListDataEntry>();
        _cListDataEntry._conditionData = _conditionData;
        _conditionDataEntires.Add(_cListDataEntry);
    }

    void CurrencyTally() // Currency text animation handle
    {
        if (Player._mainPlayer == false)
        {
            return;
        }

        PlayerInventory _playerInventory = _mainPlayer.GetComponent<PlayerInventory>();
        // Steps by one per tick. Example: from 0 to 100 at 0.085 s per tick takes about 8.5 s.
        if(_currencyTally < _playerInventory._currentCurrency)
        {
            _currencyTally += 1; // Add Over Time
        }

        if(_currencyTally > _playerInventory._currentCurrency) // Decrease Over Time
        {
            _currencyTally -= 1;
        }

        _text_currencyCounter.text = string.Format("{0}", _currencyTally);
    }

    /// <summary>
    /// Sets the prompt text, opens or closes its MenuElement, and shows the current interact key.
    /// </summary>
    public void ContextPrompt(bool _isOpen, string _promptString)
    {
        _contextPromptText.text = _promptString;
        _contextPromptElement.isEnabled = _isOpen;
        _interactKeyText.text = InputControlManager.current.inputProfile.interactInput;
    }
}
