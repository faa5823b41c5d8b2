/*
 * Base for the tab cells. It caches its MenuElement and RectTransform on Awake. Each frame it
 * either clears its spawned list entries, when no GameManager or main player exists, or calls the
 * subclass Handle_CellUpdate. It also holds a cooldown flag that subclasses check before sending
 * commands.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(MenuElement))]
public abstract class TabMenuCell : MonoBehaviour
{
    #region General
    [HideInInspector] public Player _mainPlayer;
    public bool _bufferCommandRequest = false;
    #endregion

    [Header("In Game Menu Cell")]
    public string _menuCell_tag = string.Empty;
    [HideInInspector] public MenuElement _menuCellElement = null;
    [HideInInspector] public RectTransform _menuCellRect = null;

    [Header("Menu Cell Scrollview List")]
    public GameObject _listDataObject_prefab = null;
    public Transform _cell_ScrollViewContent = null;
    public List<ListDataEntry> _listDataEntries = new List<ListDataEntry>();

    [Header("Menu Cell Prompt Window")]
    public MenuElement _menuCellPromptElement = null;
    public Button[] _menuCellPromptButtons = new Button[2];

    private void Awake()
    {
        _menuCellElement = GetComponent<MenuElement>();
        _menuCellRect = GetComponent<RectTransform>();
    }

    public abstract void Handle_CellUpdate();

    private void Update()
    {
        // If we're not in the game scene.
        if (GameManager._current == null || Player._mainPlayer == null)
        {
            // Runs every frame while out of the game, but returns at once when the list is already
            // empty.
            Clear_ListData();
            return;
        }

        // Set our main player.
        if (_mainPlayer == null)
            _mainPlayer = Player._mainPlayer;

        Handle_CellUpdate();
    }

    public void Clear_ListData()
    {
        if (_listDataEntries.Count <= 0) return;

        for (int i = 0; i < _listDataEntries.Count; i++)
            Destroy(_listDataEntries[i].gameObject);

        _listDataEntries.Clear();
    }

    #region Buffer/Cooldown Timer
    public void Init_CommandBuffer(float time)
    {
        // A second call during a running cooldown neither extends nor shortens it. Start 0.5 at
        // t=0, call again at t=0.2, and the flag still clears at t=0.5.
        if (IsInvoking(nameof(Refresh_CommandBufferRequester))) return;

        _bufferCommandRequest = true;
        Invoke(nameof(Refresh_CommandBufferRequester), time);
    }

    private void Refresh_CommandBufferRequester() => _bufferCommandRequest = false;
    #endregion
}
