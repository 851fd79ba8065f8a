using UnityEngine;

/// <summary>
/// One touch as the scenes handle it; pos is a field so callers can change pos.z in place.
/// </summary>
public struct _TouchEvent
{
	public int fingerId;
	public Vector3 pos;
	public TouchPhase touchPhase;

	public _TouchEvent(int _fingerId, Vector3 _pos, TouchPhase _touchPhase)
	{
		fingerId = _fingerId;
		pos = _pos;
		touchPhase = _touchPhase;
	}
}
