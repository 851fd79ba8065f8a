using UnityEngine;

/// <summary>
/// Limits map touches to an area of the stage (the stage canvas child "Zone"): the polygon m_points
/// in this object's local units, or this object's rect when no polygon is given.
/// </summary>
public class Collider2DRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
	public Vector2[] m_points;

	public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
	{
		Vector3 world = eventCamera ? eventCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0.0f)) : new Vector3(screenPos.x, screenPos.y, 0.0f);
		Vector3 local = transform.InverseTransformPoint(world);

		if (null != m_points && m_points.Length >= 3)
			return inside(m_points, new Vector2(local.x, local.y));

		RectTransform rt = transform as RectTransform;
		if (null == rt)
			return true;
		return rt.rect.Contains(local);
	}

	/// <summary>
	/// Even-odd rule: a point is inside when a ray from it crosses the outline an odd number of times.
	/// </summary>
	static bool inside(Vector2[] _poly, Vector2 _p)
	{
		bool result = false;
		for (int i = 0, j = _poly.Length - 1; i < _poly.Length; j = i++)
		{
			if ((_poly[i].y > _p.y) != (_poly[j].y > _p.y)
				&& _p.x < (_poly[j].x - _poly[i].x) * (_p.y - _poly[i].y) / (_poly[j].y - _poly[i].y) + _poly[i].x)
				result = !result;
		}
		return result;
	}
}
