using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that owns the menu: finds the local player, opens and closes the panel, pages between
/// cells and builds list entries for them.
/// </summary>
public class TabMenu : MonoBehaviour
{
    [HideInInspector] public StatsMenuCell _statsCell;
    [HideInInspector] public SkillsMenuCell _skillsCell;
    [HideInInspector] public ItemMenuCell _itemCell;
    [HideInInspector] public EquipMenuCell _equipCell;

    #region Singleton & Initialization
    public static TabMenu _current { get; private set; }
    private void Awake()
    {
        // A second instance destroys itself and skips cell lookup, so only the first menu keeps
        // references.
        if (_current == null) _current = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        Determine_MenuCells();
    }
    #endregion

    #region UI Parameters
    [Header("In-Game Menu UI Parameters")]
    [SerializeField] private MenuElement _dollyElement = null;
    [SerializeField] private CanvasGroup _baseCanvasGroup = null;
    #endregion

    #region Player Control
    private Player _mainPlayer = null;
    private PlayerInventory _pInventory = null;
    #endregion

    #region Menu Cells
    [Header("Menu Cells")]
    [SerializeField] private TabMenuCell[] _menuCells = new TabMenuCell[4];

    [SerializeField] private Vector3 _adjustedMousePosPromptSpawn = Vector3.zero;
    /// <summary>
    /// Fraction of screen width past which prompts spawn to the left of the cursor; 0.938 on a 1920
    /// px screen is about x = 1801.
    /// </summary>
    [SerializeField] private float _promptSpawnEdgeDetection = 0.938f;

    public int _selectedListID;

    private int _currentCellSelection;
    public int _CurrentCellSelection
    {
        get { return _currentCellSelection; }
        // Clamps rather than wraps: stepping past either end stays on the first or last cell.
        set
        {
            if (value < 0) value = 0;
            if (value > _menuCells.Length - 1) value = _menuCells.Length - 1;
            _currentCellSelection = value;
        }
    }
    #endregion

    #region Cell Control
    [Header("Item/Equip Cell Globals")]
    [SerializeField] private MenuElement _weightDisplayElement = null;
    [SerializeField] private Text _weightDisplayCounter = null;

    private bool _canClickOutPrompt = false;

    public bool _isOpen = false;
    #endregion

    #region Prompt Window Control
    [Header("Prompt Window")]
    [SerializeField] private Button _button_previousCell;
    [Header("Prompt Window")]
    [SerializeField] private Button _button_nextCell;
    private bool _promptOpen = false;
    #endregion

    // Locate our stat cell script, more efficient storing it than instantiating it every update call.
    private void Determine_MenuCells()
    {
        // Exact type match, so a subclass of one of these cells is not picked up.
        for (int i = 0; i < _menuCells.Length; i++)
        {
            if (_menuCells[i].GetType() == typeof(StatsMenuCell))
                _statsCell = (StatsMenuCell)_menuCells[i];

            if (_menuCells[i].GetType() == typeof(SkillsMenuCell))
                _skillsCell = (SkillsMenuCell)_menuCells[i];

            if (_menuCells[i].GetType() == typeof(ItemMenuCell))
                _itemCell = (ItemMenuCell)_menuCells[i];

            if (_menuCells[i].GetType() == typeof(EquipMenuCell))
                _equipCell = (EquipMenuCell)_menuCells[i];
        }
    }

    private void Update()
    {
        Handle_LocateMainPlayer();
        Handle_CellControl();
        Handle_PromptWindowControl();
    }

    #region Locate Player
    /// <summary>
    /// Until the local player exists, every frame hides the menu and clears all cell lists so no
    /// stale entries remain from a previous session.
    /// </summary>
    private void Handle_LocateMainPlayer()
    {
        if(_mainPlayer) return; // Don't waste frames.

        // Reset cell data.
        _baseCanvasGroup.alpha = 0f;
        _dollyElement.isEnabled = false;
        _isOpen = false;

        for (int i = 0; i < _menuCells.Length; i++)
        {
            _menuCells[i]._menuCellElement.isEnabled = false;
            _menuCells[i].Clear_ListData();
        }
       
        // We're using singleton because this script will need to be accessed by a lot of external triggers/functions for updating UI Data.
        if (Player._mainPlayer)
        {
            // Set our player, make our UI visible.
            _mainPlayer = Player._mainPlayer;
            _pInventory = _mainPlayer.GetComponent<PlayerInventory>();
            _baseCanvasGroup.alpha = 1f;

            // Select and activate current cell after a slight delay.
            // This makes sure that stats are being called in for each cell when they first boot up.
            _CurrentCellSelection = 0;
            DisableCellPromptWindows();
            // Delay gives the player's stats and inventory time to arrive before the attribute and
            // equip lists are built.
            Invoke(nameof(Create_AttributeListItems), 0.85f);
        }
    }
    #endregion

