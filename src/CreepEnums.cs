using UnityEngine;
using Mirror;

//STATUS OF THE CREEP
public enum CreepCondition : byte
{
	/// <summary>
	/// Idle is the default, so a fresh creep starts idle unless set otherwise.
	/// </summary>
	Idle, Aggro, Dead, Respawning
}

//STATUS OF THE CREEP'S HOSTILITY
public enum CreepHostilityCondition : byte
{
	Neutral, Hostile
}
