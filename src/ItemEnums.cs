/*
 * Defines item rarity levels and a plain struct holding item quantity, equipped state and combat
 * stats.
 */
using UnityEngine;
using Mirror;

//RARITY OF THE ITEM
public enum ItemRarity  : byte
{ 
	/// <summary>
	/// Values follow declaration order from zero, so Garbage is 1 and Quest is 2.
	/// </summary>
	Common, Garbage, Quest, Uncommon, Rare, Exotic, Godlike
}

//GENERAL ITEM DATA
public struct ItemStruct
{
	public string _itemName;
	public int _itemQuantity;
	public int _itemMaxQuantity;
	public bool _isEquipped;

	public int _attack;
	public int _defense;
	public int _magicAttack;
	public int _rangedAttack;
}
