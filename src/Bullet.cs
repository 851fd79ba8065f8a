using UnityEngine;

// A bullet flying from one battle-local point to another in game time (an arc when m_arc > 0);
// base of every bullet kind. This kind lands with an area hit (KgGameLogic.finalize_bullet).
public class Bullet : KgUnit
{
    public AudioClip m_audioHit = null;
    public float m_speed = 600f;    // map units per second
    public float m_arc = 0f;        // arc height as a fraction of the distance

    [HideInInspector] public _AgentSkill m_skill;
    [HideInInspector] public Agent m_parent = null;

    protected Vector3 m_from;
    protected Vector3 m_to;
    bool m_isFlying = false;
    float m_elapsed = 0f;
    float m_duration = 0f;

    /// <summary>
    /// Fires the skill's bullet (a pool key under "/Bullet/") from a battle-local point at each
    /// target of the skill, then at each target position.
    /// </summary>
    public static void shoot(Agent _parent, _AgentSkill _skill, Vector3 _from)
    {
        if (_skill.mainTarget.curTarget != null)
        {
            for (int i = 0; i < _skill.mainTarget.curTarget.Count; i++)
                shoot_at(_parent, _skill, _skill.mainTarget.curTarget[i], _from);
        }
        if (_skill.mainTarget.curPos != null && !string.IsNullOrEmpty(_skill.bullet))
        {
            for (int i = 0; i < _skill.mainTarget.curPos.Count; i++)
                pop(_skill.bullet).fire_at(_parent, _skill, null, _from, _skill.mainTarget.curPos[i]);
        }
    }

    /// <summary>
    /// Fires the skill's bullet at one target, aimed at the point where it takes hits.
    /// </summary>
    public static void shoot_at(Agent _parent, _AgentSkill _skill, Agent _target, Vector3 _from)
    {
        if (string.IsNullOrEmpty(_skill.bullet) || !Agent.is_valid(_target)) return;
        pop(_skill.bullet).fire_at(_parent, _skill, _target, _from, _target.transform.localPosition + _target.get_damage_pos());
    }

    static Bullet pop(string _key)
    {
        Bullet bullet = PrefabPool.instance().pop_unit(_key, "prefab", "/Bullet/").GetComponent<Bullet>();
        bullet.m_poolKey = _key;
        return bullet;
    }

    /// <summary>
    /// Fires this bullet for a unit's skill; the kinds that follow a target take it here.
    /// </summary>
    public virtual void fire_at(Agent _parent, _AgentSkill _skill, Agent _target, Vector3 _from, Vector3 _to)
    {
        m_parent = _parent;
        m_skill = _skill;
        if (_parent != null) m_nLevel = _parent.m_nLevel;
        launch(_from, _to);
    }

    protected void launch(Vector3 _from, Vector3 _to)
    {
        if (KgGameLogic.instance() != null)
            transform.SetParent(KgGameLogic.instance().m_rootBattle, false);
        _from.z = 0f;
        _to.z = 0f;
        m_from = _from;
        m_to = _to;
        transform.localPosition = _from;
        m_elapsed = 0f;
        m_duration = Mathf.Max(Vector2.Distance(_from, _to) / Mathf.Max(m_speed, 1f), 0.05f);
        m_isFlying = true;
        gameObject.SetActive(true);
    }

    protected virtual void OnEnable()
    {
        enable_unit();
        register_bullet(true);
    }

    protected virtual void OnDisable()
    {
        register_bullet(false);
        m_isFlying = false;
        m_parent = null;
    }

    protected virtual void Update()
    {
        if (!m_isFlying || is_paused() || KgGameLogic.is_game_paused()) return;
        m_elapsed += Time.deltaTime * timeScale;
        follow_target();
        float t = Mathf.Clamp01(m_elapsed / m_duration);
        Vector3 pos = Vector3.Lerp(m_from, m_to, t);
        pos.y += m_arc * Vector2.Distance(m_from, m_to) * 4f * t * (1f - t);
        transform.localPosition = pos;
        if (t >= 1f)
        {
            m_isFlying = false;
            on_arrive();
        }
    }

    // Bullets that follow a moving target move m_to here.
    protected virtual void follow_target()
    {
    }

    protected virtual void on_arrive()
    {
        if (m_parent != null) KgGameLogic.instance().finalize_bullet(this);
        release(0f);
    }
}
