using UnityEngine;
using Mirror;


//TYPE OF DAMAGE INFLICTED
public enum Damage_Strength : byte
{
	Weak, Normal, Strong
}


/// <summary>
/// Shares member order with WeaponCombatType, so any cast between the two depends on both lists
/// staying aligned.
/// </summary>
public enum DamageType : byte
{
	Melee, Ranged, Magic
}

//DAMAGE PASSED TO UNITS THAT CAN TAKE DAMAGE
public struct DamageStruct
{
	/// <summary>
	/// Struct defaults leave this zero and _damageElement null, so an unset DamageStruct carries no
	/// damage and no element.
	/// </summary>
	public int _damageValue;
	public ScriptableCombatElement _damageElement;
	public int _passedLevel;
	public bool _isCriticalHit;
}