    #region Cell Control
    private void Handle_CellControl()
    {
        if (!_mainPlayer) return;

        // If we're buffering something in the player script, .i.e, if we're in the hub scene. then close this menu.
        // We shouldn't be able to access and modify stats in this scene type.
        if (_mainPlayer._bufferingStatus)
        {
            _isOpen = false;
            _dollyElement.isEnabled = false;

            return;
        }

        // Mirrors the panel state each frame so other scripts can read _isOpen.
        _isOpen = _dollyElement.isEnabled;

        if (Input.GetKeyDown(InputControlManager.current.statMenu))
        {
            // If we're trying to close this tab, disable and clear out any other residual prompt windows.
            if (_dollyElement.isEnabled)
            {
                _dollyElement.isEnabled = false;
                DisableCellPromptWindows();
            }
            else _dollyElement.isEnabled = true;
        }

        Update_DollyButtonControl();

        // Retrieve our seelected cell type. 
        _menuCells[_currentCellSelection]._menuCellElement.isEnabled = true;

        /// We're disabling all of the other selection cells so that only one cell will be visible at a time.
        for (int i = 0; i < _menuCells.Length; i++)
        {
            if(i != _currentCellSelection)
                if (_menuCells[i]._menuCellElement.isEnabled) _menuCells[i]._menuCellElement.isEnabled = false;
        }
    }

    // Show the previous/next cell buttons only when there is a cell to move to, labelled with that cell's tag.
    private void Update_DollyButtonControl()
    {
        if (_currentCellSelection <= 0) _button_previousCell.gameObject.SetActive(false);
        else _button_previousCell.gameObject.SetActive(true);

        if (_currentCellSelection >= _menuCells.Length - 1) _button_nextCell.gameObject.SetActive(false);
        else _button_nextCell.gameObject.SetActive(true);

        if (_currentCellSelection > 0)
            _button_previousCell.GetComponentInChildren<Text>().text = _menuCells[_currentCellSelection - 1]._menuCell_tag ?? "";

        if (_currentCellSelection < _menuCells.Length - 1)
            _button_nextCell.GetComponentInChildren<Text>().text = _menuCells[_currentCellSelection + 1]._menuCell_tag ?? "";
    }

    // Control our cell swapping ie:Inventory/Skills/Equipment. important to note that we have to disable our prompt windows before switchin cells.
    public void SelectNextCell()
    {
        DisableCellPromptWindows();
        _CurrentCellSelection++;
    }

    public void SelectPreviousCell()
    {
        DisableCellPromptWindows();
        _CurrentCellSelection--;
    }

    public void CanClickOutPrompt(bool isTrue) => _canClickOutPrompt = isTrue;
    #endregion

    #region Prompt Window Control
    public void DisableCellPromptWindows() => _promptOpen = false;

    private void Handle_PromptWindowControl()
    {
        if(!_mainPlayer) return;

        if (_canClickOutPrompt)
        {
            if (Input.GetMouseButtonDown(0))
                DisableCellPromptWindows();
        }
    }

    /// <summary>
    /// Called with an inventory index; the equip branch indexes _heldItems directly and throws if
    /// it is out of range.
    /// </summary>
    public void EnableCellPromptWindow(int _id)
    {
        _selectedListID = _id;

        // This should happen no matter what. Incase this new prompt will spawn in the same position as our old prompt.
        _menuCells[_currentCellSelection].transform.localScale = new Vector2(0, 2);
        _menuCells[_currentCellSelection]._menuCellElement.isEnabled = true;

        // Near the right edge the x offset is subtracted so the prompt opens to the cursor's left
        // and stays on screen.
        if (Input.mousePosition.x >= (Screen.width * _promptSpawnEdgeDetection))
        {
            Vector3 adjustedSpawnPos = new Vector3(Input.mousePosition.x + -_adjustedMousePosPromptSpawn.x,
                Input.mousePosition.y + _adjustedMousePosPromptSpawn.y,
                Input.mousePosition.z + _adjustedMousePosPromptSpawn.z);

            _menuCells[_currentCellSelection].gameObject.transform.position = adjustedSpawnPos;
        }
        else
        {
            Vector3 adjustedSpawnPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z) + _adjustedMousePosPromptSpawn;

            _menuCells[_currentCellSelection].gameObject.transform.position = adjustedSpawnPos;
        }

