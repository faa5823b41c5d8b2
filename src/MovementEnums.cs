using UnityEngine;
using Mirror;


//TYPES OF MOVEMENT LOCKS
public enum MovementLockType : byte
{
	/// <summary>
	/// None is the default, so an unset lock means free movement.
	/// </summary>
	None, Soft_lock, Hard_lock
}

//TYPES OF GROUND MATERIAL
public enum MaterialGroundType : byte
{
	Normal, Wood, Grass, Stone, Water, Flesh
}
