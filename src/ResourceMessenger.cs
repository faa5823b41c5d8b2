using UnityEngine;

//Universal Interface for all NPC Interactibles.
public interface IInteractable
{
	//Any and all netID References to the activating player obj
	void OnInteract(Mirror.NetworkIdentity _netID);

	//Safe Reference for all child npcs
	void UnspawnObject();
}

//Universal Interface for all units that can lose health/team kill.
public interface ITakeDamage
{
	/// <summary>
	/// DamageStruct is a struct, so implementers receive a copy and their changes never reach the
	/// caller.
	/// </summary>
	void TakeDamage(DamageStruct _damage);
}
