/*
 * Runs character creation, the select screen, deletion, entering the hub, saving on leave, chat,
 * and the host console's kick and ban through the game's own menu and network code. Each test
 * first creates a character named Ada with torso weight 0.6 in slot 0, then drives keys and menu
 * calls, steps simulated time and checks slot files on disk, menu condition, preview and player
 * models, chat lists and console text. Private fields such as slot labels, buttons and the chat
 * field are reached through Build.Get by name.
 */
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CharacterTests : GameTest
{
    /// <summary>
    /// Select is the CharacterSelectManager on the menu object; Slots finds every list entry in the
    /// loaded scenes, so its length is the number of slot rows the select screen built.
    /// </summary>
    static CharacterSelectManager Select => Menu.GetComponent<CharacterSelectManager>();
    static CharacterSelectListDataEntry[] Slots => Object.FindObjectsOfType<CharacterSelectListDataEntry>();
    /// <summary>
    /// Looks up the row whose _dataID equals i and reads its private nickname Text; First throws if
    /// no row has that ID.
    /// </summary>
    static string SlotName(int i) => ((Text)Build.Get(Slots.First(s => s._dataID == i), "_characterNicknameText")).text;

    [Fact]
    public void Create_WritesTheSlotFile_AndReturnsToSelect()
    {
        Create("Ada", 0.6f);
        Assert.True(File.Exists(SlotFile(0)));
        Assert.Equal(MainMenuCondition.CharacterSelect, Menu._mainMenuCondition);
        Assert.Equal("Ada", SlotName(0));
        CharacterFile file = Read(0);
        Assert.Equal("Ada", file._nickName);
        Assert.Equal(1, file._statsProfile._currentLevel);
        Assert.Equal(0.6f, file._appearanceProfile._torsoWeight);
        // No race was picked during creation, so the saved race tag is the name of the first
        // playable race.
        Assert.Equal(Creation._scriptablePlayerRaces[0]._raceName, file._appearanceProfile._setRaceTag);
    }

    [Fact]
    public void Start_LoadsAllFifteenSlots()
    {
        Create("Ada", 0.6f);
        // Reloading build index 1 rebuilds the menu, so the slot labels checked below are read
        // back from the files rather than kept from the creation just made.
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        Step(0.2f);
        Assert.Equal(15, Slots.Length);
        Menu.Set_MenuCondition(1);
        Step(0.1f);
        Assert.Equal("Ada", SlotName(0));
        // Slot 14 is the last of the fifteen rows and was never written, so it shows the empty
        // label.
        Assert.Equal("Empty Slot", SlotName(14));
    }

    [Fact]
    public void Select_ShowsTheSavedCharacterOnThePreview()
    {
        Create("Ada", 0.6f);
        // Moving the selected index to 1 before the second Create puts Bo in slot 1 and leaves Ada
        // in slot 0.
        ProfileDataManager._current._SelectedFileIndex = 1;
        Create("Bo", 0.2f);
        Menu.Set_MenuCondition(1);
        Slots.First(s => s._dataID == 0).Select_CharacterData();
        PlayerRaceModel preview = Creation._raceDisplayModels[0];
        Assert.True(preview.gameObject.activeSelf);
        // Blend shape 2 of the body mesh carries the torso weight, so 0.6 here shows Ada's saved
        // look reached the preview.
        Assert.Equal(0.6f, preview._baseBodyMesh.GetBlendShapeWeight(2));
        // Holding S for a single frame and then releasing it moves the selection one slot down,
        // from 0 to 1, which the next asserts see through the index and the preview's 0.2 torso
        // weight.
        Input.Press(KeyCode.S);
        Engine.Step(Frame);
        Input.Release(KeyCode.S);
        Step(0.1f);
        Assert.Equal(1, ProfileDataManager._current._SelectedFileIndex);
        Assert.Equal(0.2f, preview._baseBodyMesh.GetBlendShapeWeight(2));
    }

    [Fact]
    public void Delete_NeedsTheNickname_ThenEmptiesTheSlot()
    {
        Create("Ada", 0.6f);
        var confirm = (Button)Build.Get(Select, "_characterDeleteConfirmButton");
        var field = (InputField)Build.Get(Select, "_characterDeleteConfirmInput");
        // The confirm button only enables on an exact, case-sensitive match with the nickname:
        // "ada" leaves it off and "Ada" turns it on, and each Step lets the select screen re-check
        // the field.
        Select.Init_DeleteCharacterPrompt(true);
        field.text = "ada";
        Step(0.1f);
        Assert.False(confirm.interactable);
        field.text = "Ada";
        Step(0.1f);
        Assert.True(confirm.interactable);
        // Deleting removes slot 0's file and the row falls back to the empty label.
        Select.Init_DeleteCharacter();
        Step(0.1f);
        Assert.False(File.Exists(SlotFile(0)));
        Assert.Equal("Empty Slot", SlotName(0));
    }

    [Fact]
    public void Enter_CreatesThePlayerFromTheProfile_InTheHubMap()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        Assert.NotNull(player);
        Assert.Equal("Ada", player._nickname);
        Assert.Equal(GameCondition.In_Game, player._currentGameCondition);
        Assert.False(LoadSceneManager._current._isLoadingScreen);
        MapInstance hub = AtlyssNetworkManager._current._mapInstanceManager._loadedInstances.Single();
        Assert.Equal(Scenes.Hub, hub._loadedScene.path);
        Assert.Equal(hub._loadedScene, player.gameObject.scene);
        // The player must spawn within 1.5 units of the hub's first spawn point.
        Assert.True(Vector3.Distance(hub._instanceSpawnPoints[0].position, player.transform.position) < 1.5f);
        Assert.Equal(1, player.GetComponent<PlayerStats>()._currentLevel);
        PlayerRaceModel model = player.GetComponent<PlayerVisual>()._raceModelObject.GetComponent<PlayerRaceModel>();
        Assert.Equal(0.6f, model._baseBodyMesh.GetBlendShapeWeight(2));
        Assert.Equal(0.25f, model._baseArmMesh.GetBlendShapeWeight(0));
        Assert.Equal(model._setHairStyleColorProfile._hue, model._hairStyles[0].material.GetFloat(Shader.PropertyToID("_Hue"))); // not the skin's
        Assert.Empty(Errors);
    }

    [Fact]
    public void Enter_WhileAJoinIsStillConnecting_DoesNotBlockALaterEnter()
    {
        Create("Ada", 0.6f);
        // Connect_ToServer starts a join that is still connecting 0.85 s later; sending the
        // character file during that join must not stop a later Enter from producing a player.
        Menu.Connect_ToServer();
        Step(0.85f);
        Assert.True(NetworkClient.isConnecting);
        Select.Send_CharacterFile();
        Step(0.1f);
        Assert.NotNull(Enter());
    }

    [Fact]
    public void Leave_SavesTheLocalPlayersProfile_AndItsLookComesBack()
    {
        PlayerRaceModel preview = Creation._raceDisplayModels[0];
        // This callback runs during creation and switches on boobs, ear 1 and tail 1 only where
        // the preview does not show them yet, so the saved profile has all three set whatever the
        // defaults are.
        Create("Ada", 0.6f, () =>
        {
            if (!preview._baseBoobMesh.enabled) Creation.ToggleBoobs();
            if (preview._SetEarIndex == 0) Creation.Apply_EarValue(1);
            if (preview._SetTailIndex == 0) Creation.Apply_TailValue(1);
        });
        Player player = Enter();
        // Currency is changed after entering, so 42 in the file proves F2 saves the live player
        // and not the profile from creation.
        player.GetComponent<PlayerInventory>()._currentCurrency = 42;
        Step(0.1f);
        Press(KeyCode.F2);
        CharacterFile file = Read(0);
        Assert.Equal("Ada", file._nickName);
        Assert.Equal(42, file._currency);
        Assert.Equal(0.6f, file._appearanceProfile._torsoWeight);
        Assert.True(file._appearanceProfile._displayBoobs);
        Assert.Equal((1, 1), (file._appearanceProfile._setEar, file._appearanceProfile._setTail));
        Assert.Equal(MainMenuCondition.MainMenu, Menu._mainMenuCondition);
        // Entering again builds the model from the saved file; with tail index 1 only the second
        // of the two tail displays is active.
        PlayerRaceModel model = Enter().GetComponent<PlayerVisual>()._raceModelObject.GetComponent<PlayerRaceModel>();
        Assert.True(model._baseBoobMesh.enabled);
        Assert.Equal((1, 1), (model._SetEarIndex, model._SetTailIndex));
        Assert.Equal(new[] { false, true }, model._tailDisplays.Select(t => t.activeSelf));
    }

    [Fact]
    public void Chat_ReachesTheOverheadText_TheChatLog_AndTheConsole()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        var chat = player.GetComponent<ChatBehaviour>();
        var field = (InputField)Build.Get(chat, "chatInput");
        // Return focuses the chat field; for each send, Return is held down around Send so the
        // message goes out in a frame where the key is pressed.
        Press(KeyCode.Return);
        Assert.True(field.isFocused);
        Input.Press(KeyCode.Return);
        chat.Send("hello there");
        Input.Release(KeyCode.Return);
        Step(0.1f);
        // The same message takes three forms: yellow-tagged overhead text, the log line prefixed
        // with the nickname, and plain text in the console.
        Assert.Equal("<color=yellow>hello there</color>", ((TextMesh)Build.Get(chat, "_chatTm")).text);
        Assert.Contains("Ada: <color=yellow>hello there</color>", chat._chatMessages);
        Assert.Contains("Ada: hello there", ConsoleText);
        Step(0.5f);
        Input.Press(KeyCode.Return);
        chat.Send("<b>loud</b>");
        Input.Release(KeyCode.Return);
        Step(0.1f);
        // A message carrying rich-text markup is dropped whole rather than stripped, since even
        // the word loud must be absent from the log.
        Assert.DoesNotContain(chat._chatMessages, m => m.Contains("loud"));
    }

    [Fact]
    public void ConsoleText_IsBroadcastToChatAsServerLine()
    {
        Create("Ada", 0.6f);
        Player player = Enter();
        // Text typed into the host console reaches each player's chat as a bold yellow [SERVER]
        // line and is echoed plainly to the console.
        Console("doors open soon");
        Assert.Contains("<color=yellow><b>[SERVER]</b>: doors open soon</color>", player.GetComponent<ChatBehaviour>()._chatMessages);
        Assert.Contains("[SERVER]: doors open soon", ConsoleText);
    }

    [Fact]
    public void Kick_DisconnectsTheClient_WithItsErrors()
    {
        Create("Ada", 0.6f);
        Enter();
        // Kick with no argument, with ID 5 that has no connection, and with ID 0, the entered
        // player's connection, each print their own line; only the last disconnects the client and
        // empties the peer list.
        Console("/kick");
        Assert.Contains("Invalid output.", ConsoleText);
        Console("/kick 5");
        Assert.Contains("connectionID 5 does not exist.", ConsoleText);
        Console("/kick 0");
        Assert.Contains("Kicked connectionID 0.", ConsoleText);
        Step(0.1f);
        Assert.False(NetworkClient.isConnected);
        Assert.Empty(HostConsole._current._peerListEntries);
    }

    [Fact]
    public void Ban_KicksTheClient_AndRefusesItsAddressAfterwards()
    {
        Create("Ada", 0.6f);
        Enter();
        Console("/ban");
        Assert.Contains("Invalid output.", ConsoleText);
        Console("/ban 0");
        Assert.Contains("Kicked connectionID 0.", ConsoleText);
        Step(0.1f);
        // The ban leaves the server running, yet a fresh join from the menu gets no connection
        // within 1.2 s and the menu falls back to MainMenu.
        Assert.True(NetworkServer.active);
        Menu.Connect_ToServer();
        Step(1.2f);
        Assert.False(NetworkClient.isConnected);
        Assert.Empty(NetworkServer.connections);
        Assert.Equal(MainMenuCondition.MainMenu, Menu._mainMenuCondition);
    }
}
