using UnityEngine;

// A hero's skill shot landing on a point, where it hits the monsters around through
// KgGameLogic.finalize_skill. A ground fire leaves no crater.
public class BltSkill : Bullet
{
    public bool m_isGroundFire = false;
    public float m_releaseDelay = 1f;

    public bool is_ground_fire()
    {
        return m_isGroundFire;
    }

    protected override void on_arrive()
    {
        if (m_parent != null) KgGameLogic.instance().finalize_skill(gameObject);
        release(m_releaseDelay);
    }
}
