using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

/// <summary>
/// Mirror serializes fields in declaration order, so sender and receiver must share this exact
/// layout.
/// </summary>
public struct PlayerProfileDataMessage : NetworkMessage
{
	public string _nickName;
	public int _currency;

	public PlayerAppearance_Profile _appearanceProfile;
	public PlayerStats_Profile _statsProfile;
	public ItemData[] _inventoryProfile;
}

//Blank Message containing 1 string var for NPCDialogueTrigger to send a message to an individual client.
public struct ServerMessage : NetworkMessage
{
	/// <summary>
	/// Defaults to null when the message is built without setting it.
	/// </summary>
	public string servMsg;
}
