/*
 * Keeps a networked player's currency and item inventory, with the server as the only writer and
 * clients receiving copies through Mirror's SyncVar and SyncList. Clients call the Cmd_ methods,
 * which run on the server. Cmd_GetItem prices and charges a request, then hands the located item
 * to AddItem through the shared _foundItem field, so AddItem only adds something right after
 * Cmd_GetItem has set that field. Cmd_DropItem and Cmd_DropCurrency take from the inventory or the
 * balance and spawn a world object. On the local client, Update copies each synced entry into the
 * index-aligned _heldItems list whenever both lists have the same length.
 */
using Mirror;
using UnityEngine;
using System.Collections.Generic;

public partial class PlayerInventory : NetworkBehaviour
{
    /// <summary>
    /// Changed only on the server; Mirror pushes each new value to clients and runs
    /// OnCurrencyChange there.
    /// </summary>
    [Header("Inventory Currency Parameters")]
    [SyncVar(hook = "OnCurrencyChange")] public int _currentCurrency = 0;

    /// <summary>
    /// Entry i of _heldItems mirrors _syncInventory[i] on the local client; Iterate_InventoryCache
    /// refreshes the entries but never changes how many there are.
    /// </summary>
    [Header("Inventory Local Item Listing ")]
    public List<ItemData> _heldItems = new List<ItemData>();
    /// <summary>
    /// Cmd_DropItem reads this list with the same index as _syncInventory, so its order has to
    /// match the inventory slots.
    /// </summary>
    public List<ScriptableItem> _scriptableItems = new List<ScriptableItem>();

    /// <summary>
    /// The authoritative inventory: the server edits it, Mirror replicates each change, and the
    /// Callback registered in Start fires for each operation.
    /// </summary>
    public readonly SyncList<ItemStruct> _syncInventory = new SyncList<ItemStruct> { };

    /// <summary>
    /// Hands the item from Cmd_GetItem to AddItem. It is set from the item name, read by AddItem,
    /// and cleared on every AddItem path that adds an entry.
    /// </summary>
    private ScriptableItem _foundItem;

    // Pickups the server granted (PlayerInteract); only these are obtained without a price.
    [HideInInspector] public List<ItemStruct> _grantedPickups = new List<ItemStruct>();

    /// <summary>
    /// Called on the Server via Network Handshake, Changes the in-game Currency Value.
    /// </summary>
    /// <param name="value"></param>
    [ServerCallback]
    public void AddCurrency(int value)
    {
        // Zero or negative amounts are ignored, so this method can only raise the balance.
        if (value > 0)
        {
            // A balance already at or above the cap is left unchanged; otherwise the sum is
            // clamped, e.g. cap 999, balance 990, add 20 gives 1010, stored as 999.
            if (_currentCurrency < GameManager._current._statLogics._maxCurrency)
            {
                var newBalance = _currentCurrency + value;
                if (newBalance > GameManager._current._statLogics._maxCurrency) { newBalance = GameManager._current._statLogics._maxCurrency; }
                _currentCurrency = newBalance;
            }
        }
    }

    /// <summary>
    /// Called on the Server via Network Handshake, Changes the in-game Currency Value.
    /// </summary>
    /// <param name="value"></param>
    [ServerCallback]
    public void SubtractCurrency(int value)
    {
        // Only positive amounts are taken, and the balance floors at zero, e.g. 30 minus 50 stores
        // 0.
        if (value > 0)
        {
            if (_currentCurrency > 0)
            {
                var newBalance = _currentCurrency - value;
                if (newBalance < 0) { newBalance = 0; }
                _currentCurrency = newBalance;
            }
            else { _currentCurrency = 0; }
        }
    }

    /// <summary>
    /// Command that will initiate Handshake to get the Item into the Players Inventory.
    /// </summary>
    /// <param name="_itemStruct"></param>
    /// <param name="_price">Not trusted: the server prices the item itself.</param>
    [Command]
    public void Cmd_GetItem(ItemStruct _itemStruct, int _price, bool _equipOnObtain)
    {
        int _itemQuantity = _itemStruct._itemQuantity;
        // A non-positive quantity counts as one item, both here and again in AddItem.
        if (_itemQuantity <=0) { _itemQuantity = 1; }
        ScriptableItem _pricedItem = GameManager._current.LocateItem(_itemStruct._itemName);
        // Remove consumes at most one matching grant, built from the name and the normalized
        // quantity with every other field at its default. An unknown name also prices at zero;
        // such a request passes the balance check but adds nothing because _foundItem stays null.
        // Otherwise the price is purchase value times quantity, e.g. 15 × 3 = 45.
        if (_grantedPickups.Remove(new ItemStruct { _itemName = _itemStruct._itemName, _itemQuantity = _itemQuantity }) || !_pricedItem) { _price = 0; }
        else { _price = _pricedItem._itemValue_purchase * _itemQuantity; }

        // The check uses the server-computed price; a shortfall sends a chat message naming the
        // required amount and changes nothing.
        if (_currentCurrency >= _price)
        {
            _foundItem = GameManager._current.LocateItem(_itemStruct._itemName);
            if (_foundItem)
            {
                //Update Current Currentcy.
                _currentCurrency -= _price;

                //Update Player Chat and Lexicon.
                string messageText;
                // A zero price gets the plain "Got" wording instead of the purchase wording.
                if(_price > 0) { messageText = $"Purchased {_foundItem._itemName} (+" + _itemQuantity + $") for {_price} {GameManager._current._statLogics._currencyName}."; }
                else { messageText = $"Got {_foundItem._itemName}. (+{_itemQuantity})"; }

                GetComponent<ChatBehaviour>().Target_GameLogicMessaage(messageText);

                //Add Items to Inventory.
                AddItem(_itemStruct, _equipOnObtain);
            }
        }
        else
        {
            //Update Player Chat and Lexicon.
            GetComponent<ChatBehaviour>().Target_GameLogicMessaage($"Not enough {GameManager._current._statLogics._currencyName}. (REQ: {_price})");

            return;
        }
        
        return;
    }

