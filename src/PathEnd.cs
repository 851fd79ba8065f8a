using UnityEngine;

// On the last waypoint of a path: paths whose ends share m_id share one soul button.
public class PathEnd : MonoBehaviour
{
    public int m_id = 0;
}
