using UnityEngine;
using Mirror;

//TYPE OF ARMOR AN ARMOR CLASS HAS
public enum ArmorType : byte
{
	/// <summary>
	/// Byte-backed; the default value is Helm, so an unset ArmorType reads as a helm.
	/// </summary>
	Helm, Chest, Leggings, Ring
}
