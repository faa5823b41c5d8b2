using UnityEngine;
using Mirror;

//Message To UpdatePosAnd Rot to spec objects.
public struct MoveObjectUpdateMessage : NetworkMessage
{
	/// <summary>
	/// Either array may arrive null; check before indexing.
	/// </summary>
	public Vector3[] _positions;
	public Vector3[] _rotations;
}
