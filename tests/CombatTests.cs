/*
 * Tests combat for a character entered into the hub: drawing and sheathing with Z, the melee
 * combo, air and bow attacks, lock-on with the right mouse button, creep hits on the player, the
 * damage rules and casting from the action bar. The constructor seeds Random with 7, then creates
 * and enters Ada, so every test starts in game with the same rolls. Tests spawn creeps at an
 * offset from the player with Creep, drive keys and the mouse through Input, and read animator
 * layer states, health, mana and conditions. Creeps start at 5 health and the player at 100, the
 * baselines the asserts compare against.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CombatTests : GameTest
{
    readonly Player player;
    PlayerCombat Combat => player.GetComponent<PlayerCombat>();
    Animator Anim => player.GetComponent<PlayerVisual>()._visualAnimator;
    /// <summary>
    /// The player's own StatusEntity, holding its health, mana and active conditions.
    /// </summary>
    StatusEntity Me => player.GetComponent<StatusEntity>();
    PlayerTargeting Targeting => player.GetComponent<PlayerTargeting>();
    /// <summary>
    /// Text of the error prompt, where refused actions such as "On Cooldown" and "No Skill" are
    /// shown.
    /// </summary>
    static string Prompt => ((Text)Build.Get(ErrorPromptTextManager.current, "errorPromptText")).text;
    /// <summary>
    /// True while any TextMeshPro in the scene reads "miss", the floating text shown for an evaded
    /// or zero-damage hit.
    /// </summary>
    static bool MissShown => Object.FindObjectsOfType<TextMeshPro>().Any(t => t.text == "miss");

    public CombatTests()
    {
        Random.InitState(7); // damage rolls and creep jumps repeat
        Create("Ada", 0.6f);
        player = Enter();
    }

    /// <summary>Spawns a creep in the player's map, as CreepSpawner.Init_SpawnCreep does.</summary>
    StatusEntity Creep(Vector3 offset)
    {
        GameObject go = Object.Instantiate(AtlyssNetworkManager._current._networkObjectLibrary._creepObjects[0]);
        go.transform.position = player.transform.position + offset;
        go.GetComponent<BasicCreep>()._scriptableCreep = GameManager._current._cachedScriptableCreeps[0];
        // The creep is moved into the player's scene before NetworkServer.Spawn so it lives in the
        // same map scene as the player; the half-second Step after spawning lets it settle before
        // the test acts.
        SceneManager.MoveGameObjectToScene(go, player.gameObject.scene);
        NetworkServer.Spawn(go);
        Step(0.5f);
        return go.GetComponent<StatusEntity>();
    }

    void BuyBow()
    {
        // The bow costs currency, so 50 is set first; the following tests expect the bow to be
        // equipped afterwards, since their first click is a bow attack.
        player.GetComponent<PlayerInventory>()._currentCurrency = 50;
        player.GetComponent<PlayerInventory>().Cmd_GetItem(new ItemStruct { _itemName = "Wooden Bow", _itemQuantity = 1 }, 0, true);
    }

    static void Click()
    {
        // The button is held for 0.3 s so the attack input is seen across several frames before
        // release.
        Input.Press(KeyCode.Mouse0);
        Step(0.3f);
        Input.Release(KeyCode.Mouse0);
    }

    [Fact]
    public void Z_DrawsAndSheathesTheWeapon_AfterTheBuffer()
    {
        // The first Z draws (Hold_Unarmed on layer 2) and an immediate second Z is ignored; after
        // 6.6 s Z sheathes, and after another 6.6 s a left click alone draws the weapon again.
        Press(KeyCode.Z);
        Assert.Equal(WeaponSheathCondition.Unsheathed, Combat._currentSheathCondition);
        Assert.Equal("Hold_Unarmed", Anim.CurrentState(2));
        Press(KeyCode.Z);
        Assert.Equal(WeaponSheathCondition.Unsheathed, Combat._currentSheathCondition);
        Step(6.6f);
        Press(KeyCode.Z);
        Assert.Equal(WeaponSheathCondition.Sheathed, Combat._currentSheathCondition);
        Assert.Equal("PutAway_Unarmed", Anim.CurrentState(2));
        Step(6.6f);
        Press(KeyCode.Mouse0);
        Assert.Equal(WeaponSheathCondition.Unsheathed, Combat._currentSheathCondition);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Melee_HitsTheCreepInFront_AndTagsIt()
    {
        // Two units ahead is within reach of an unarmed swing.
        StatusEntity creep = Creep(Vector3.forward * 2);
        Press(KeyCode.Z);
        Click();
        Assert.Equal("Unarmed_atk1", Anim.CurrentState(3));
        Assert.True(creep._currentHealth < 5);
        Assert.Equal(player, creep.GetComponent<Creep>()._playerTagged);
        Assert.Empty(Errors);
    }

    [Fact]
    public void HitCreep_ShowsItsHealthBar_UnlessItsDataHidesIt()
    {
        StatusEntity creep = Creep(Vector3.forward * 2);
        var bar = (GameObject)Build.Get(creep, "_healthBarObject");
        Press(KeyCode.Z);
        Click();
        Assert.True(bar.activeSelf);
        // Turning _showHealthBar off in the creep's data hides the bar on the next frame, so
        // visibility is re-evaluated from the data after the hit and not only set once.
        creep.GetComponent<Creep>()._scriptableCreep._showHealthBar = false;
        Engine.Step(Frame);
        Assert.False(bar.activeSelf);
    }

    [Fact]
    public void Melee_ComboRunsThreeSwings_AndRestartsAfterAPause()
    {
        Press(KeyCode.Z);
        Input.Press(KeyCode.Mouse0);
        // With the button held, the animator is sampled at 0.1 s and then every 0.8 s, giving
        // atk1, atk2, atk3 and atk1 again: the combo is three swings long and wraps.
        var swings = Enumerable.Range(0, 4).Select(i => { Step(i == 0 ? 0.1f : 0.8f); return Anim.CurrentState(3); }).ToArray();
        Input.Release(KeyCode.Mouse0);
        Assert.Equal(new[] { "Unarmed_atk1", "Unarmed_atk2", "Unarmed_atk3", "Unarmed_atk1" }, swings);
        // A 0.7 s pause keeps the combo going, so the next click gives atk2; after a 1.5 s pause
        // the combo has reset and a click starts again at atk1.
        Step(0.7f);
        Click();
        Assert.Equal("Unarmed_atk2", Anim.CurrentState(3));
        Step(1.5f);
        Click();
        Assert.Equal("Unarmed_atk1", Anim.CurrentState(3));
    }

    [Fact]
    public void AirAttack_HitsFromAJump_AndLandsSoftly()
    {
        StatusEntity creep = Creep(Vector3.forward * 2);
        Press(KeyCode.Z);
        // Space jumps, and a click while airborne gives attack4 with _isAirAttack set; two seconds
        // later the land state airLand is playing.
        Press(KeyCode.Space);
        Click();
        Assert.Equal("attack4", Anim.CurrentState(3));
        Assert.True(Anim.GetBool("_isAirAttack"));
        Assert.True(creep._currentHealth < 5);
        Step(2f);
        Assert.Equal("airLand", Anim.CurrentState(3));
    }

    [Fact]
    public void Ranged_ShotHitsTheCreepAhead_AndRemovingTheBowBringsBackThePunches()
    {
        BuyBow();
        StatusEntity creep = Creep(Vector3.forward * 10);
        ((ScriptableBasicCreep)creep.GetComponent<BasicCreep>()._scriptableCreep)._chanceToJumpAtTarget = 0; // the shot creep charges but does not hit into the punches
        Press(KeyCode.Z);
        Click();
        Assert.Equal("Bow_atk1", Anim.CurrentState(3));
        Assert.True(creep._currentHealth < 5);
        Step(1f);
        // Opens the tab menu at page 3, highlights the single equipped entry and right-clicks it
        // to take the bow off, then Tab closes the menu so the left clicks that follow are
        // attacks.
        OpenTabMenuAt(3);
        TabMenu._current._equipCell._listDataEntries.Single().ListEntry_isHighlighted(true);
        Press(KeyCode.Mouse1);
        Press(KeyCode.Tab);
        StatusEntity near = Creep(Vector3.forward * 2);
        Input.Press(KeyCode.Mouse0);
        var swings = Enumerable.Range(0, 3).Select(i => { Step(i == 0 ? 0.1f : 0.8f); return Anim.CurrentState(3); }).ToArray();
        Input.Release(KeyCode.Mouse0);
        Assert.Equal(new[] { "Unarmed_atk1", "Unarmed_atk2", "Unarmed_atk3" }, swings);
        Assert.True(near._currentHealth < 5);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LockedOnBow_HitsTheTarget()
    {
        BuyBow();
        StatusEntity creep = Creep(Vector3.forward * 10);
        // The right click locks onto the creep ten units ahead before the weapon is drawn, and the
        // shot still damages it.
        Press(KeyCode.Mouse1);
        Press(KeyCode.Z);
        Click();
        Assert.True(Targeting._isTargetingEntity);
        Assert.True(creep._currentHealth < 5);
    }

    [Fact]
    public void Melee_MissesAnEvasiveCreep()
    {
        StatusEntity creep = Creep(Vector3.forward * 2);
        // An evasion chance of 1 makes every swing miss: health stays at 5 and the miss text
        // appears.
        creep.GetComponent<Creep>()._evasionChance = 1;
        Press(KeyCode.Z);
        Click();
        Assert.Equal(5, creep._currentHealth);
        Assert.True(MissShown);
    }

    [Fact]
    public void RightClick_LocksOnTheCreep_AndTurnsThePlayer_ThenReleases()
    {
        StatusEntity creep = Creep(Vector3.right * 10);
        Press(KeyCode.Mouse1);
        Step(0.5f);
        Assert.True(Targeting._isTargetingEntity);
        Assert.True(creep._isTargeted);
        Assert.Equal(creep.netIdentity, Targeting._syncSelectedEntity);
        // The creep is ten units to the right, so lock-on must turn the player to face +x, a dot
        // product above 0.99.
        Assert.True(Vector3.Dot(player.transform.forward, Vector3.right) > 0.99f);
        Press(KeyCode.Mouse1);
        Assert.False(Targeting._isTargetingEntity);
        Assert.False(creep._isTargeted);
        Assert.Null(Targeting._syncSelectedEntity);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LockOn_EndsWhenTheTargetIsOutOfRange_OrDead()
    {
        StatusEntity creep = Creep(Vector3.forward * 10);
        Press(KeyCode.Mouse1);
        // Moving the creep 30 units further ends lock-on within 0.5 s; once moved back it can be
        // locked again, and dropping its health to 0 ends the lock within 0.1 s.
        creep.transform.position += Vector3.forward * 30;
        Step(0.5f);
        Assert.False(Targeting._isTargetingEntity);
        creep.transform.position -= Vector3.forward * 30;
        Step(0.1f);
        Press(KeyCode.Mouse1);
        Assert.True(Targeting._isTargetingEntity);
        creep._currentHealth = 0;
        Step(0.1f);
        Assert.False(Targeting._isTargetingEntity);
    }

    [Fact]
    public void CreepHit_HurtsThePlayer_KnocksBack_ForAShortWindow()
    {
        Creep(Vector3.forward * 2);
        Press(KeyCode.Z);
        Click();
        float z = player.transform.position.z;
        // Steps one frame at a time, up to 600 frames, until the provoked creep's hit lands, so
        // the test does not depend on exactly when the creep attacks.
        for (int i = 0; i < 600 && !player._isHurt; i++) Engine.Step(Frame);
        Assert.True(player._isHurt);
        Assert.True(Me._currentHealth < 100);
        Assert.Equal("hurtKnocked", Anim.CurrentState(1));
        Step(0.2f);
        Assert.False(player._isHurt);
        // The creep stands on +z, so the knockback must have pushed the player more than one unit
        // towards -z.
        Assert.True(player.transform.position.z < z - 1);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TakeDamage_ZeroIsAMiss_HurtWindowIgnoresHits_HealthStopsAtZero()
    {
        // Zero damage counts as a miss: miss text, no hurt state, health unchanged.
        player.TakeDamage(new DamageStruct { _damageValue = 0 });
        Assert.True(MissShown);
        Assert.False(player._isHurt);
        Assert.Equal(100, Me._currentHealth);
        // Two hits of 10 back to back lower health only to 90, because the second lands inside the
        // hurt window; after 0.2 s the window has ended and 500 damage stops health at 0 rather
        // than going negative.
        player.TakeDamage(new DamageStruct { _damageValue = 10 });
        player.TakeDamage(new DamageStruct { _damageValue = 10 });
        Assert.Equal(90, Me._currentHealth);
        Step(0.2f);
        player.TakeDamage(new DamageStruct { _damageValue = 500 });
        Assert.Equal(0, Me._currentHealth);
    }

    [Fact]
    public void ActionKey_CastsTheSkill_ThenGlobalCooldown_AndEmptySlots()
    {
        // One cooldown overlay per action slot; index 0 belongs to the slot bound to key 1.
        var overlay = ((Image[])Build.Get(Object.FindObjectOfType<ActionBarManager>(), "_skillCoolDowns"))[0];
        // Key 1 casts the first skill: mana drops to 40 and Regeneration is applied; pressing
        // again is refused with "On Cooldown" without spending mana, and after one second the
        // overlay is hidden.
        Press(KeyCode.Alpha1);
        Assert.Equal(40, Me._currentMana);
        Assert.Contains("Regeneration", Me._syncConditions);
        Assert.True(overlay.enabled);
        Press(KeyCode.Alpha1);
        Assert.Equal("On Cooldown", Prompt);
        Assert.Equal(40, Me._currentMana);
        Step(1f);
        Assert.False(overlay.enabled);
        // Keys 2 and 6 hit empty slots and are refused with "No Skill".
        Press(KeyCode.Alpha2);
        Assert.Equal("No Skill", Prompt);
        Step(1f);
        Press(KeyCode.Alpha6);
        Assert.Equal("No Skill", Prompt);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ActionKey_LeavesAnotherPlayersCopyAlone()
    {
        // A second player object is spawned in the same scene and set In_Game; pressing 1 must
        // cast only for the local player, so only Me loses mana and the other copy is not casting.
        GameObject other = Object.Instantiate(AtlyssNetworkManager._current.playerPrefab);
        SceneManager.MoveGameObjectToScene(other, player.gameObject.scene);
        NetworkServer.Spawn(other);
        other.GetComponent<Player>()._currentGameCondition = GameCondition.In_Game;
        Step(0.1f);
        Press(KeyCode.Alpha1);
        Assert.Equal(40, Me._currentMana);
        Assert.False(other.GetComponent<PlayerCasting>().isCasting);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Cast_NeedsTheMana_AndMoreHealthThanItsCost()
    {
        // The first loadout skill is the one key 1 casts; its healthCost is changed on the shared
        // skill data below.
        ScriptableSkill mend = player.GetComponent<PlayerCasting>()._skillLoadout[0];
        // With 5 mana the cast is refused and nothing changes.
        Me._currentMana = 5;
        Press(KeyCode.Alpha1);
        Assert.Equal(5, Me._currentMana);
        Assert.Empty(Me._syncConditions);
        Me._currentMana = 50;
        // A health cost of 100 equals full health and is refused, as casting needs more health
        // than the cost.
        mend.healthCost = 100;
        Step(1f);
        Press(KeyCode.Alpha1);
        Assert.Equal(100, Me._currentHealth);
        Assert.Empty(Me._syncConditions);
        mend.healthCost = 30;
        Step(1f);
        Press(KeyCode.Alpha1);
        // With cost 30 the cast succeeds: 100 - 30 = 70 health, plus 5 from the first Regeneration
        // tick gives 75, and mana goes from 50 to 40.
        Assert.Equal(100 - 30 + 5, Me._currentHealth); // with the first Regeneration tick
        Assert.Equal(40, Me._currentMana);
    }
}
