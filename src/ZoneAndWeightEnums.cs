using UnityEngine;

//TYPES OF ZONE//
public enum ZoneType : byte
{ Town, Field, Dungeon, Arena }

//STATUS OF PLAYER WEIGHT//
public enum WeightCondition : byte
{
	/// <summary>
	/// None is the default, so players start unencumbered.
	/// </summary>
	None, Encumbered
}
