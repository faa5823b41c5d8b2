/*
 * Drop table asset with a currency range from floor to ceiling and item entries, each weighted
 * from 0 to 100 with a quantity from 1 to 20.
 */
using UnityEngine;

[System.Serializable]
public class ItemDrop
{
    public ScriptableItem _item;
    [Range(0, 100)] public int _dropWeight = 100;
    [Range(1, 20)]public int _dropQuantity = 1;
}
[CreateAssetMenu(fileName = "itemTable_", menuName = "ScriptableObjects/Item/Item Table", order = 0)]
public class ScriptableItemTable : ScriptableObject
{
    public int _currencyDropFloor = 1;
    public int _currencyDropCeiling = 10;

    public ItemDrop[] _itemDrops = new ItemDrop[1];
}
