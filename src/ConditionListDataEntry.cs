/*
 * Draws one status condition cell, refreshing its icon and remaining time from its ConditionData
 * after all Update calls of the frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConditionListDataEntry : MonoBehaviour
{
    [Header("Condition Cell ListData")]
    public ConditionData _conditionData;

    [SerializeField] Image _conditionIcon = null;
    [SerializeField] Text _conditionDurationCounter = null;

    private void LateUpdate()
    {
        Handle_ConditionData();
    }

    private void Handle_ConditionData()
    {
        // Cells with no condition assigned are left as they are.
        if (!_conditionData._scriptableCondition)
            return;

        // A Unity object converts to true only when assigned, so the icon hides for conditions
        // with no sprite.
        _conditionIcon.enabled = _conditionData._scriptableCondition._conditionIcon;

        if (_conditionData._scriptableCondition._conditionIcon)
            _conditionIcon.sprite = _conditionData._scriptableCondition._conditionIcon;

        if (_conditionData._scriptableCondition._isPermanent)
        {
            _conditionDurationCounter.enabled = false;
        }
        else
        {
            _conditionDurationCounter.enabled = true;
            // Mathf.RoundToInt rounds halves to even: 3.6 shows 4, 2.5 shows 2.
            int _duration = Mathf.RoundToInt(_conditionData._currentDuration);
            _conditionDurationCounter.text = string.Format("{0}", _duration);
        }
    }
}
