using System.Collections.Generic;
using UnityEngine;

// The monster paths of the loaded stage map: each child of the canvas's "imgBG" is one path and its
// children are the path's waypoints in order (map-local units; callers scale them by 1.25).
public class AMap
{
    static AMap s_instance = null;

    List<Transform[]> m_listPath = new List<Transform[]>();

    public static AMap instance()
    {
        if (s_instance == null) s_instance = new AMap();
        return s_instance;
    }

    public void set_map_path(Transform _mapCanvas)
    {
        m_listPath.Clear();
        Transform root = _mapCanvas.Find("imgBG");
        if (root == null) return;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform path = root.GetChild(i);
            Transform[] points = new Transform[path.childCount];
            for (int j = 0; j < points.Length; j++)
            {
                points[j] = path.GetChild(j);
            }
            m_listPath.Add(points);
        }
    }

    /// <summary>
    /// Waypoints of the path at a 0-based index, or null when there is no such path.
    /// </summary>
    public Transform[] get_path_points(int _index)
    {
        if (_index < 0 || _index >= m_listPath.Count) return null;
        return m_listPath[_index];
    }

    public int max_path()
    {
        return m_listPath.Count;
    }
}
