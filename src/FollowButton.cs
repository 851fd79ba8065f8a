using UnityEngine;

// A HUD button that stays over a map point (a path start or end) while the map scrolls, held inside
// the boundary rectangle so a point off screen keeps its button at the edge.
public class FollowButton : MonoBehaviour
{
    public RectTransform m_rectBoundry = null;
    public Transform m_startPos = null;

    void LateUpdate()
    {
        if (m_startPos == null) return;
        if (m_rectBoundry == null)
        {
            transform.position = m_startPos.position;
            return;
        }
        Vector3 local = m_rectBoundry.InverseTransformPoint(m_startPos.position);
        Rect rect = m_rectBoundry.rect;
        local.x = Mathf.Clamp(local.x, rect.xMin, rect.xMax);
        local.y = Mathf.Clamp(local.y, rect.yMin, rect.yMax);
        local.z = 0f;
        transform.position = m_rectBoundry.TransformPoint(local);
    }
}
