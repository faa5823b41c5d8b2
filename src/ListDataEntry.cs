/*
 * Base for list cells, holding the shared name text, list index and highlight flag used by
 * subclasses and the prompt window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class ListDataEntry : MonoBehaviour
{
    [Header("List Data Entry")]
    public Text _dataNameText = null;
    public int _dataID = 0;

    public bool _isHighlighted = false;

    public void InGameUICells_InitPrompt() => TabMenu._current.EnableCellPromptWindow(_dataID);
    public void ListEntry_isHighlighted(bool isTrue) => _isHighlighted = isTrue;
}
