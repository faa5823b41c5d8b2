/*
 * Pairs an emote command string with an animation number.
 */
using UnityEngine;

[System.Serializable]
public class EmoteCommand
{
    public string emoteCommand;
    public int emoteAnimNum = 0;
}
