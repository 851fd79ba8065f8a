/*
 * A magic ball that moves its aim point each frame to its target's damage point while the target
 * stays valid, then hands itself to KgGameLogic.finalize_magic and releases itself.
 */
using UnityEngine;

// A magic ball of a MagicTower following its target; hits through KgGameLogic.finalize_magic.
public class BltMagic : Bullet
{
    [HideInInspector] public Agent m_targetMon = null;

    public override void fire_at(Agent _parent, _AgentSkill _skill, Agent _target, Vector3 _from, Vector3 _to)
    {
        m_targetMon = _target;
        base.fire_at(_parent, _skill, _target, _from, _to);
    }

    protected override void follow_target()
    {
        if (Agent.is_valid(m_targetMon))
            m_to = m_targetMon.transform.localPosition + m_targetMon.get_damage_pos();
    }

    protected override void on_arrive()
    {
        KgGameLogic.instance().finalize_magic(this);
        release(0f);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Cleared so a reused ball never chases a previous target.
        m_targetMon = null;
    }
}
