using UnityEngine;
using Mirror;


//Whether player is connecting, spawning, alive, dead//
public enum PlayerCondition : byte
{
	/// <summary>
	/// Connecting is the default value, so an unset condition reads as still connecting.
	/// </summary>
	Connecting, Spawning, Active, Dead
}

//Whether user is currently in game or in loading screen//
public enum GameCondition : byte
{
	Loading_Game, In_Game
}



//Whether user is currently in MainMenu, CharSelect, CharCreate or inside game.
public enum MainMenuCondition : byte
{
	/// <summary>
	/// Members are ordinal bytes; keep this order when peers exchange the value.
	/// </summary>
	MainMenu, CharacterSelect, CharacterCreation, ServerMenu, In_Game
}
