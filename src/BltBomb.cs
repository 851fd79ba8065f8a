using UnityEngine;

// A bomb dropped in a straight line. Fired by a cannon (m_parent set) it hits through
// KgGameLogic.finalize_bomb; dropped by an item (no parent) it deals its own damage in its radius.
public class BltBomb : Bullet
{
    float m_damage = 0f;
    float m_radius = 0f;

    public void fire_direct(int _n, Vector2 _from, Vector2 _to, float _damage, float _radius)
    {
        m_damage = _damage;
        m_radius = _radius;
        launch(_from, _to);
    }

    public override void fire_at(Agent _parent, _AgentSkill _skill, Agent _target, Vector3 _from, Vector3 _to)
    {
        m_parent = _parent;
        m_skill = _skill;
        if (_parent != null) m_nLevel = _parent.m_nLevel;
        fire_direct(3, _from, _to, 0f, 0f);
    }

    protected override void on_arrive()
    {
        if (m_parent != null)
        {
            KgGameLogic.instance().finalize_bomb(this);
        }
        else
        {
            for (int i = 0; i < MonProc.s_listMonster.Count; i++)
            {
                MonProc mon = MonProc.s_listMonster[i];
                if (!Agent.is_valid(mon) || mon.m_isUnAttackable) continue;
                if (Vector2.Distance(mon.transform.localPosition, transform.localPosition) < m_radius)
                    mon.damage(null, m_damage, eTowerType.eTYPE_CANNON);
            }
        }
        release(0f);
    }
}
