using UnityEngine;

// Plays a sprite sheet on its SpriteRenderer frame by frame. All of them run at the shared update
// speed, which the battle sets to the game speed (0 while paused).
public class AtlasAnimator : MonoBehaviour
{
    static float s_updateSpeed = 1f;

    public Sprite[] m_sprites = null;
    public float m_frameTime = 0.1f;
    public bool m_loop = true;

    SpriteRenderer m_renderer = null;
    float m_elapsed = 0f;
    int m_frame = 0;

    public static void set_update_speed(float _speed)
    {
        s_updateSpeed = _speed;
    }

    void OnEnable()
    {
        m_renderer = GetComponent<SpriteRenderer>();
        m_elapsed = 0f;
        m_frame = 0;
        show_frame();
    }

    void Update()
    {
        if (m_sprites == null || m_sprites.Length == 0 || m_frameTime <= 0f) return;
        m_elapsed += Time.deltaTime * s_updateSpeed;
        while (m_elapsed >= m_frameTime)
        {
            m_elapsed -= m_frameTime;
            if (m_frame + 1 < m_sprites.Length) m_frame++;
            else if (m_loop) m_frame = 0;
            show_frame();
        }
    }

    void show_frame()
    {
        if (m_renderer != null && m_sprites != null && m_frame < m_sprites.Length)
            m_renderer.sprite = m_sprites[m_frame];
    }
}
