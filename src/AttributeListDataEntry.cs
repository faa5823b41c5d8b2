/*
 * Drives one attribute row in the stats list. Apply_AttributeData sets its name and icon once,
 * then each frame the row refreshes its value and decides whether the add-point button is usable.
 * Pressing the button starts a repeating Apply_AttributePoint that sends one point per tick until
 * points run out, the player leaves the UI, the button turns unusable or the mouse is released.
 * Apply_AttributeData must run before the row updates, because the input check reads _gm and only
 * that method assigns it.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class AttributeListDataEntry : ListDataEntry
{
    private GameManager _gm;
    private PlayerStats _pStats;

    [SerializeField] Image _attributeIcon = null;
    [SerializeField] Text _attributeValueText = null;
    [SerializeField] Animator _attributeAnimator = null;

    [Header("Stats Cell ListData")]
    public AttributeData _statAttributeData;

    /// <summary>
    /// Cap recomputed on every check; the attribute may rise only while below it.
    /// </summary>
    private int _attributeInputThreshold;
    [SerializeField] Button _attributeButton_singlePoint;


    private void Update()
    {
        Handle_AttributeData();
    }

    public void Apply_AttributeData()
    {
        _gm = GameManager._current;

        _dataNameText.text = _statAttributeData._attributeName;
        _attributeIcon.sprite = _gm._statLogics._statAttributes[_dataID]._attributeIcon;
    }

    private void Handle_AttributeData()
    {
        if (!GameManager._current)
            return;

        if (!Player._mainPlayer)
            return;

        if (_pStats == null)
            _pStats = Player._mainPlayer.GetComponent<PlayerStats>();


        // Rows not yet filled in skip the value text and button logic.
        if (_statAttributeData._attributeName == string.Empty)
            return;

        _attributeValueText.text = string.Format("{0}", _statAttributeData._attributeValue);

        Handle_AttributeButtonState();
    }

    //This will only be called once and repeat if the user holds down the mouseButton and the _input is still valid
    public void Init_ApplyAttributePoint()
    {
        PlayerStats pStats = Player._mainPlayer.GetComponent<PlayerStats>();

        if (pStats._currentAttributePoints <= 0)
            return;

        if (IsInvoking("Apply_AttributePoint"))
            return;

        // The first point is applied at once, then one every 0.16 seconds while held.
        InvokeRepeating(nameof(Apply_AttributePoint), 0.0f, 0.16f);
    }

    private void Apply_AttributePoint()
    {
        PlayerStats pStats = Player._mainPlayer.GetComponent<PlayerStats>();

        // The repeat cancels itself when points are spent or the player has left the UI.
        if (pStats._currentAttributePoints <= 0 || !Player._mainPlayer._inUI)
        {
            CancelInvoke(nameof(Apply_AttributePoint));
            return;
        }

        pStats.Cmd_ApplyAttributePoint(_dataID);
        _attributeAnimator.CrossFade("_applyAttributeAnim", 0.0f);
    }

    public void Cancel_AttributePointInput()
    {
        if (IsInvoking("Apply_AttributePoint"))
            CancelInvoke(nameof(Apply_AttributePoint));
    }

    private void Handle_AttributeButtonState()
    {
        _attributeButton_singlePoint.interactable = Handle_AttributeInput();

        if (!Handle_AttributeInput())
        {
            if (IsInvoking("Apply_AttributePoint"))
                CancelInvoke(nameof(Apply_AttributePoint));
        }

        // Releasing the left mouse button ends a held press even if more points are allowed.
        if (IsInvoking("Apply_AttributePoint") && !Input.GetMouseButton(0))
            CancelInvoke(nameof(Apply_AttributePoint));   
    }

    private bool Handle_AttributeInput()
    {
        //Allow new attribute value if... or deny if...
        _attributeInputThreshold = _gm._statLogics._inputAttributesEachLevel * _pStats._currentLevel/2;
        
        int setAttributeTotal = 0;
        for (int i = 0; i < _pStats._playerAttributes.Count; i++)
        {
            if (_pStats._playerAttributes[i] != _statAttributeData)
                setAttributeTotal = setAttributeTotal + _pStats._playerAttributes[i]._attributeValue;
        }

        // All three must hold: under the level cap, at most 3 above the sum of every other
        // attribute, and at least one unspent point; with others totalling 4, a value of 7 may
        // still take a point.
        if (_statAttributeData._attributeValue < _attributeInputThreshold && _statAttributeData._attributeValue <= setAttributeTotal + 3 && _pStats._currentAttributePoints > 0)
            return true;
        else
            return false;
    }
}
