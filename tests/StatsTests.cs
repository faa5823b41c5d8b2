/*
 * Covers status conditions, experience and levelling, attribute points, the HUD and error prompt,
 * race model colours, the loading screen, and several hub and UI effects. Most tests enter the hub
 * with a fresh character through EnterAs, change a component's fields or call its methods, and
 * step frames before reading values back. Pressing F4 works as a one-level gain, which the
 * level-up tests confirm.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StatsTests : GameTest
{
    static string Hud(string field) => ((Text)Build.Get(InGameUI._current, field)).text;
    static string StatsPage(string field) => ((Text)Build.Get(TabMenu._current._statsCell, field)).text;
    /// <summary>
    /// The first cached condition, which the tests show adding 5 health per tick and lasting about
    /// 3 seconds.
    /// </summary>
    static ScriptableCondition Regeneration => GameManager._current._cachedScriptableConditions[0];

    /// <summary>
    /// Makes Ada in slot 0 and enters the game, so each test's player starts at level 1.
    /// </summary>
    static Player EnterAs()
    {
        Create("Ada", 0.6f);
        return Enter();
    }

    [Fact]
    public void Condition_TicksWhileActive_ThenExpires_WithItsHudIcon()
    {
        var status = EnterAs().GetComponent<StatusEntity>();
        // Health starts at 40 so the first tick's +5 shows. The next tick comes about a second
        // later: 45 at 0.6 s, 50 at 1.2 s. By 3.2 s the condition, its HUD entry and its icon are
        // gone, and health stops changing.
        status._currentHealth = 40;
        Regeneration.Apply_ConditionToEntity(status);
        Step(0.1f);
        Assert.Equal(45, status._currentHealth);
        ConditionListDataEntry icon = InGameUI._current._conditionDataEntires.Single();
        Assert.Equal(Regeneration._conditionIcon, ((Image)Build.Get(icon, "_conditionIcon")).sprite);
        Assert.Equal("3", ((Text)Build.Get(icon, "_conditionDurationCounter")).text);
        Step(0.5f);
        Assert.Equal(45, status._currentHealth);
        Step(0.6f);
        Assert.Equal(50, status._currentHealth);
        Step(2f);
        Assert.Empty(status._appliedConditions);
        Assert.Empty(InGameUI._current._conditionDataEntires);
        // A destroyed Unity object converts to false, so this checks the icon was destroyed.
        Assert.False(icon);
        int health = status._currentHealth;
        Step(1.5f);
        Assert.Equal(health, status._currentHealth);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Condition_ReappliedRefreshes_DeathClearsIt_TheDeadGetNone()
    {
        var status = EnterAs().GetComponent<StatusEntity>();
        Regeneration.Apply_ConditionToEntity(status);
        Step(2f);
        // Reapplying after 2 s resets the remaining time to the full duration instead of adding a
        // second entry.
        Regeneration.Apply_ConditionToEntity(status);
        Assert.Equal(Regeneration._duration, status._appliedConditions.Single()._currentDuration);
        Assert.Single(status._syncConditions);
        // Health 0 clears the condition, and applying it to the dead entity adds nothing to the
        // synced list.
        status._currentHealth = 0;
        Step(0.1f);
        Assert.Empty(status._appliedConditions);
        Assert.Empty(InGameUI._current._conditionDataEntires);
        Regeneration.Apply_ConditionToEntity(status);
        Assert.Empty(status._syncConditions);
    }

    [Fact]
    public void StackedCondition_BothStacksEndInTheSameFrame_OnExpiryAndOnDeath()
    {
        var status = EnterAs().GetComponent<StatusEntity>();
        // Marking the shared condition stackable lets two applications coexist. The loop waits up
        // to 300 frames while both remain, so a single stack left over fails the check. Death must
        // clear both stacks in one frame.
        Regeneration._isStackable = true;
        Regeneration.Apply_ConditionToEntity(status);
        Regeneration.Apply_ConditionToEntity(status);
        for (int i = 0; i < 300 && status._appliedConditions.Count == 2; i++) Engine.Step(Frame);
        Assert.Empty(status._appliedConditions);
        Regeneration.Apply_ConditionToEntity(status);
        Regeneration.Apply_ConditionToEntity(status);
        status._currentHealth = 0;
        Engine.Step(Frame);
        Assert.Empty(status._appliedConditions);
        Assert.Empty(status._syncConditions);
    }

    [Fact]
    public void CreepKillExp_LevelsUp_WithPoints_FullHeal_AndMessages()
    {
        Player player = EnterAs();
        var stats = player.GetComponent<PlayerStats>();
        var status = player.GetComponent<StatusEntity>();
        status._currentHealth = 30;
        // 120 experience at level 1 reaches level 2 with 21 left over, 5 attribute and 3 skill
        // points, and health filled to the raised maximum.
        stats.GainExp(120, 1);
        Step(0.1f);
        Assert.Equal(2, stats._currentLevel);
        Assert.Equal(21, stats._currentExp);
        Assert.Equal(5, stats._currentAttributePoints);
        Assert.Equal(3, stats._currentSkillPoints);
        Assert.Equal(stats._statStruct._maxHealth, status._currentHealth);
        Assert.True(stats._statStruct._maxHealth > 100);
        var log = player.GetComponent<ChatBehaviour>()._gameLogicMessages;
        // The log order is fixed: experience, the level message, then attribute points and skill
        // points.
        Assert.Equal(new[] { "Gained experience. (+120)", "<color=yellow><b>You are now level 2!</b></color>", "Obtained ATP. (+5)", "Obtained SKP. (+3)" }, log);
        Assert.Contains("Ada leveled up to 2.", ConsoleText);
        Press(KeyCode.F4);
        Assert.Equal(3, stats._currentLevel);
        Assert.Equal(10, stats._currentAttributePoints);
    }

    [Fact]
    public void Exp_IsScaledByTheLevelGap_AndStopsAtMaxLevel()
    {
        var stats = EnterAs().GetComponent<PlayerStats>();
        // The second argument changes the gain. At level 1, 50 with 3 gives 67. At level 3, 105
        // with 2 gives 73, and 105 with -2 adds nothing.
        stats.GainExp(50, 3);
        Assert.Equal(67, stats._currentExp);
        Press(KeyCode.F4);
        Press(KeyCode.F4);
        stats._currentExp = 0;
        stats.GainExp(105, 2);
        Assert.Equal(73, stats._currentExp);
        stats.GainExp(105, -2);
        Assert.Equal(73, stats._currentExp);
        // At the maximum level, both experience and F4 change nothing, the level stays 100, and
        // the HUD shows MAX.
        stats._currentLevel = GameManager._current._statLogics._maxMainLevel;
        stats.GainExp(50, 100);
        Press(KeyCode.F4);
        Assert.Equal(73, stats._currentExp);
        Assert.Equal(100, stats._currentLevel);
        Step(0.1f);
        Assert.Equal("MAX", Hud("_text_experienceCounter"));
    }

    [Fact]
    public void AttributeButton_SpendsPointsWhileHeld_AndTheStatsPageShowsTheNewStats()
    {
        var stats = EnterAs().GetComponent<PlayerStats>();
        Press(KeyCode.F4);
        Press(KeyCode.Tab);
        var strength = (AttributeListDataEntry)TabMenu._current._statsCell._listDataEntries[0];
        // Holding the left button after the first click keeps applying points. Over 0.2 s, 3 of
        // the 6 points (1 at level 1 plus 5 from F4) go into the first attribute.
        Input.Press(KeyCode.Mouse0);
        strength.Init_ApplyAttributePoint();
        Step(0.2f);
        Input.Release(KeyCode.Mouse0);
        Step(0.5f);
        Assert.Equal(3, stats._playerAttributes[0]._attributeValue);
        Assert.Equal(3, stats._currentAttributePoints);
        Assert.Equal("3", ((Text)Build.Get(strength, "_attributeValueText")).text);
        // Value 3 lifts attack to 11 and max health to 110, and the stats page shows the same
        // numbers.
        Assert.Equal(11, stats._statStruct._attack);
        Assert.Equal(110, stats._statStruct._maxHealth);
        Assert.Equal("3", StatsPage("_statsCell_attributePointCounter"));
        Assert.Equal("11", StatsPage("_statsCell_attackCounter"));
        Assert.Equal("110", StatsPage("_statsCell_maxHealthCounter"));
        Assert.Equal("2", StatsPage("_statsCell_levelCounter"));
    }

    [Fact]
    public void Attribute_StopsAtTheLevelCap_AndThreeAboveTheOthers()
    {
        var stats = EnterAs().GetComponent<PlayerStats>();
        // One point at level 1 raises the attribute to 1. At level 2, five tries stop at 4 with 2
        // points unspent, so the cap ends them, not the points. At level 4 the value reaches 6.
        stats.Cmd_ApplyAttributePoint(0);
        Assert.Equal(1, stats._playerAttributes[0]._attributeValue);
        Press(KeyCode.F4);
        for (int i = 0; i < 5; i++) stats.Cmd_ApplyAttributePoint(0);
        Assert.Equal(4, stats._playerAttributes[0]._attributeValue);
        Assert.Equal(2, stats._currentAttributePoints);
        Press(KeyCode.F4);
        Press(KeyCode.F4);
        for (int i = 0; i < 5; i++) stats.Cmd_ApplyAttributePoint(0);
        Assert.Equal(6, stats._playerAttributes[0]._attributeValue);
    }

    [Fact]
    public void Hud_ShowsThePlayer_TalliesCurrency_AndTheZoneCard()
    {
        Player player = EnterAs();
        // A purse of 3 and health of -5 test the HUD counters; negative health shows as 0.
        player.GetComponent<PlayerInventory>()._currentCurrency = 3;
        Step(0.4f);
        Assert.Equal(1f, ((CanvasGroup)Build.Get(InGameUI._current, "_baseCanvasGroup")).alpha);
        Assert.Equal("Ada", Hud("_text_mainPlayerNickname"));
        Assert.Equal("Lv. 1 Freelancer", Hud("_text_mainPayerClassInfo"));
        Assert.Equal("100", Hud("_text_currentHealthCounter"));
        Assert.Equal("50", Hud("_text_maxManaCounter"));
        Assert.Equal("0 (0.00%)", Hud("_text_experienceCounter"));
        Assert.True(((Image)Build.Get(InGameUI._current, "_barFill_health")).fillAmount > 0.99f);
        Assert.Equal("3", Hud("_text_currencyCounter"));
        Assert.Equal("Hub (Town)", ((TextMeshProUGUI)Build.Get(InGameUI._current, "_text_sceneCardName")).text);
        player.GetComponent<StatusEntity>()._currentHealth = -5;
        Step(0.1f);
        Assert.Equal("0", Hud("_text_currentHealthCounter"));
        // After an F2 disconnect the HUD shows '-' for the name and fades out.
        Press(KeyCode.F2);
        Step(0.1f);
        Assert.Equal("-", Hud("_text_mainPlayerNickname"));
        Assert.Equal(0f, ((CanvasGroup)Build.Get(InGameUI._current, "_baseCanvasGroup")).alpha);
    }

    [Fact]
    public void ErrorPrompt_Shows_Holds_ThenFades()
    {
        EnterAs();
        var group = (CanvasGroup)Build.Get(ErrorPromptTextManager.current, "errorPromptGroup");
        ErrorPromptTextManager.current.Init_ErrorPrompt("No Skill");
        Assert.Equal("No Skill", ((Text)Build.Get(ErrorPromptTextManager.current, "errorPromptText")).text);
        // The prompt stays fully visible through 0.9 s and is part faded by 1.9 s; disconnecting
        // hides it at once.
        Step(0.9f);
        Assert.Equal(1f, group.alpha);
        Step(1f);
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        Press(KeyCode.F2);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void Enter_SpawnsTheRaceModel_InTheProfilesColours()
    {
        Player player = EnterAs();
        // Colours are read back from the saved slot 0 file and must match the shader floats on the
        // body and arm materials.
        ColorAdjustShader_Profile colour = Read(0)._appearanceProfile._setSkinColorProfile;
        PlayerVisual visual = player.GetComponent<PlayerVisual>();
        Assert.Equal("Human", visual._raceTag);
        Assert.True(visual._playerRaceModel.transform.IsChildOf(player.transform));
        Assert.Equal(LayerMask.NameToLayer("Default"), visual._playerRaceModel.gameObject.layer);
        Material body = visual._playerRaceModel._baseBodyMesh.material, arm = visual._playerRaceModel._baseArmMesh.material;
        Assert.Equal(colour._hue, body.GetFloat("_Hue"));
        Assert.Equal(colour._brightness, body.GetFloat("_Brightness"));
        Assert.Equal(colour._contrast, body.GetFloat("_Contrast"));
        Assert.Equal(colour._saturation, arm.GetFloat("_Saturation"));
    }

    [Fact]
    public void LoadScreen_FadesIn_ShowsTheMovableCursor_ThenFadesOut()
    {
        Create("Ada", 0.6f);
        Menu.Init_MultiplayerHost();
        Step(0.1f);
        ProfileDataManager._current.Set_FileIndex(0);
        var load = LoadSceneManager._current;
        var fade = (CanvasGroup)Build.Get(load, "_fadeGroup");
        var cursor = (Rigidbody)Build.Get(load, "_loadCursorRb");
        Menu.GetComponent<CharacterSelectManager>().Send_CharacterFile();
        // 0.3 s after the character is sent, the load screen is up and fully faded in. Its cursor
        // body moves with D. Once loading ends, the fade and camera go off and the cursor is back
        // at (0, 0, 8.75).
        Step(0.3f);
        Assert.True(load._isLoadingScreen);
        Assert.Equal(1f, fade.alpha);
        Step(0.3f);
        Assert.True(((Camera)Build.Get(load, "_renderLoadSceneCamera")).enabled);
        Assert.True(((ParticleSystem)Build.Get(load, "_loadSwirlEffect")).isPlaying);
        Step(1.5f);
        Input.Press(KeyCode.D);
        Step(0.5f);
        Input.Release(KeyCode.D);
        Assert.True(cursor.position.x > 0.5f);
        Step(10f);
        Assert.False(load._isLoadingScreen);
        Assert.False(((Camera)Build.Get(load, "_renderLoadSceneCamera")).enabled);
        Assert.Equal(0f, fade.alpha);
        Assert.Equal(new Vector3(0, 0, 8.75f), cursor.position);
    }

    [Fact]
    public void HubHelpers_RotateTheDisc_FollowTheCamera_AndScaleTheFlare()
    {
        EnterAs();
        Transform platform = GameObject.Find("_movingPlatform").transform;
        Quaternion turned = platform.rotation;
        Step(1f);
        // The disc turns more than 20 degrees in a second. The skybox camera sits at the main
        // camera's position scaled by 1/100. The flare's scale is the camera-to-lamp distance
        // clamped to between 6.5 and 25.5.
        Assert.True(Quaternion.Angle(turned, platform.rotation) > 20f);
        Transform camera = CameraFunction._current._mainCamera.transform;
        Assert.Equal(camera.position / 100f, GameObject.Find("_skyboxCamera").transform.localPosition);
        float distance = Vector3.Distance(camera.position, GameObject.Find("_lamp").transform.position);
        Assert.Equal(Mathf.Clamp(distance, 6.5f, 25.5f), GameObject.Find("_flare").transform.localScale.x, 3);
    }

    [Fact]
    public void FloatingExpNumber_Spirals_ThenFlattensAndRises_AndGoes()
    {
        var stats = EnterAs().GetComponent<PlayerStats>();
        stats.GainExp(10, 1);
        Step(1f);
        FloatingValue number = Object.FindObjectsOfType<FloatingValue>().Single();
        Assert.Equal("+10 EXP", number.GetComponent<TextMeshPro>().text);
        // After 1 s the '+10 EXP' number is narrower than it is tall. It then rises 3.5 units per
        // second (1.05 in 0.3 s) and is destroyed within another 0.3 s.
        Assert.True(number.transform.localScale.x < number.transform.localScale.y);
        float height = number.transform.position.y;
        Step(0.3f);
        Assert.Equal(height + 3.5f * 0.3f, number.transform.position.y, 3);
        Step(0.3f);
        Assert.False(number);
    }

    [Fact]
    public void MenuElement_SlidesTheTabMenuInAndOut()
    {
        EnterAs();
        var dolly = (MenuElement)Build.Get(TabMenu._current, "_dollyElement");
        var rect = (RectTransform)dolly.transform;
        // The dolly rests at y -1080, slides to near 0 within 0.5 s of the menu opening, and
        // returns below -1000 when it closes.
        Assert.Equal(new Vector2(0, -1080), rect.anchoredPosition);
        Press(KeyCode.Tab);
        Step(0.5f);
        Assert.True(rect.anchoredPosition.y > -20f);
        Press(KeyCode.Tab);
        Step(0.5f);
        Assert.True(rect.anchoredPosition.y < -1000f);
    }

    [Fact]
    public void TextureFilterKeys_SwitchTheColourAdjustTextures()
    {
        EnterAs();
        Texture eyes = GameManager._current._cachedScriptableRaces[0]._eyeTextures[0];
        // P sets point filtering with anisotropy 16 on the race's eye texture, and O returns it to
        // bilinear.
        Press(KeyCode.P);
        Assert.Equal(FilterMode.Point, eyes.filterMode);
        Assert.Equal(16, eyes.anisoLevel);
        Press(KeyCode.O);
        Assert.Equal(FilterMode.Bilinear, eyes.filterMode);
    }
}
