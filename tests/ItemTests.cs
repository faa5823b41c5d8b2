/*
 * Exercises pickup, inventory stacking, buying, dropping, equipping, the tab menu and ground items
 * for one hosted player made in the constructor with Create and Enter. Items reach the world
 * through GameManager.SpawnItemObject one unit in front of the player, or go straight into the
 * inventory through Cmd_GetItem. The tests then drive the interact key, tab menu rows and prompt
 * methods. They read the inventory, equipment slots, chat log and ground objects back. A freshly
 * spawned item is waited on for two seconds before the interact key works.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemTests : GameTest
{
    /// <summary>
    /// Set by the constructor for each test; every helper below reads components off this player.
    /// </summary>
    readonly Player _player;
    PlayerInventory Inv => _player.GetComponent<PlayerInventory>();
    static TabMenu Tab => TabMenu._current;
    /// <summary>
    /// Joins the game logic messages with '|', so a test can check that two messages came one right
    /// after the other.
    /// </summary>
    string Log => string.Join("|", _player.GetComponent<ChatBehaviour>()._gameLogicMessages);
    static ItemObject[] Ground => Object.FindObjectsOfType<ItemObject>();
    static string TagText(ItemObject i) => i.GetComponent<ItemObjectVisual>()._itemNameText.text;
    /// <summary>
    /// Finds a tab menu row by item name. First throws if the row is absent, which fails the test.
    /// </summary>
    ListDataEntry Row(TabMenuCell cell, string item) => cell._listDataEntries.First(r => ((ItemListDataEntry)r)._itemData._itemName == item);
    EquipData Slot(string tag) => _player.GetComponent<PlayerEquipment>()._equips.First(e => e._equipTag == tag);

    public ItemTests()
    {
        Create("Ada", 0.6f);
        _player = Enter();
    }

    /// <summary>
    /// Every spawned stack gets a max quantity of 99 and an attack of 2. The tests pass a null name
    /// with a currency amount to drop currency instead of an item.
    /// </summary>
    void Spawn(string item, int quantity, int currency = 0, NetworkIdentity tag = null) => GameManager._current.SpawnItemObject(
        new ItemStruct { _itemName = item, _itemQuantity = quantity, _itemMaxQuantity = 99, _attack = 2 }, tag, _player.transform.position + Vector3.forward, currency, _player.gameObject.scene);

    /// <summary>Drops the item beside the player and picks it up with the interact key.</summary>
    void Get(string item, int quantity) { Spawn(item, quantity); Step(2f); Press(KeyCode.F); Step(1f); }

    /// <summary>
    /// Requests one unit through the inventory command. The tests show this charges a price (50 for
    /// Slime Gel) and is refused when the purse is short.
    /// </summary>
    void Buy(string item) { Inv.Cmd_GetItem(new ItemStruct { _itemName = item, _itemQuantity = 1 }, 0, false); Step(0.1f); }

    [Fact]
    public void Pickup_ByTheInteractKey_FillsInventoryAndPurse()
    {
        Spawn("Slime Gel", 2);
        Spawn(null, 0, 120);
        Step(2f);
        // Two presses are needed, one per object, the second half a second after the first.
        Press(KeyCode.F);
        Step(0.5f);
        Press(KeyCode.F);
        Step(1f);
        Assert.Equal(2, Inv._heldItems.Single(i => i._itemName == "Slime Gel")._quantity);
        Assert.Equal(120, Inv._currentCurrency);
        Assert.Contains("Got Slime Gel. (+2)", Log);
        Assert.Contains("Picked up Currency. (+120)", Log);
        Assert.Empty(Ground);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Pickup_WaitsForTheToss_AndForAnotherPlayersTagToRunOut()
    {
        Spawn("Slime Gel", 1);
        // Pressed at once, before the two-second wait the other tests use, so nothing is picked up
        // yet.
        Press(KeyCode.F);
        Assert.Empty(Inv._heldItems);
        Step(2f);
        Press(KeyCode.F);
        Step(1f);
        Assert.Single(Inv._heldItems);
        // Tagging with the map instance's identity marks the drop as belonging to someone other
        // than this player.
        Spawn("Wooden Sword", 1, 0, AtlyssNetworkManager._current._mapInstanceManager._loadedInstances[0].netIdentity);
        // At 1.8 s plus the two frames of the press, the tag still blocks pickup. 0.3 s later it
        // is cleared, so it runs out a little past 2 s.
        Step(1.8f);
        Press(KeyCode.F);
        Assert.Single(Inv._heldItems);
        Step(0.3f);
        Assert.Null(Ground.Single()._taggedID);
        Press(KeyCode.F);
        Step(1f);
        Assert.Equal(2, Inv._heldItems.Count);
    }

    [Fact]
    public void GetItem_StacksUpToTheMax_EquipmentApart_AndAPriceNeedsCurrency()
    {
        // With an empty purse the purchase is refused and the 50 price is named.
        Buy("Slime Gel");
        Assert.Contains("Not enough Currency. (REQ: 50)", Log);
        Inv._currentCurrency = 100;
        Buy("Slime Gel");
        Buy("Slime Gel");
        Assert.Equal(0, Inv._currentCurrency);
        Assert.Contains("Purchased Slime Gel (+1) for 50 Currency.", Log);
        // The two bought gels form a stack of 2 and 96 more make 98. 2 more fill it to 99, with 1
        // spilling into a new stack, and the last 1 brings that stack to 2. Each sword keeps its
        // own stack, giving 99, 2, 1, 1.
        Get("Slime Gel", 96);
        Get("Slime Gel", 2);
        Get("Slime Gel", 1);
        Get("Wooden Sword", 1);
        Get("Wooden Sword", 1);
        Assert.Equal(new[] { 99, 2, 1, 1 }, Inv._heldItems.Select(i => i._quantity));
        Inv._currentCurrency = 50;
        // Unlike Spawn, Buy sets no attack in the struct it sends, so the stats checked below do
        // not come from the caller.
        Buy("Cloth Shirt");
        ItemData shirt = Inv._heldItems.Single(i => i._itemName == "Cloth Shirt");
        Assert.Equal((1, 1), (shirt._attack, shirt._defense)); // within the shirt's stat range
    }

    [Fact]
    public void Drop_AQuantity_TheWholeStack_AndCurrency_PutsObjectsOnTheGround()
    {
        Get("Slime Gel", 5);
        Inv._currentCurrency = 40;
        OpenTabMenuAt(2);
        Row(Tab._itemCell, "Slime Gel").ListEntry_isHighlighted(true);
        // Holding Q for 0.3 s drops a single unit, turning 5 into 4.
        Input.Press(KeyCode.Q);
        Step(0.3f);
        Input.Release(KeyCode.Q);
        Assert.Equal(4, Inv._heldItems[0]._quantity);
        Step(0.5f);
        ((InputField)Build.Get(Tab._itemCell, "_itemCell_quantityDropInputField")).text = "2";
        Tab._itemCell.PromptCmd_DropItemQuantity_InputField(0);
        Step(0.6f);
        Assert.Equal(2, Inv._heldItems[0]._quantity);
        ((InputField)Build.Get(Tab._itemCell, "_itemCell_quantityDropInputField")).text = "50";
        // 50 exceeds the 2 left, so the whole stack goes. Dropping 500 from a purse of 40 drops
        // all 40. The ground ends with one currency bag, one single gel and two stacks of two.
        Tab._itemCell.PromptCmd_DropItemQuantity_InputField(0);
        Inv.Cmd_DropCurrency(500);
        Step(0.2f);
        Assert.Empty(Inv._heldItems);
        Assert.Empty(Tab._itemCell._listDataEntries);
        Assert.Equal(0, Inv._currentCurrency);
        Assert.Equal(new[] { "40 Currency", "Slime Gel", "Slime Gel x2", "Slime Gel x2" }, Ground.Select(TagText).OrderBy(t => t));
        Assert.Contains("Dropped Slime Gel. (-2)|Dropped 40 Currency.", Log);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Equip_ByRightClick_FillsTheSlot_ShowsIt_AddsItsStats_AndTogglesOff()
    {
        Get("Cloth Shirt", 1);
        OpenTabMenuAt(3);
        // Get spawns the shirt with an attack of 2, the amount the stat must rise by once it is
        // worn.
        int attack = _player.GetComponent<PlayerStats>()._statStruct._attack;
        Row(Tab._equipCell, "Cloth Shirt").ListEntry_isHighlighted(true);
        Press(KeyCode.Mouse1);
        var body = _player.GetComponentInChildren<PlayerRaceModel>()._armorBodyMesh.materials[0];
        var icon = ((EquipMenuCell_EquipSlot[])Build.Get(Tab._equipCell, "_equipSlots")).First(s => s._equipSlot_tag == "Chest")._equipSlot_Icon;
        Assert.Equal("Cloth Shirt", Slot("Chest")._scriptableEquip._itemName);
        Assert.Equal(((ScriptableArmor)GameManager._current.LocateItem("Cloth Shirt"))._armorTexture, body.mainTexture);
        Assert.Equal(attack + 2, _player.GetComponent<PlayerStats>()._statStruct._attack);
        Assert.True(icon.enabled);
        Assert.Contains("Equipped Cloth Shirt.", Log);
        Step(0.3f);
        // A second right click on the same highlighted row takes the shirt off, and each effect of
        // equipping is checked reversed.
        Press(KeyCode.Mouse1);
        Assert.Null(Slot("Chest")._heldItem);
        Assert.False(Inv._heldItems[0]._isEquipped);
        Assert.Equal(attack, _player.GetComponent<PlayerStats>()._statStruct._attack);
        Assert.False(icon.enabled);
        Assert.Contains("Removed Cloth Shirt.", Log);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Equip_SwapsTheSlotsItem_RefusesBelowTheLevel_AndDroppingUnequips()
    {
        Get("Wooden Sword", 1);
        Get("Wooden Bow", 1);
        Get("Wooden Shield", 1);
        OpenTabMenuAt(3);
        // The sword at row 0 is equipped first, so picking the bow from its prompt swaps the bow
        // into the Weapon slot and clears the sword's equipped flag.
        Tab._equipCell.PromptCmd_EquipItem(0);
        Step(0.4f);
        Row(Tab._equipCell, "Wooden Bow").InGameUICells_InitPrompt();
        Assert.Equal("Equip", Tab._equipCell._menuCellPromptButtons[0].GetComponentInChildren<Text>().text);
        Tab._equipCell.PromptCmd_EquipItem(Tab._selectedListID);
        Step(0.4f);
        Assert.Equal("Wooden Bow", Slot("Weapon")._heldItem._itemName);
        Assert.False(Inv._heldItems[0]._isEquipped);
        // Equipping row 0 again replaces the bow, and the bow's particle effect under the bullet
        // position must go with it.
        Tab._equipCell.PromptCmd_EquipItem(0);
        Step(0.4f);
        Assert.Empty(_player.GetComponent<PlayerCombat>()._rangeWeaponBulletPos.GetComponentsInChildren<ParticleSystem>()); // the bow's arrow went with it
        // The shield asks for level 2, so the level 1 player is refused and the Shield slot stays
        // empty.
        Tab._equipCell.PromptCmd_EquipItem(2);
        Step(0.4f);
        Assert.Contains("Cannot equip, not high enough level. (REQ LVL: 2)", Log);
        Assert.Null(Slot("Shield")._scriptableEquip);
        // Dropping the equipped sword at inventory index 0 empties the Weapon slot and leaves two
        // rows in the equip list.
        Inv.Cmd_DropItem(0, 0);
        Step(0.1f);
        Assert.Null(Slot("Weapon")._heldItem);
        Assert.Equal(2, Tab._equipCell._listDataEntries.Count);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TabMenu_OpensWithTheKey_PagesThroughCells_AndFiltersEquipment()
    {
        Get("Slime Gel", 3);
        Get("Wooden Sword", 1);
        Get("Cloth Shirt", 1);
        Press(KeyCode.Tab);
        Assert.True(Tab._isOpen);
        Assert.True(_player._inUI);
        var next = (Button)Build.Get(Tab, "_button_nextCell");
        var previous = (Button)Build.Get(Tab, "_button_previousCell");
        Assert.False(previous.gameObject.activeSelf);
        Assert.Equal("SKILLS", next.GetComponentInChildren<Text>().text);
        // Five forward steps from cell 0 end at cell 3 and the next button hides, so paging stops
        // at the last cell instead of wrapping.
        for (int i = 0; i < 5; i++) Tab.SelectNextCell();
        Step(0.1f);
        Assert.Equal(3, Tab._CurrentCellSelection);
        Assert.True(Tab._equipCell._menuCellElement.isEnabled);
        Assert.False(Tab._statsCell._menuCellElement.isEnabled);
        Assert.False(next.gameObject.activeSelf);
        Assert.Equal("ITEMS", previous.GetComponentInChildren<Text>().text);
        // Only the gel is listed in the item cell; the sword and shirt appear in the equip cell.
        Assert.Equal("Slime Gel", Tab._itemCell._listDataEntries.Single()._dataNameText.text);
        // Filter 1 shows the sword and filter 4 the shirt, and the chosen filter's button stops
        // being interactable.
        Tab._equipCell.Set_EquipListFilter(1);
        Step(0.1f);
        Assert.True(Row(Tab._equipCell, "Wooden Sword").gameObject.activeSelf);
        Assert.False(Row(Tab._equipCell, "Cloth Shirt").gameObject.activeSelf);
        Assert.False(((Button[])Build.Get(Tab._equipCell, "_equipFilterButtons"))[1].interactable);
        Tab._equipCell.Set_EquipListFilter(4);
        Step(0.1f);
        Assert.False(Row(Tab._equipCell, "Wooden Sword").gameObject.activeSelf);
        Assert.True(Row(Tab._equipCell, "Cloth Shirt").gameObject.activeSelf);
        Press(KeyCode.Tab);
        Assert.False(Tab._isOpen);
    }

    [Fact]
    public void GroundItem_ShowsItsTag_Flashes_ThenDespawns()
    {
        Spawn("Slime Gel", 3);
        Step(1f);
        ItemObject item = Ground.Single();
        Assert.Equal("Slime Gel x3", TagText(item));
        // Timeline from spawn: the tag shows by 1 s, there is no flashing at 8 s, flashing by 9 s,
        // and the item is gone by 11.5 s.
        Step(7f);
        Assert.False(item.GetComponent<ItemObjectVisual>()._flashItemMesh);
        Step(1f);
        Assert.True(item.GetComponent<ItemObjectVisual>()._flashItemMesh);
        Step(2.5f);
        Assert.Empty(Ground);
    }

    [Fact]
    public void CurrencyBag_PicksItsIconByAmount()
    {
        // Sorted by amount, the four bags must show the sprite array in order, one icon for each
        // of 30, 75, 150 and 250.
        foreach (int amount in new[] { 30, 75, 150, 250 }) Spawn(null, 0, amount);
        Step(0.1f);
        var icons = (Sprite[])Build.Get(Ground[0].GetComponent<ItemObjectVisual>(), "_moneyBagSpriteIcons");
        var shown = Ground.OrderBy(g => g._currencyDropAmount).Select(g => ((SpriteRenderer)Build.Get(g.GetComponent<ItemObjectVisual>(), "_itemVisualSpriteRend")).sprite);
        Assert.Equal(icons, shown);
        Assert.Equal("250 Currency", TagText(Ground.OrderBy(g => g._currencyDropAmount).Last()));
    }
}
