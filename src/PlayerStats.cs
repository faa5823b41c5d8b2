/*
 * Keeps a networked player's level, experience, skill and attribute points, and the combat stats
 * derived from them, with the server owning every change. On server start the attribute list is
 * built and a stat recalculation is scheduled. GainExp scales incoming experience by the level
 * gap, adds it, and calls OnLevelUp once it reaches _statStruct._maxExp. OnLevelUp grants points,
 * rebuilds stats through Apply_StatCalculations, refills health and mana and notifies clients.
 * Apply_StatCalculations fills _newStatStruct from base values, attribute scriptables, the
 * experience curve and equipment, then sends it to the owning client.
 */
using System;
using Mirror;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class PlayerStats : NetworkBehaviour
{
	/// <summary>
	/// Apply_StatCalculations raises this to 1 when it is zero or negative, so level 0 never
	/// survives a recalculation.
	/// </summary>
	[HeaderAttribute("Player Stats Parameters")]
	[SyncVarAttribute(hook = "OnLevelChange")]
	public int _currentLevel;
	/// <summary>
	/// Holds only the experience earned toward the next level; a level-up subtracts the old _maxExp
	/// from it.
	/// </summary>
	[SyncVarAttribute(hook = "OnExperienceChange")]
	public int _currentExp;
	/// <summary>
	/// Not a SyncVar: the owning client receives it through Target_ApplyStatStruct.
	/// </summary>
	public StatStruct _statStruct;
	/// <summary>
	/// Scratch struct that Apply_StatCalculations and the equipment methods add into before it is
	/// copied to _statStruct.
	/// </summary>
	public StatStruct _newStatStruct;


	[HeaderAttribute("Skill Points")]
	[SyncVarAttribute(hook = "OnSkillPointChange")]
	public int _currentSkillPoints;

	[HeaderAttribute("Attributes")]
	[SyncVarAttribute(hook = "OnAttributePointChange")]
	public int _currentAttributePoints;
	/// <summary>
	/// Filled on the server with one entry per stat attribute, where the list index equals
	/// _attributeID.
	/// </summary>
	public readonly SyncList<AttributeStruct> _syncAttributes = new SyncList<AttributeStruct>();


	[HeaderAttribute("Player Stats Profile")]
	public PlayerStats_Profile _playerStatsProfile;






	// Function Hooks	
	void OnLevelChange(Int32 oldValue, Int32 newValue)
	{
	}
	/// <summary>
	/// Runs on every client when the SyncVar changes, but only the local player's copy spawns the
	/// text, 1.85 units below the player.
	/// </summary>
	void OnExperienceChange(Int32 oldValue, Int32 newValue)
	{
		// A level-up takes max exp off, so only a rise shows as a gain.
		if(isLocalPlayer && newValue > oldValue)
			GameManager._current.Spawn_FloatingText
			(string.Format("+{0} EXP",newValue - oldValue),
			this.transform.position + Vector3.down * 1.850f,3,2.85f);
	}
	void OnAttributePointChange(Int32 oldValue, Int32 newValue)
	{
	}
	void OnSkillPointChange(Int32 oldValue, Int32 newValue)
	{
	}




	// Server Calls
	public override void OnStartServer()
	{
		// The attribute list is filled first so the attribute calculations have one entry per
		// attribute to read.
		base.OnStartServer();
		Init_AttributeListing();
		// Invoke looks the method up by its name string, so renaming Apply_StatCalculations would
		// quietly stop this delayed call.
		Invoke("Apply_StatCalculations",0.65f);
	}
	void Start()
	{
		// Entries synced before Start raise no callback, so the loop replays each one as an add.
		_syncAttributes.Callback += OnAttributesUpdated;
		for (int idx = 0; idx < _syncAttributes.Count; ++idx)
			OnAttributesUpdated(SyncList<AttributeStruct>.Operation.OP_ADD,
				idx,
				new AttributeStruct(),
				_syncAttributes[idx]);
	}
	void Update()
	{
		Handle_RuntimeStats();
	}
	[ServerCallback]
	void Handle_RuntimeStats()
	{
		if(!NetworkServer.active) return;
		// Every PlayerStats instance reads the server machine's keyboard, so on a host one F4
		// press levels up each player.
		if(Input.GetKeyDown(KeyCode.F4))
		{
			OnLevelUp();
		}
		// Checker locals
		int attributePointsPerLevel = GameManager._current._statLogics._attributePointsEachLevel;
		int skillPointsamountPerLevel = GameManager._current._statLogics._skillPointsEachLevel;
		// Exp is kept at zero or above, and each point pool stays between 0 and level times its
		// per-level grant; level 3 with 5 attribute points per level caps at 15.
		if(!(_currentExp > 0))						_currentExp = 0;
		if(_currentAttributePoints > _currentLevel * attributePointsPerLevel)			_currentAttributePoints = _currentLevel * attributePointsPerLevel;
		if(_currentSkillPoints > _currentLevel * skillPointsamountPerLevel)	_currentSkillPoints = _currentLevel * skillPointsamountPerLevel;
		if(_currentAttributePoints < 0)				_currentAttributePoints = 0;
		if(_currentSkillPoints < 0)					_currentSkillPoints = 0;
	}
	/// <summary>
	/// Runs on the server when the owning client asks to spend one attribute point at _index. The
	/// index must fit all three attribute lists and pass Checker_Structure_Attributes. The new
	/// value is the _playerAttributes entry plus one, so 4 becomes 5.
	/// </summary>
	[Command]
	public void Cmd_ApplyAttributePoint(int _index)
	{
		// If we dont got anything to use, return.
		if(!(_currentAttributePoints > 0)) return;
		// Ignore indexes that fall outside our attribute listings.
		if(_index < 0
			|| _index >= GameManager._current._statLogics._statAttributes.Length
			|| _index >= _playerAttributes.Count
			|| _index >= _syncAttributes.Count) return;
		// Store script from attribute inside struct.
		ScriptableStatAttribute	newAttribute = GameManager._current._statLogics._statAttributes[_index];
		// Check our structure & limitation to apply specified attribute points.
		if(!Checker_Structure_Attributes(_index)) return;
		// Make new structure variable temporarily so we can
		// pass structure values with defined attributes.
		int newAttributeValue = _playerAttributes[_index]._attributeValue + 1;
		// Make new attribute structure to apply.
		AttributeStruct newStatAttributeStruct = new AttributeStruct
		{
			_attributeName = newAttribute._attributeName,
			_attributeID = _index,
			_attributeValue = newAttributeValue
		};
		// Update Attribute Point
		_currentAttributePoints = _currentAttributePoints - 1;
		// Writing through the indexer is what sends the change to clients and fires their
		// OnAttributesUpdated.
		_syncAttributes[_index] = newStatAttributeStruct;
	}
	[ServerCallback]
	void Init_AttributeListing()
	{
		if(!NetworkServer.active) return;
		for(int idx = 0; idx < GameManager._current._statLogics._statAttributes.Length; idx++)
		{
			// Each attribute starts at value 1, and its ID is its position in _statAttributes.
			AttributeStruct newStatAttributeStruct = new AttributeStruct
			{
				_attributeName = GameManager._current._statLogics._statAttributes[idx]._attributeName,
				_attributeID = idx,
				_attributeValue = 1
			};
			_syncAttributes.Add(newStatAttributeStruct);
		}
	}
	[ServerCallback]
	public void GainExp(int _expGain, int _passedLevel)
	{
		if(!NetworkServer.active) return;
		// Break out of this method if we are on max level.
		if(_currentLevel >= GameManager._current._statLogics._maxMainLevel) return;		
		// CalcuatePenalty leaves the passed level unchanged, so at most one of penalty or bonus
		// applies.
		int		newExpGain			= _expGain;
		int		newPassedLevel		= _passedLevel;
		string 	logMessage 			= string.Empty;

		// Calculations Penalty
		if(newPassedLevel < _currentLevel)
		{
			CalcuatePenalty(ref newExpGain, ref newPassedLevel);
		}

		// Calculations Bonus
		if(newPassedLevel > _currentLevel)
		{
			CalculateBonus(ref newExpGain, ref newPassedLevel);
		}


		// Update Experience
		_currentExp = _currentExp + newExpGain;
		// Logging Messages.
		if(newExpGain > 0)		logMessage = string.Format("Gained experience. (+{0})", newExpGain);		
		// A gain cut to zero by the penalty sends no chat message.
		if(logMessage != string.Empty) this.GetComponent<ChatBehaviour>().Target_GameLogicMessaage(logMessage);	
		// Check our experience level if it goes over level up.
		if(!(_currentExp >= _statStruct._maxExp)) return;
		// Call Level up and apply remained exp from previous level.
		_currentExp = _currentExp - _statStruct._maxExp;
		// A single call levels up at most once; any remainder still above the new _maxExp waits
		// for the next GainExp.
		OnLevelUp();
	}
	[ServerCallback]
	public void OnLevelUp()
	{
		if(!NetworkServer.active) return;
		// Cancel if current level reached max possible level.
		if(_currentLevel == GameManager._current._statLogics._maxMainLevel) return;
		Player curPlayer = this.GetComponent<Player>();
		StatusEntity statusEntity = this.GetComponent<StatusEntity>();
		// Each level adds the per-level grants to the pools; Handle_RuntimeStats later caps them
		// at level times the grant.
		_currentLevel = _currentLevel + 1;
		int attributePointsUpdate = GameManager._current._statLogics._attributePointsEachLevel;
		int skillPointsUpdate = GameManager._current._statLogics._skillPointsEachLevel;
		_currentAttributePoints = _currentAttributePoints + attributePointsUpdate;
		_currentSkillPoints = _currentSkillPoints + skillPointsUpdate;
		// Apply Stat Values
		Apply_StatCalculations();
		// Apply Player Defaults
		statusEntity._currentHealth = _statStruct._maxHealth;
		statusEntity._currentMana = _statStruct._maxMana;
		
		// Chatss
		ChatBehaviour chat = this.GetComponent<ChatBehaviour>();		
		chat.Target_GameLogicMessaage(string.Format("<color=yellow><b>You are now level {0}!</b></color>", _currentLevel));
		chat.Target_GameLogicMessaage(string.Format("Obtained ATP. (+{0})",attributePointsUpdate));
		chat.Target_GameLogicMessaage(string.Format("Obtained SKP. (+{0})",skillPointsUpdate));
		
		HostConsole._current.New_LogMessage(string.Format("{0} leveled up to {1}.", curPlayer._nickname, _currentLevel));

		// Apply effects
		Rpc_LevelUpEffect();
		Apply_StatCalculations();
	}
	[ClientRpc]
	void Rpc_LevelUpEffect()
	{
		Player curPlayer = this.GetComponent<Player>();
		// Players whose _bufferingStatus is set skip the visual effect.
		if(curPlayer._bufferingStatus) return;
		// Update Level up effects.		
		curPlayer._levelupEffect.gameObject.SetActive(true);
		GameObject lightEffect = curPlayer._levelupEffect.gameObject.GetComponentInChildren<LerpScale>().gameObject;
		// The light's x scale is reset to zero before the effect plays again.
		lightEffect.transform.localScale = new Vector3(0, 1f, 1f);
		curPlayer._levelupEffect.Play(); 		
	}
	


	[ServerCallback]
	public void Apply_StatCalculations()
	{
		if(!NetworkServer.active) return;
		GameManager gm = GameManager._current;
		StatLogics logic = gm._statLogics;
		// Every recalculation starts from base values, so attributes and equipment are added once
		// per call and do not stack across calls.
		_newStatStruct = new StatStruct
		{
			_maxHealth 		= gm._statLogics._baseMaxHealth,
			_maxMana 		= gm._statLogics._baseMaxMana,
			_maxExp 		= gm._statLogics._mainLevel_BaseExperience,
			_attack 		= 1,
			_defense 		= 1,
			_magicAttack 	= 1,
			_rangedAttack 	= 1,
			_critChance 	= 0,
			_evasionChance 	= 0
		};
		if(!(_currentLevel > 0)) _currentLevel = 1;
		// Set default stats if player is level 1
		if(_currentLevel == 1)
		{
			Apply_EquipmentStats();
			_statStruct = _newStatStruct;
			_currentSkillPoints = 0;
			_currentAttributePoints = 0;
			Target_ApplyStatStruct(_statStruct);
		}
		else
		{
			// Calcualte attribute stats
			for (int idx = 0; idx < logic._statAttributes.Length; idx++)
			{
				// Local Scriptable
				ScriptableStatAttribute _attribute = logic._statAttributes[idx];
				// Apply calculation
				_attribute.Apply_AttributeCalculation(this, idx, _newStatStruct);
			}
			// Calculate level experience
			float expMod = Mathf.Pow(logic._mainLevel_GrowthModifier, _currentLevel);
			// With base 100 and growth 1.1, level 3 gives 100 × 1.331 = 133.1, floored to 133.
			int newBaseExp = (int)Mathf.Floor(logic._mainLevel_BaseExperience * expMod);
			// Update
			_newStatStruct._maxExp = newBaseExp;
			// Equipment is added after the attribute calculations and before the copy to
			// _statStruct.
			Apply_EquipmentStats();
			_statStruct = _newStatStruct;
			// Update structure with logic.
			Target_ApplyStatStruct(_statStruct);
		}
	}
	[TargetRpc]
	void Target_ApplyStatStruct(StatStruct _struct)
	{
		// Runs on the owning client, then refreshes the stats cell of the tab menu.
		_statStruct = _struct;
		TabMenu._current._statsCell.Apply_StatsCellData();
	}
	public void ApplyStatData_ToProfile()
	{
		// Without a ProfileDataManager nothing is copied.
		if(!ProfileDataManager._current) return;
		_playerStatsProfile._currentLevel 			= _currentLevel;
		_playerStatsProfile._currentExp 			= _currentExp;
		_playerStatsProfile._baseClassID 			= _currentBaseClassID;
		_playerStatsProfile._subClassID 			= _currentSubClassID;
		_playerStatsProfile._skillPoints 			= _currentSkillPoints;
		_playerStatsProfile._attributePoints 		= _currentAttributePoints;
		// ToArray creates a new array, so later list changes do not reach the profile.
		_playerStatsProfile._attributes 			= _playerAttributes.ToArray();
		ProfileDataManager._current._characterFile._statsProfile = _playerStatsProfile;
	}




	// Player Related
	[Header("Player Class")]
	[SyncVar] public string _currentBaseClassID = string.Empty;
	[SyncVar] public string _currentSubClassID = string.Empty;
	public ScriptablePlayerBaseClass _baseClass = null;
	public ScriptablePlayerSubClass _subClass = null; 
	/// <summary>
	/// Read by Cmd_ApplyAttributePoint and Checker_Structure_Attributes, and saved by
	/// ApplyStatData_ToProfile.
	/// </summary>
	public List<AttributeData> _playerAttributes = new List<AttributeData>();




	// Limitations
	bool
	Checker_Structure_Attributes(int _index)
	{
		// Limitation
		int maxLimitation = GameManager._current._statLogics._inputAttributesEachLevel * _currentLevel / 2;
		// Integer division: 3 inputs per level at level 5 gives 3 × 5 / 2 = 7.
		int maxCharacterAttributes = 0;
		// Check limitation then return false if it has tried going over.
		for(int idx = 0; idx < _playerAttributes.Count; idx++)
		{
			// Entries equal to the chosen one are left out, so the sum covers only the other
			// attributes.
			if(!(_playerAttributes[idx] == _playerAttributes[_index]))
			{
				maxCharacterAttributes += _playerAttributes[idx]._attributeValue;
			}		
		}
		// The point is refused when the attribute already reaches the level limit or exceeds the
		// others' total by more than 3; with others totalling 4, a value of 8 is refused.
		if(_playerAttributes[_index]._attributeValue >= maxLimitation 
			|| _playerAttributes[_index]._attributeValue > maxCharacterAttributes + 3)
		{
			return false;
		}
		return true;
	}
	// Leveling Calculations
	void
	CalcuatePenalty(ref int _expGain, ref int _passedLevel)
	{
		// Penalty Terms
		int levelDiff = _currentLevel - _passedLevel;
		float penaltyModifer = 0.3f;
		// The multiplier is 1 − 0.3 × gap: a gap of 2 gives 0.4, so 100 becomes about 40 after
		// truncation, and from a gap of 4 the result is negative and clamps to 0.
		float penaltyResult = 1 + ((_passedLevel - _currentLevel) * penaltyModifer);
		int expResult = (int)(_expGain * penaltyResult);
		if(levelDiff >= 5) 	expResult = 0; // Nullify as enemy is too far from level.
		if(expResult <= 0)	expResult = 0; // Cannot allow to input negavie if modifer is too negative.
		_expGain = expResult;
	}
	void
	CalculateBonus(ref int _expGain, ref int _passedLevel)
	{
		// Bonus Terms
		int levelDifference = _passedLevel - _currentLevel;
		// Update
		int newExpGain = 0;
		// Later checks overwrite earlier ones: a gap of 1 uses 1.02, 2 to 4 uses 1.35, and 5 or
		// more uses 1.45.
		if(levelDifference >= 1)		newExpGain = (int)(_expGain * 1.02f);
		if(levelDifference >= 2)		newExpGain = (int)(_expGain * 1.35f);
		if(levelDifference >= 5)		newExpGain = (int)(_expGain * 1.45f);
		// Compare level difference.
		if(levelDifference > 5)
		{
			// Clamp gain max.
			float expGainConvert = Mathf.Clamp(newExpGain, 0, 0.35f * _statStruct._maxExp);
			newExpGain = (int) expGainConvert;
			_expGain = newExpGain;
		}
		else _expGain = newExpGain;			
	}
	// Equipment Related
	void
	Apply_EquipmentStats()
	{
		PlayerEquipment playerEquipment = this.GetComponent<PlayerEquipment>();
		// Empty slots are skipped.
		foreach(EquipData _equip in playerEquipment._equips) if(_equip._heldItem != null) BridgeFormulas_FromEquipStruct(_equip._heldItem);
	}
	void 
	BridgeFormulas_FromEquipStruct(ItemData _equipData)
	{
		// Awarding equipment attributes to new structure before it applys.
		_newStatStruct._attack 			= _newStatStruct._attack 		+ _equipData._attack;
		_newStatStruct._defense 		= _newStatStruct._defense 		+ _equipData._defense;
		_newStatStruct._magicAttack 	= _newStatStruct._magicAttack 	+ _equipData._magicAttack;
		_newStatStruct._rangedAttack 	= _newStatStruct._rangedAttack 	+ _equipData._rangedAttack;
	}
}
