using Mirror;

public partial class PlayerStats
{
	/// <summary>
	/// Keeps _playerAttributes in step with _syncAttributes. Entries are changed in place, so rows
	/// holding an AttributeData keep showing its current value.
	/// </summary>
	void OnAttributesUpdated(SyncList<AttributeStruct>.Operation _op, int _index, AttributeStruct _oldItem, AttributeStruct _newItem)
	{
		switch(_op)
		{
			case SyncList<AttributeStruct>.Operation.OP_ADD:
			case SyncList<AttributeStruct>.Operation.OP_INSERT:
				_playerAttributes.Insert(_index, new AttributeData());
				break;
			case SyncList<AttributeStruct>.Operation.OP_REMOVEAT:
				_playerAttributes.RemoveAt(_index);
				return;
			case SyncList<AttributeStruct>.Operation.OP_CLEAR:
				_playerAttributes.Clear();
				return;
		}
		_playerAttributes[_index]._attributeName	= _newItem._attributeName;
		_playerAttributes[_index]._attributeID		= _newItem._attributeID;
		_playerAttributes[_index]._attributeValue	= _newItem._attributeValue;
		// A spent attribute point changes an entry; the server recalculates the stats from it.
		if(_op == SyncList<AttributeStruct>.Operation.OP_SET) Apply_StatCalculations();
	}
}
