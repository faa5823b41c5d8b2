/*
 * Declares four ability kinds stored as single bytes, numbered 0 through 3.
 */
using UnityEngine;
using Mirror;

public enum AbilityDescriptorTag : byte
{
	Projectile, Targetcast, Selfcast, Summon
}
