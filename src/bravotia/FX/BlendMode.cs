/*
 * Lists three blend modes, Multiply, Overlay and Screen, as an int-backed enum.
 */
using UnityEngine;

namespace bravotia.FX
{
	public enum BlendMode
	{
		Multiply,
		Overlay,
		Screen,
	}
}
