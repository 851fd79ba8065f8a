using System.Collections.Generic;
using UnityEngine;

// Pans the battle map with one finger and zooms it with two, keeping the map over the whole view
// (its parent). The map's pivot and the view's are at their centres.
public class PinchZoom : MonoBehaviour
{
    public float m_maxScale = 1f;

    float m_minScale = 1f;
    Dictionary<int, Vector2> m_prevTouch = new Dictionary<int, Vector2>();

    /// <summary>
    /// Recomputes the smallest zoom that still covers the view after the map's size changed.
    /// </summary>
    public void on_update_min()
    {
        Vector2 size = map_size();
        Vector2 view = view_size();
        m_minScale = 1f;
        if (size.x > 0f && size.y > 0f)
            m_minScale = Mathf.Max(view.x / size.x, view.y / size.y);
        set_scale(transform.localScale.x);
    }

    public void set_pos(Vector3 _localPos)
    {
        transform.localPosition = get_available_pos(_localPos);
    }

    /// <summary>
    /// The nearest position to pos at which the map still covers the view.
    /// </summary>
    public Vector3 get_available_pos(Vector3 _pos)
    {
        Vector2 half = (map_size() * transform.localScale.x - view_size()) * 0.5f;
        _pos.x = Mathf.Clamp(_pos.x, -Mathf.Max(half.x, 0f), Mathf.Max(half.x, 0f));
        _pos.y = Mathf.Clamp(_pos.y, -Mathf.Max(half.y, 0f), Mathf.Max(half.y, 0f));
        return _pos;
    }

    /// <summary>
    /// Same, and cuts delta (the requested move from the current position) down to the move allowed.
    /// </summary>
    public Vector3 get_available_pos(Vector3 _pos, ref Vector3 _delta)
    {
        Vector3 result = get_available_pos(_pos);
        Vector3 cur = transform.localPosition;
        _delta = new Vector3(cur.x - result.x, cur.y - result.y, _delta.z);
        return result;
    }

    void Update()
    {
        Touch[] touches = Input.touches;
        if (touches.Length == 1 && touches[0].phase == TouchPhase.Moved && m_prevTouch.ContainsKey(touches[0].fingerId))
        {
            Vector2 delta = touches[0].position - m_prevTouch[touches[0].fingerId];
            set_pos(transform.localPosition + new Vector3(delta.x, delta.y));
        }
        else if (touches.Length == 2 && m_prevTouch.ContainsKey(touches[0].fingerId) && m_prevTouch.ContainsKey(touches[1].fingerId))
        {
            float prev = Vector2.Distance(m_prevTouch[touches[0].fingerId], m_prevTouch[touches[1].fingerId]);
            float cur = Vector2.Distance(touches[0].position, touches[1].position);
            if (prev > 0f) set_scale(transform.localScale.x * cur / prev);
        }
        m_prevTouch.Clear();
        for (int i = 0; i < touches.Length; i++)
        {
            if (touches[i].phase != TouchPhase.Ended)
                m_prevTouch[touches[i].fingerId] = touches[i].position;
        }
    }

    void set_scale(float _scale)
    {
        _scale = Mathf.Clamp(_scale, m_minScale, Mathf.Max(m_minScale, m_maxScale));
        transform.localScale = new Vector3(_scale, _scale, 1f);
        transform.localPosition = get_available_pos(transform.localPosition);
    }

    Vector2 map_size()
    {
        RectTransform rt = transform as RectTransform;
        return rt != null ? rt.sizeDelta : Vector2.zero;
    }

    Vector2 view_size()
    {
        RectTransform view = transform.parent as RectTransform;
        if (view == null) return map_size();
        return new Vector2(view.rect.width, view.rect.height);
    }
}
