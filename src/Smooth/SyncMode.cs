using UnityEngine;

namespace Smooth
{
	/// <summary>
	/// Value Flags that determine what coordinates of a vector should be synchronized
	/// </summary>
	public enum SyncMode
	{
		/// <summary>
		/// XYZ is the default value, so an unset mode syncs all three axes.
		/// </summary>
		XYZ,
		XY,
		XZ,
		YZ,
		X,
		Y,
		Z,
		NONE,
	}
}
