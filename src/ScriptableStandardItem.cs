/*
 * Plain item asset that adds nothing to the shared item fields.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "item_", menuName = "ScriptableObjects/Item/Standard", order = 1)]
public class ScriptableStandardItem : ScriptableItem
{
    // No Additional Parameters Necessary
}
