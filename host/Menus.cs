// The main scene's menus and screens: the menu object (main menu, character select and creation),
// the profile manager, the host console, the load screen, the camera, the in-game HUD, the tab menu
// with its cells, the action bar and the error prompt.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class Menus
{
    /// <summary>A menu element that slides between its shown and hidden place.</summary>
    static MenuElement Element(Transform parent, string name) =>
        Set(Set(Child<MenuElement>(parent, name), "rectValue", new[] { Vector2.zero, new Vector2(0, -1080) }), "lerpSpeed", 12f);

    public static void Build(Assets assets)
    {
        // The canvas is a root object, as are the profile manager and the camera. Each root is
        // filled at the end.
        var ui = Obj("_mainCanvas", null).transform;

        var profiles = Obj("_profileDataManager", null, typeof(ProfileDataManager)).GetComponent<ProfileDataManager>();
        var menu = Obj("_mainMenuManager", ui, typeof(MainMenuManager), typeof(CharacterSelectManager), typeof(CharacterCreationManager));
        var select = menu.GetComponent<CharacterSelectManager>();
        var create = menu.GetComponent<CharacterCreationManager>();
        Set(profiles, "_charSelectManager", select);
        Set(select, "_characterSelectPrefab", assets.CharacterSlotPrefab);
        create._charSelectManager = select;
        create._scriptablePlayerRaces = assets.Races;
        // One display model per race, each an instance of the race model prefab under the menu
        // object.
        create._raceDisplayModels = assets.Races.Select(r => Object.Instantiate(assets.RaceModelPrefab, menu.transform).GetComponent<PlayerRaceModel>()).ToArray();
        // Four customization tabs, named _customizationTab0 to _customizationTab3.
        Set(create, "_customizationTabs", Enumerable.Range(0, 4).Select(i => Element(menu.transform, "_customizationTab" + i)).ToArray());

        var console = Obj("_hostConsole", ui, typeof(HostConsole), typeof(ConsoleCommandManager)).GetComponent<HostConsole>();
        Set(console, "_hostConsoleElement", Element(console.transform, "_hostConsoleElement"));
        Set(console, "_peerListDataEntryPrefab", assets.PeerRowPrefab);
        Set(console, "_instanceListDataEntryPrefab", assets.InstanceRowPrefab);
        Set(console, "_consoleLogContent", Scroll(console.transform));

        var load = Obj("_loadSceneManager", ui, typeof(LoadSceneManager)).GetComponent<LoadSceneManager>();
        var cursor = Child<Rigidbody>(load.transform, "_loadCursor");
        cursor.useGravity = false;
        cursor.drag = 5;
        Set(load, "_loadCursorRb", cursor);
        var camera = Obj("_cameraFunction", null, typeof(CameraFunction));
        camera.GetComponent<CameraFunction>().step = 10;
        camera.GetComponent<CameraFunction>().inputSensitivity = 2;
        Obj("_errorPromptTextManager", ui, typeof(ErrorPromptTextManager));
        Obj("_actionBarManager", ui, typeof(ActionBarManager));

        var hud = Obj("_inGameUI", ui, typeof(InGameUI)).GetComponent<InGameUI>();
        Set(hud, "_zoneTypeGradients", new TMP_ColorGradient[3]);
        Set(hud, "_contextPromptElement", Element(hud.transform, "_contextPromptElement"));
        Set(hud, "_conditionIconPrefab", assets.ConditionIconPrefab);

        var tab = Obj("_tabMenu", ui, typeof(TabMenu)).GetComponent<TabMenu>();
        Set(tab, "_dollyElement", Element(tab.transform, "_dollyElement"));
        Set(tab, "_weightDisplayElement", Element(tab.transform, "_weightDisplayElement"));
        foreach (var b in new[] { "_button_previousCell", "_button_nextCell" })
            Set(tab, b, Child<Text>(Child<Button>(tab.transform, b).transform, "_text").GetComponentInParent<Button>());
        var stats = Child<StatsMenuCell>(tab.transform, "_statsCell");
        stats._listDataObject_prefab = assets.AttributeRowPrefab;
        var skills = Child<SkillsMenuCell>(tab.transform, "_skillsCell");
        var items = Child<ItemMenuCell>(tab.transform, "_itemCell");
        items._listDataObject_prefab = assets.ItemRowPrefab;
        Set(items, "_itemCell_quantityDropPromptElement", Element(items.transform, "_quantityDropPrompt"));
        var equip = Child<EquipMenuCell>(tab.transform, "_equipCell");
        equip._listDataObject_prefab = assets.ItemRowPrefab;
        // Same slot order as the player's equips: the ArmorType names, then Weapon and Shield.
        Set(equip, "_equipSlots", System.Enum.GetNames(typeof(ArmorType)).Concat(new[] { "Weapon", "Shield" }).Select(n => new EquipMenuCell_EquipSlot
        {
            _equipSlot_tag = n,
            _equipSlot_Icon = Child<Image>(equip.transform, n + "_icon"),
            _equipSlot_Button = Child<Button>(equip.transform, n + "_button"),
        }).ToArray());
        // Seven filter buttons, all left empty.
        Set(equip, "_equipFilterButtons", new Button[7]);
        // The prompt button array must already exist on the new component with at least one slot,
        // or this line throws.
        equip._menuCellPromptButtons[0] = Child<Text>(Child<Button>(equip.transform, "_promptButton").transform, "_text").GetComponentInParent<Button>();
        var cells = new TabMenuCell[] { stats, skills, items, equip };
        foreach (var c in cells) c._menuCellPromptElement = Element(c.transform, "_promptElement");
        // Tags go by position, so they must follow the order of cells.
        for (int i = 0; i < cells.Length; i++) cells[i]._menuCell_tag = new[] { "STATS", "SKILLS", "ITEMS", "EQUIPMENT" }[i];
        Set(tab, "_menuCells", cells);

        // Filled last, so the references set above are kept and only empty ones are filled.
        foreach (var root in new[] { ui.gameObject, profiles.gameObject, camera })
            Fill(root);
    }

    static ScrollRect Scroll(Transform parent)
    {
        var s = Child<ScrollRect>(parent, "_scrollRect");
        s.verticalScrollbar = Child<Scrollbar>(s.transform, "_scrollbar");
        return s;
    }
}
