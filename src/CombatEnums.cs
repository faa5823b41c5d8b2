using UnityEngine;
using Mirror;

//SIMPLE STATES USED BY ANIMATION SCRIPTS IN PLAYER CONTROLS/PARENT CHARACTER AND CHARACTER ANIMATIONS//
//These are simplified variations of the swing state and sheathed state. Use to pass to Anim Scripts
public enum SwingState  : byte
{
	/// <summary>
	/// Byte-backed ordinals; inserting a swing shifts the values of the later ones.
	/// </summary>
	Swing_One, Swing_Two, Swing_Three
}

//Types of Status of weapon being Sheathed
public enum WeaponSheathCondition : byte
{
	Sheathed, Unsheathed
}

//Versus Condition. Self Explanatory. PVP=True, PVE=False
public enum VersusCondition : byte
{
	/// <summary>
	/// Pve is value 0 and Pvp is 1, matching the false and true mapping above.
	/// </summary>
	Pve, Pvp
}

//Types Of Weapon Combat Types.
public enum WeaponCombatType : byte
{
	/// <summary>
	/// Same member order as DamageType; keep both aligned.
	/// </summary>
	Melee, Ranged, Magic
}
