/*
 * Mirrors the server's synced list of condition names into _appliedConditions, one ConditionData
 * at the same index as each name. Inserting looks the name up in GameManager, starts the
 * condition's effect and, for the local player, adds a HUD entry; removing first finds that HUD
 * entry by its ConditionData and destroys it, then drops the data.
 */
using Mirror;

public partial class StatusEntity
{
    /// <summary>
    /// Keeps _appliedConditions in step with _syncConditions, which holds condition names.
    /// </summary>
    void OnConditionsUpdated(SyncList<string>.Operation _op, int _index, string _oldItem, string _newItem)
    {
        switch (_op)
        {
            case SyncList<string>.Operation.OP_ADD:
            case SyncList<string>.Operation.OP_INSERT:
                Insert_AppliedCondition(_index, _newItem);
                break;
            // A changed name is a removal then an insert, so even the same name restarts at full
            // duration and runs its effect setup again.
            case SyncList<string>.Operation.OP_SET:
                Remove_AppliedCondition(_index);
                Insert_AppliedCondition(_index, _newItem);
                break;
            case SyncList<string>.Operation.OP_REMOVEAT:
                Remove_AppliedCondition(_index);
                break;
            case SyncList<string>.Operation.OP_CLEAR:
                // Runs from the end so each RemoveAt leaves the lower indices in place.
                for (int i = _appliedConditions.Count - 1; i >= 0; i--)
                    Remove_AppliedCondition(i);
                break;
        }
    }

    // A new condition runs at its full duration and applies its effect once; the local player
    // also gets its HUD icon.
    void Insert_AppliedCondition(int _index, string _conditionName)
    {
        ScriptableCondition _scriptableCondition = GameManager._current.LocateCondition(_conditionName);
        ConditionData _conditionData = new ConditionData
        {
            _scriptableCondition = _scriptableCondition,
            _currentDuration = _scriptableCondition._duration
        };
        _appliedConditions.Insert(_index, _conditionData);
        _scriptableCondition.Init_ConditionEffect(this);

        if (isLocalPlayer) InGameUI._current.Add_ConditionListEntry(_conditionData);
    }

    void Remove_AppliedCondition(int _index)
    {
        if (isLocalPlayer)
        {
            // The entry is matched to the very ConditionData object made in
            // Insert_AppliedCondition, so this lookup must run before the RemoveAt below.
            ConditionListDataEntry _entry = InGameUI._current._conditionDataEntires.Find(_e => _e._conditionData == _appliedConditions[_index]);
            InGameUI._current._conditionDataEntires.Remove(_entry);
            Destroy(_entry.gameObject);
        }
        _appliedConditions.RemoveAt(_index);
    }
}
