using UnityEngine;

// An arrow flying at its target (a tower's or a unit's), or at a point for the mass archers; it
// hits through KgGameLogic.co_finalize_archer / co_finalize_mass_archer, which release it.
public class BltArrow : Bullet
{
    [HideInInspector] public Agent m_target = null;

    float m_damage = 0f;
    bool m_isMassArcher = false;

    public void fire(float _damage, Agent _target, Vector2 _from, Vector2 _to, bool _isMassArcher)
    {
        m_damage = _damage;
        m_target = _target;
        m_isMassArcher = _isMassArcher;
        launch(_from, _to);
    }

    public override void fire_at(Agent _parent, _AgentSkill _skill, Agent _target, Vector3 _from, Vector3 _to)
    {
        m_parent = _parent;
        m_skill = _skill;
        if (_parent != null) m_nLevel = _parent.m_nLevel;
        fire(0f, _target, _from, _to, false);
    }

    public float get_damage()
    {
        return m_damage;
    }

    // Poison of the arrow's skill: "poison_duration", "poison_damage" (per hit) and
    // "poison_delay" (between hits) of its bullet's parameters; 0 when absent.
    public float get_poison_duration()
    {
        return get_param("poison_duration");
    }

    public float get_poision_damage_per_hit()
    {
        return get_param("poison_damage");
    }

    public float get_poison_hit_delay()
    {
        return get_param("poison_delay");
    }

    float get_param(string _key)
    {
        if (m_skill.funcs == null || m_skill.bullet == null || !m_skill.funcs.ContainsKey(m_skill.bullet)) return 0f;
        _FuncParam func = m_skill.funcs[m_skill.bullet];
        if (func.param == null || !func.param.ContainsKey(_key)) return 0f;
        string[] values = func.param[_key];
        int index = Mathf.Min(values.Length - 1, m_nLevel);
        return float.Parse(values[index]);
    }

    protected override void follow_target()
    {
        if (!m_isMassArcher && Agent.is_valid(m_target))
            m_to = m_target.transform.localPosition + m_target.get_damage_pos();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        m_target = null;
    }

    protected override void on_arrive()
    {
        KgGameLogic logic = KgGameLogic.instance();
        if (m_isMassArcher) logic.StartCoroutine(logic.co_finalize_mass_archer(this));
        else logic.StartCoroutine(logic.co_finalize_archer(this));
    }
}