        // Equip Menu Cell Only:: Check if we already have this item selected. If we do then we know we can either equip/unequip it.
        if (_menuCells[_currentCellSelection] == _equipCell)
        {
            PlayerInventory pInventory = _mainPlayer.GetComponent<PlayerInventory>();

            if (pInventory._heldItems[_selectedListID]._isEquipped)
                _menuCells[_currentCellSelection]._menuCellPromptButtons[0].GetComponentInChildren<Text>().text = "Remove";
            else
                _menuCells[_currentCellSelection]._menuCellPromptButtons[0].GetComponentInChildren<Text>().text = "Equip";

        }

        _promptOpen = true;
    }
    #endregion

    #region List-Data Initialization
    /// <summary>
    /// Invoked once after the player is found; needs _statsCell and _equipCell to be assigned by
    /// Determine_MenuCells.
    /// </summary>
    public void Create_AttributeListItems()
    {
        _statsCell.Create_StatListData();
        _equipCell.Refresh_EquipCells();
    }

    /// <summary>
    /// Skips slots with no scriptable item so empty inventory slots get no entry.
    /// </summary>
    public void Create_AllItemListDataEntries()
    {
        // Update when we first start server, when we add an item to inventory and when we remove an item from the inventory.
        for (int i = 0; i < _pInventory._heldItems.Count; i++)
        {
            if (_pInventory._scriptableItems[i] != null)
                Create_ItemListData(i, _pInventory._heldItems[i]);
        }
    }

    // Spawn prefabs into our list objects, these should update depending on which list cell we're currently viewing.
    // These are called from our player inventory script.
    public void Create_ItemListData(int _id, ItemData _itemData)
    {       
        ScriptableItem sItemData = _pInventory._scriptableItems[_id];
        GameObject cachedNewList = null;

        // Locate our cell type.
        TabMenuCell cCell = null;

        // Equipment items go only to the equip cell and everything else only to the item cell.
        if(!sItemData._isEquipmentItem)
            cCell = _itemCell;
        else
            cCell = _equipCell;
            
        cachedNewList = Instantiate(cCell._listDataObject_prefab);

        // Create our item list prefab and set up it's data. Note that this is the same for both item and equip.
        ItemListDataEntry pItemData = cachedNewList.GetComponent<ItemListDataEntry>();
        pItemData._itemData = _pInventory._heldItems[_id];
        pItemData._scriptableItem = sItemData;

        // Added to the list before its data is applied so filtering and clearing see it at once.
        cCell._listDataEntries.Add(pItemData); // Add reference.
        pItemData.Apply_ItemDataInfo();

        // Setup our cell's new list item object like any standard UI.
        cachedNewList.transform.SetParent(cCell._cell_ScrollViewContent);
        cachedNewList.transform.position = Vector2.zero;
        cachedNewList.transform.localScale = Vector2.one;
    }

    // Ultimately we have to clear out both cells when we destroy an item!
    public void Destroy_ItemCells_SingleListData(int _id)
    {
        for (int i = 0; i < _itemCell._listDataEntries.Count; i++)
        {
            if (_itemCell._listDataEntries[i]._dataID == _id)
            {
                Destroy(_itemCell._listDataEntries[i].gameObject);
                _itemCell._listDataEntries.RemoveAt(i);
            }
        }

        for (int i = 0; i < _equipCell._listDataEntries.Count; i++)
        {
            if (_equipCell._listDataEntries[i]._dataID == _id)
            {
                Destroy(_equipCell._listDataEntries[i].gameObject);
                _equipCell._listDataEntries.RemoveAt(i);
            }
        }

        // Rebuilds slot icons since the destroyed item may have been equipped.
        _equipCell.Refresh_EquipCells();
    }
    #endregion
}
