using UnityEngine;

//GENERAL HOLD-ALL STAT CLASS
//This will be used in item stats for equipable items.

public struct StatStruct
{
	//Varc
	public int _maxHealth;
	public int _maxMana;
	public int _maxExp;

	//Combat Stats
	public int _attack;
	public int _magicAttack;
	public int _rangedAttack;
	public int _defense;

	/// <summary>
	/// Floats here, while the other stats are whole numbers.
	/// </summary>
	public float _evasionChance;
	public float _critChance;
}

//SINGLE NAMED ATTRIBUTE
public struct AttributeStruct
{
	/// <summary>
	/// A new struct has a null name and zero ID and value.
	/// </summary>
	public string _attributeName;
	public int _attributeID;
	public int _attributeValue;
}
