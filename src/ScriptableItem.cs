/*
 * Base data for every item asset: icon, name, rarity, buy and sell value, weight and stack limit,
 * plus a hidden flag that equipment subclasses set.
 */
using UnityEngine;

public class ScriptableObjectIdAttribute : PropertyAttribute {}
public abstract class ScriptableItem : ScriptableObject
{
    public Sprite _itemIcon;
    [HideInInspector] public bool _isEquipmentItem = false;

    [Header("General Item Parameters")]
    public string _itemName = "New Item";
    public ItemRarity _itemRarity = ItemRarity.Common;

    [Space]
    public int _itemValue_purchase = 50;
    public int _itemValue_sell = 50;
    public int _itemWeight = 1;

    /// <summary>
    /// The inspector clamps the stack limit to between 1 and 999.
    /// </summary>
    [Range(1, 999)]
    public int _maxStackAmount = 1;
}
