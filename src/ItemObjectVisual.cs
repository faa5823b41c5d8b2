/*
 * Drives the client-side look of a dropped item from its sibling ItemObject: its sprite, nametag
 * text and colour. The nametag shows only near the local player, the sprite fades after pickup,
 * and the item is pulled toward the player who picked it up. Apply_ItemObjectVisual chooses the
 * money or gear path by whether the drop carries a currency amount, while Update runs the pickup
 * handling every frame. A server-synced flag starts a blinking coroutine on the mesh object that
 * keeps going for as long as the flag stays true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.UI;

public class ItemObjectVisual : NetworkBehaviour
{
    [Header("Item Object Nametag")]
    public Text _itemNameText = null;
    /// <summary>
    /// World-unit distance from the local player within which the nametag's parent object is shown.
    /// </summary>
    [SerializeField] private float _distanceToShowTag = 8.95f;

    [Header("Item Object Visual")]
    public GameObject _itemVisualObject = null;
    public GameObject _itemVisualMeshObject = null;
    [SerializeField] private SpriteRenderer _itemVisualSpriteRend = null;
    public ParticleSystem _itemObjectParticle = null;
    /// <summary>
    /// Used as a fixed Lerp fraction each frame, not scaled by deltaTime, so the fade rate follows
    /// the frame rate.
    /// </summary>
    [SerializeField] private float _pickupFadeSpeed = 0.02f;
    [SerializeField] private Sprite[] _moneyBagSpriteIcons = null;
    ItemObject _itemObject;
    private void Awake()
    {
        _itemObject = GetComponent<ItemObject>();
    }
    private void Update()
    {
        Handle_ItemPickupVisual();
    }
    /// <summary>
    /// The do-while gives at least one off/on blink (0.07 seconds) even if the flag is already
    /// false, and the mesh is forced visible once the loop ends.
    /// </summary>
    IEnumerator FlashObject()
    {
        do {
            _itemVisualMeshObject.SetActive(false);
            yield return new WaitForSeconds(0.035f);
            _itemVisualMeshObject.SetActive(true);
            yield return new WaitForSeconds(0.035f);
        } 
        while (_flashItemMesh);
        _itemVisualMeshObject.SetActive(true);
    }
    void OnChangeFlashItemMesh(bool _oldBool, bool _newBool)
    {
        // Only a change to true starts blinking; a change to false lets the running loop finish
        // its current cycle and stop.
        if (_newBool == true)
            StartCoroutine("FlashObject");
    }
    /// <summary>
    /// The hook runs on clients when the server changes this value.
    /// </summary>
    [SyncVar(hook = nameof(OnChangeFlashItemMesh))] public bool _flashItemMesh = false;
    public bool _followPlayerOnPickup = false;
    [ClientCallback]
    public void Apply_ItemObjectVisual()
    {
        if (!NetworkClient.active)
            return;

        // Any positive currency amount takes the money path; zero or a negative amount takes the
        // gear path.
        bool _isMoney = _itemObject._currencyDropAmount > 0;
        if (_isMoney)
            Apply_MoneyObjectVisual();
        else
            Apply_GearObjectVisual();
    }
    Color _setItemRarityColor = new Color();
    void Apply_MoneyObjectVisual()
    {
        int _dropAmount = _itemObject._currencyDropAmount;
        _itemNameText.text = string.Format("{0} {1}", _dropAmount, GameManager._current._statLogics._currencyName);

        // Thresholds are checked in order, with later ones overriding earlier ones: 120 passes the
        // 50 and 100 checks and ends on icon 2, and 200 or more ends on icon 3. At least four
        // sprites are needed.
        if (_dropAmount < 50)
        {
            _itemVisualSpriteRend.sprite = _moneyBagSpriteIcons[0];
        }
        if (_dropAmount >= 50)
        {
            _itemVisualSpriteRend.sprite = _moneyBagSpriteIcons[1];
        }
        if (_dropAmount >= 100)
        {
            _itemVisualSpriteRend.sprite = _moneyBagSpriteIcons[2];
        }
        if (_dropAmount >= 200)
        {
            _itemVisualSpriteRend.sprite = _moneyBagSpriteIcons[3];
        }

        _itemNameText.color = Color.white;
    }
    void Apply_GearObjectVisual()
    {
        // The lookup runs only while _foundItem is null and a name is set; after a successful
        // lookup, later calls return here and keep the text already set.
        bool _foundItemCheck = _itemObject._foundItem == null && _itemObject._itemName != string.Empty;
        if (!_foundItemCheck)
            return;

        // If no item matches the name, the method returns with the nametag unchanged.
        _itemObject._foundItem = GameManager._current.LocateItem(_itemObject._itemName);
        if (_itemObject._foundItem == null)
            return;

        // A rarity with no case keeps the colour from an earlier call; before any call that is new
        // Color(), which is transparent black.
        switch (_itemObject._foundItem._itemRarity)
        {
            case ItemRarity.Common:
                _setItemRarityColor = Color.white;
                break;
            case ItemRarity.Garbage:
                _setItemRarityColor = Color.grey;
                break;
            case ItemRarity.Quest:
                _setItemRarityColor = Color.cyan;
                break;
            case ItemRarity.Uncommon:
                _setItemRarityColor = Color.green;
                break;
            case ItemRarity.Rare:
                _setItemRarityColor = Color.blue;
                break;
            case ItemRarity.Exotic:
                _setItemRarityColor = Color.magenta;
                break;
            case ItemRarity.Godlike:
                _setItemRarityColor = Color.yellow;
                break;
        }

        _itemNameText.text = _itemObject._foundItem._itemName;
        // Only quantities above one get a suffix; a quantity of 3 shows "Name x3".
        if (_itemObject._itemQuantity > 1)
            _itemNameText.text += string.Format(" x{0}", _itemObject._itemQuantity);

        _itemNameText.color = _setItemRarityColor;
        _itemVisualSpriteRend.sprite = _itemObject._foundItem._itemIcon;
    }
    [ClientCallback]
    void Handle_ItemPickupVisual()
    {
        if (!NetworkClient.active)
            return;

        if (_followPlayerOnPickup)
        {
            // Making the body kinematic stops physics from fighting the manual movement below.
            _itemObject._rb.isKinematic = true;
            Vector3 _dir = _itemObject._playerPickupParentID.transform.position - transform.position;
            // Each step is proportional to the remaining offset, so the item eases in: 2 units
            // away at 60 fps moves about 2 × 17.85 / 60 ≈ 0.6 units.
            transform.Translate((_dir) * 17.85f * Time.deltaTime, Space.World);
        }

        if (_itemObject._isPickedUp)
        {
            // Clearing only while the tag is still active makes this happen once per pickup.
            if (_itemNameText.gameObject.activeInHierarchy)
            {
                _itemNameText.text = string.Empty;
                _itemNameText.transform.parent.gameObject.SetActive(false);
            }
            _itemVisualSpriteRend.color = Color.Lerp(_itemVisualSpriteRend.color, Color.clear, _pickupFadeSpeed);
        }
        else
        {
            // Needs Player._mainPlayer to be set on this client.
            float _dist = Vector3.Distance(transform.position, Player._mainPlayer.transform.position);
            if (_dist <= _distanceToShowTag)
                _itemNameText.transform.parent.gameObject.SetActive(true);
            else
                _itemNameText.transform.parent.gameObject.SetActive(false);
        }

        if (isClient)
        {
            // Items tagged to another player drift toward grey, and items tagged to the local
            // player drift toward white. Untagged items brighten only while not picked up, so the
            // fade to clear is not undone.
            if (_itemObject._taggedID)
            {
                if (_itemObject._taggedID != Player._mainPlayer.netIdentity)
                {
                    _itemVisualSpriteRend.color = Color.Lerp(_itemVisualSpriteRend.color, Color.grey, 0.25f * Time.deltaTime);
                }
                else
                {
                    _itemVisualSpriteRend.color = Color.Lerp(_itemVisualSpriteRend.color, Color.white, 0.25f * Time.deltaTime);
                }
            }
            else
            {
                if (!_itemObject._isPickedUp)
                _itemVisualSpriteRend.color = Color.Lerp(_itemVisualSpriteRend.color, Color.white, 0.25f * Time.deltaTime);
            }
        }
    }
}