    /// <summary>
    /// Adds the Item to the Players Inventory, called from Cmd_GetItem.
    /// </summary>
    /// <param name="_itemStruct"></param>
    [ServerCallback]
    void AddItem(ItemStruct _itemStruct, bool _equipOnObtain)
    {
        int _itemQuantity = _itemStruct._itemQuantity;
        if (_itemQuantity <= 0) { _itemQuantity = 1; }

        // Does nothing unless Cmd_GetItem has just located the item.
        if (_foundItem)
        {
            ItemStruct _currentItem = new ItemStruct
            {
                _itemName = _foundItem._itemName,
                _itemQuantity = _itemQuantity,
                _itemMaxQuantity = _foundItem._maxStackAmount
            };

            // Stackable items first try to merge into an existing slot; equipment always gets its
            // own slot.
            if (!_foundItem._isEquipmentItem)
            {
                for (int i = 0; i < _syncInventory.Count; i++)
                {
                    if (_syncInventory[i]._itemName == _currentItem._itemName)
                    {
                        // Merges into the first same-name stack that stays within its stored max.
                        // With max 10, a stack of 8 takes 2 (10 < 11) but not 3 (11 is not < 11),
                        // and in that case the search moves on.
                        if (_syncInventory[i]._itemQuantity + _itemQuantity < _syncInventory[i]._itemMaxQuantity + 1)
                        {
                            ItemStruct newItemStruct = new ItemStruct
                            {
                                _itemName = _foundItem._itemName,
                                _itemQuantity = _syncInventory[i]._itemQuantity + _itemQuantity,
                                _itemMaxQuantity = _foundItem._maxStackAmount,
                                _isEquipped = false
                            };

                            // Assigning by index replaces the whole struct, which is what makes
                            // the SyncList record the change; the merged slot is marked
                            // unequipped.
                            _syncInventory[i] = newItemStruct;
                            _foundItem = null;
                            return;
                        }
                    }
                }
            }
            else
            {
                // The explicit cast requires every item flagged _isEquipmentItem to be a
                // ScriptableEquipment, or it throws.
                var foundEquipment = (ScriptableEquipment)_foundItem;

                // Client-supplied stats are clamped into the asset's floor–ceiling range, e.g.
                // attack 50 with range 10–20 becomes 20. Equipment stacks to one, and the equip
                // flag comes from the caller.
                ItemStruct newItemStruct = new ItemStruct()
                {
                    _itemName = _foundItem._itemName,
                    _itemQuantity = _itemQuantity,
                    _itemMaxQuantity = 1,
                    _isEquipped = _equipOnObtain,
                    _attack = Mathf.Clamp(_itemStruct._attack, foundEquipment._statArrayFloor._attack, foundEquipment._statArrayCeiling._attack),
                    _defense = Mathf.Clamp(_itemStruct._defense, foundEquipment._statArrayFloor._defense, foundEquipment._statArrayCeiling._defense),
                    _rangedAttack = Mathf.Clamp(_itemStruct._rangedAttack, foundEquipment._statArrayFloor._rangedAttack, foundEquipment._statArrayCeiling._rangedAttack),
                    _magicAttack = Mathf.Clamp(_itemStruct._magicAttack, foundEquipment._statArrayFloor._magicAttack, foundEquipment._statArrayCeiling._magicAttack)
                };

                _syncInventory.Add(newItemStruct);
                _foundItem = null;
                return;
            }
            // Reached when no existing stack could absorb the amount, so a new slot is appended.
            _syncInventory.Add(_currentItem);
            _foundItem = null;
        }

    }

