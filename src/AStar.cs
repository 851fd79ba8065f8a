using UnityEngine;

// Route finding of a hero on the battle map. The map has no obstacles for heroes, so a route is
// a straight line; init takes the map's bounds and destinations are kept inside them.
public class AStar : MonoBehaviour
{
    Rect m_bounds = new Rect(0f, 0f, 0f, 0f);

    public void init()
    {
        Vector2 size = KgGameLogic.instance() != null ? KgGameLogic.instance().m_mapPixelSize : Vector2.zero;
        m_bounds = new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
    }

    /// <summary>
    /// Where a move toward a point ends: the point, held inside the map.
    /// </summary>
    public Vector3 get_goal(Vector3 _to)
    {
        if (m_bounds.width <= 0f || m_bounds.height <= 0f) return _to;
        _to.x = Mathf.Clamp(_to.x, m_bounds.xMin, m_bounds.xMax);
        _to.y = Mathf.Clamp(_to.y, m_bounds.yMin, m_bounds.yMax);
        return _to;
    }
}
