// Shared start for the tests: a fresh engine, a fresh data folder, the scenes as the program registers
// them, the bootstrap scene loaded and stepped into the main menu.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected const float Frame = 1f / 60;

    protected GameTest()
    {
        Engine.Reset();
        Application.dataPath = Directory.CreateTempSubdirectory("game-test").FullName;
        Scenes.Register();
        SceneManager.LoadScene(0);
        Step(1.0f);
    }

    public void Dispose() => Engine.Reset();

    /// <summary>Runs frames of 1/60 s for the given seconds.</summary>
    protected static void Step(float seconds)
    {
        for (int i = 0, n = (int)Math.Round(seconds / Frame); i < n; i++) Engine.Step(Frame);
    }

    protected static void Press(KeyCode key)
    {
        Input.Press(key);
        Engine.Step(Frame);
        Input.Release(key);
        Engine.Step(Frame);
    }

    /// <summary>Opens the tab menu with its key and pages forward to the given cell.</summary>
    protected static void OpenTabMenuAt(int cell)
    {
        Press(KeyCode.Tab);
        for (int i = 0; i < cell; i++) TabMenu._current.SelectNextCell();
        Step(0.2f);
    }

    protected static string ConsoleText => ((UnityEngine.UI.Text)Build.Get(HostConsole._current, "_consoleTextField")).text;

    /// <summary>Types a line into the server console, as AtlyssNetworkManager does on Enter.</summary>
    protected static void Console(string line)
    {
        HostConsole._current.Init_ServerMessage(line);
        Engine.Step(Frame);
    }

    protected static MainMenuManager Menu => MainMenuManager._current;
    protected static CharacterCreationManager Creation => Menu.GetComponent<CharacterCreationManager>();
    protected static string SlotFile(int i) => Path.Combine(Application.dataPath, "profileCollections", "characterProfile_" + i);

    /// <summary>Makes a character in the selected slot through the creation screen, with the given extra choices.</summary>
    protected static void Create(string nick, float torso, Action choices = null)
    {
        Menu.Set_MenuCondition(1);
        Menu.Set_MenuCondition(2);
        Step(0.1f);
        Creation.SelectRace(0);
        ((Slider)Build.Get(Creation, "_bodySlider_torsoWidth")).value = torso;
        ((Slider)Build.Get(Creation, "_bodySlider_armWidth")).value = 0.25f;
        Creation.Apply_HairValue(1);
        choices?.Invoke();
        ((InputField)Build.Get(Creation, "_characterNameInputField")).text = nick;
        Creation.CreateCharacter();
        Step(0.1f);
    }

    protected static CharacterFile Read(int i)
    {
        using var s = File.OpenRead(SlotFile(i));
        return (CharacterFile)new BinaryFormatter().Deserialize(s);
    }

    /// <summary>Hosts, picks slot 0 and enters the game; returns the spawned local player.</summary>
    protected static Player Enter()
    {
        Menu.Init_MultiplayerHost();
        Step(0.1f);
        ProfileDataManager._current.Set_FileIndex(0);
        Menu.GetComponent<CharacterSelectManager>().Send_CharacterFile();
        Step(12f);
        return Player._mainPlayer;
    }

    /// <summary>Exceptions the frame loop caught, less the console read that has no terminal here.</summary>
    protected static string[] Errors => Debug.Logs.Where(l => l.StartsWith("Exception") && !l.Contains("console input has been redirected")).Distinct().ToArray();
}