    /// <summary>
    /// Drops from slot _index on the server. A non-positive quantity, or one that would leave
    /// nothing, drops the whole slot; otherwise the slot keeps the remainder.
    /// </summary>
    [Command]
    public void Cmd_DropItem(int _index, int _quantity)
    {
        if (_syncInventory.Count > 0)
        {
            if (_heldItems[_index] != null)
            {
                if (_quantity <= 0) { _quantity = 0; }
                // Example: a slot of 5 with 2 requested keeps 3 and drops 2, while a request of 5
                // or more becomes 0, meaning drop all.
                if (_heldItems[_index]._quantity - _quantity <= 0) { _quantity = 0; }

                if (_quantity == 0)
                {
                    GameManager._current.SpawnItemObject(_syncInventory[_index], null, transform.position, 0, this.gameObject.scene);
                    // The message reads the entry before RemoveAt, because the slot is gone
                    // afterwards.
                    string dropMessage = $"Dropped {_syncInventory[_index]._itemName}. (-{_syncInventory[_index]._itemQuantity})";
                    _syncInventory.RemoveAt(_index);

                    GetComponent<ChatBehaviour>().Target_GameLogicMessaage(dropMessage);
                }
                else
                {
                    int _currentQuant = _heldItems[_index]._quantity - _quantity;
                    // The rebuilt slot sets only name, quantity and max, so equip state and stats
                    // return to defaults.
                    ItemStruct _currentItem = new ItemStruct()
                    {
                        _itemName = _heldItems[_index]._itemName,
                        _itemQuantity = _currentQuant,
                        _itemMaxQuantity = _scriptableItems[_index]._maxStackAmount
                    };
                    _syncInventory[_index] = _currentItem;

                    ItemStruct _droppeditem = new ItemStruct()
                    {
                        _itemName = _syncInventory[_index]._itemName,
                        _itemQuantity = _quantity,
                        _itemMaxQuantity = _scriptableItems[_index]._maxStackAmount
                    };
                    string dropMessage = $"Dropped {_droppeditem._itemName}. (-{_droppeditem._itemQuantity})";
                    GameManager._current.SpawnItemObject(_droppeditem, null, transform.position, 0, this.gameObject.scene);

                    GetComponent<ChatBehaviour>().Target_GameLogicMessaage(dropMessage);
                }
            }
        }
    }

    /// <summary>
    /// Clamps the request to the balance, e.g. balance 40 with a request of 100 drops 40 and leaves
    /// 0. Non-positive requests and an empty balance do nothing.
    /// </summary>
    [Command]
    public void Cmd_DropCurrency(int _amount)
    {
        if(_currentCurrency > 0)
        {
            if(_amount > 0)
            {
                if(_amount > _currentCurrency) { _amount = _currentCurrency; }

                _currentCurrency = _currentCurrency - _amount;

                // The currency pickup is spawned from an empty ItemStruct, with the amount passed
                // as a separate argument.
                ItemStruct versionOnDrop = new ItemStruct { };
                GameManager._current.SpawnItemObject(versionOnDrop, null, transform.position, _amount, this.gameObject.scene);

                string dropMessage = $"Dropped {_amount} {GameManager._current._statLogics._currencyName}."; 
                GetComponent<ChatBehaviour>().Target_GameLogicMessaage(dropMessage);
            }
        }
    }




    /**
     * Start Method and Callbacks
     * */
    private PlayerEquipment _pEquipment;
    void Awake() => _pEquipment = GetComponent<PlayerEquipment>();

    /// <summary>
    /// Required as the hook named on _currentCurrency; it ignores both values.
    /// </summary>
    private void OnCurrencyChange(int oldValue, int newValue) { }

    void Start()
    {
        // Subscribes before replaying, so entries already present in the initial state each reach
        // OnInventoryUpdated once, with an empty struct as the old value.
        _syncInventory.Callback += OnInventoryUpdated;
        
        for (int i = 0; i < _syncInventory.Count; i++)
        {
            OnInventoryUpdated(0, i, new ItemStruct { }, _syncInventory[i]);
        }
    }

    /// <summary>
    /// Loops the Client-Side Callback and Iterates if Both Inventories match in Length.
    /// </summary>
    void Update()
    {
        Iterate_InventoryCache();
    }

    /// <summary>
    /// ClientCallback keeps this method from running on a server-only instance.
    /// </summary>
    [ClientCallback]
    void Iterate_InventoryCache()
    {
        // When the lengths differ, the whole frame is skipped. The max stack size is never copied
        // across.
        if (_heldItems.Count == _syncInventory.Count)
        {
            if (!isLocalPlayer) { return; }
            for (int i = 0; i < _syncInventory.Count; i++)
            {
                ItemStruct _syncStruct = _syncInventory[i];
                _heldItems[i]._itemName = _syncStruct._itemName;
                _heldItems[i]._quantity = _syncStruct._itemQuantity;
                _heldItems[i]._isEquipped = _syncStruct._isEquipped;
                _heldItems[i]._attack = _syncStruct._attack;
                _heldItems[i]._defense = _syncStruct._defense;
                _heldItems[i]._magicAttack = _syncStruct._magicAttack;
                _heldItems[i]._rangedAttack = _syncStruct._rangedAttack;
            }
        }
    }
}
