using UnityEngine;

[System.Serializable]
public class ItemData
{
    public string _itemName; // Item name.
    public int _attack; // Current attack bonus
    public int _defense; // Current defense bonus
    public int _magicAttack; // Current magic attack bonus
    public int _rangedAttack; // Current ranged attack bonus
    /// <summary>
    /// Quantity and max quantity both default to 1, so a new item is a single unit that does not
    /// stack.
    /// </summary>
    public int _quantity = 1; // Current item quantity.
    public int _maxQuantity = 1; // Max item quantity.
    public bool _isEquipped = false; // Determines whether item is equipped.
}
