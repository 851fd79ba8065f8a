/*
 * Runs a barrack soldier as a chain of coroutine states through m_stateSequence. Idle waits for
 * the cooldown to end and picks the next skill; it then walks to the target's fight slot or
 * attacks. After an attack, control returns to idle, and move_to_stand_by_pos sends the unit back
 * to its stand-by point. init must run first: it loads the table data, sets hp and defence with
 * the barrack upgrades, and join registers the unit in the shared static lists and starts the
 * states. The tower's m_assignedTargets entry at m_index tracks the current target, and
 * drop_target clears it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// A barrack soldier: waits at its stand-by point, runs at the monsters its skills find, fights
// them and walks back. Base of heroes and mercenaries.
public class WarriorProc : Agent
{
    /// <summary>
    /// join adds each warrior here; disable_unit removes it again.
    /// </summary>
    public static List<WarriorProc> s_listWarriors = new List<WarriorProc>();

    [HideInInspector] public _Fighter m_data = null;

    protected BarrackTower m_tower = null;
    /// <summary>
    /// This is the unit's slot in m_tower.m_assignedTargets, written when it moves to or attacks a
    /// target.
    /// </summary>
    protected int m_index = 0;
    // The player's barrack upgrades (percent of hp and defence) for a barrack's warriors.
    float m_hpRate = 0f;
    /// <summary>
    /// Both rates are fractions. For example, an upgrade of 20 gives 0.2, which multiplies defence
    /// in init_buff.
    /// </summary>
    float m_dpRate = 0f;

    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.WARRIOR;
    }

    protected override void enable_unit()
    {
        base.enable_unit();
        // Side 0 is the warrior side, as the trigger "side" parameter reads it.
        m_side = 0;
    }

    protected override void disable_unit()
    {
        s_listWarriors.Remove(this);
        s_listAlly.Remove(this);
    }

    /// <summary>
    /// Sets up the soldier key of barrack tower (index = its slot there) at pos, fighting target
    /// if one is given.
    /// </summary>
    public void init(BarrackTower _tower, Vector3 _pos, Agent _target, int _index, string _key)
    {
        gameObject.SetActive(true);
        m_tower = _tower;
        m_index = _index;
        _Fighter data = FighterInfoLoader.instance().get_data(_key);
        // The table stats are used as loaded; add_growth_data is not applied on this path.
        init_fighter(data, data.stat, _key);
        join(_pos);
        // The target is set after join, once the state machine is running.
        if (is_valid(_target)) set_target(_target);
    }

    // Places the unit and lets it fight.
    protected void join(Vector3 _pos)
    {
        // z is zeroed so the position, stand-by point and old position all share the same plane.
        _pos.z = 0f;
        transform.localPosition = _pos;
        m_vStandByPos = _pos;
        m_vOldPos = _pos;
        s_listWarriors.Add(this);
        s_listAlly.Add(this);
        init_passive();
        start_state();
    }

    // The unit's data with its stats (the table's, or grown by the unit's grade).
    protected void init_fighter(_Fighter _data, _UnitStat _stat, string _key)
    {
        m_data = _data;
        m_strDataKey = _key;
        m_poolKey = _key;
        m_unitInfo = _data.info;
        m_unitStat = _stat;
        // m_tower must be set before this call; without a tower, both rates stay 0. For example,
        // an hp_p of 30 becomes 0.3.
        m_hpRate = m_tower != null ? upgrade_stat("Barrack", "hp_p") * 0.01f : 0f;
        m_dpRate = m_tower != null ? upgrade_stat("Barrack", "dp_p") * 0.01f : 0f;
        reset_hp();
        if (m_tower != null && m_tower.m_infinityLevel > 0) set_infinity_level(m_tower.m_infinityLevel);
    }

    protected void reset_hp()
    {
        // The level is clamped to the last entry. With 3 entries at level 5, index 2 is used; hp
        // 200 at rate 0.3 gives 260.
        m_fMaxHp = m_unitStat.fHp[Mathf.Min(m_unitStat.fHp.Length - 1, m_nLevel)] * (1f + m_hpRate);
        m_fHp = m_fMaxHp;
        // Buffs are rebuilt here, so the defence rate of the init_buff override is applied again
        // each time.
        init_buff(this);
        update_hp(eTowerType.eTYPE_NONE);
    }

    public override void init_buff(Agent _target)
    {
        base.init_buff(_target);
        // A defence of 10 at rate 0.2 becomes 12.
        m_curData.fDp *= 1f + m_dpRate;
    }

    public void add_infinity_level_warrior()
    {
        add_infinity_level();
    }

    public override Agent get_parent_tower()
    {
        return m_tower;
    }

    public override void move_to_stand_by_pos(Vector3 vStandByPos)
    {
        vStandByPos.z = 0f;
        m_vStandByPos = vStandByPos;
        // The new point is stored even for a dead unit; only the move is skipped.
        if (is_dead()) return;
        drop_target();
        m_stateSequence.new_state("move_back", co_state_move_back());
    }

    protected void drop_target()
    {
        // The unit leaves the target's attacker list, which frees its slot there.
        if (m_target != null) m_target.release_attacker(this);
        m_target = null;
        if (m_tower != null) m_tower.m_assignedTargets[m_index] = null;
    }

    protected override IEnumerator co_state_idle()
    {
        isReadyToFight = false;
        // The idle animation is restarted only when another one is playing.
        if (m_skeletonUnit.AnimationName != m_idle) set_ani(m_idle, true);
        while (true)
        {
            yield return null;
            if (is_paused() || KgGameLogic.is_game_paused()) continue;
            update_attacker();
            if (!m_isCoolTime)
            {
                int id = get_next_skill_id();
                if (id >= 0)
                {
                    _AgentSkill skill = m_unitInfo.arrSkills[id];
                    if (!search_target(ref skill))
                    {
                        // Only the first found target matters for moving and facing.
                        Agent target = skill.mainTarget.curTarget != null && skill.mainTarget.curTarget.Count > 0 ? skill.mainTarget.curTarget[0] : null;
                        // The unit walks only when the skill allows moving and the target's slot
                        // is 4 or more units away.
                        if (skill.mainTarget.isMove && target != null && !reach(target))
                        {
                            m_stateSequence.new_state("move", co_state_move_to_target(skill));
                            yield break;
                        }
                        // The skill id is popped only on attack. After a move, idle finds the same
                        // skill again.
                        pop_next_skill_id();
                        m_stateSequence.new_state("attack", co_state_attack(skill));
                        yield break;
                    }
                }
            }
            // With no valid target, check_attacker can hand over to another state, and this loop
            // then ends.
            if (!is_valid(m_target) && check_attacker()) yield break;
        }
    }

    // Where this fighter stands next to the target: its slot among the target's attackers.
    Vector3 fight_pos(Agent _target)
    {
        int index = _target.get_attacker_index(this);
        // Slots cycle through s_posY. With 4 entries, index 5 uses slot 1, and an unlisted unit
        // (-1) uses slot 0.
        Vector2 offset = s_posY[index < 0 ? 0 : index % s_posY.Length];
        // The x offset is mirrored to the side the fighter stands on, so it never has to cross the
        // target.
        float side = transform.localPosition.x < _target.transform.localPosition.x ? -1f : 1f;
        return _target.transform.localPosition + new Vector3(offset.x * side, offset.y);
    }

    bool reach(Agent _target)
    {
        return Vector2.Distance(transform.localPosition, fight_pos(_target)) < 4f;
    }

    // Moves toward pos by this frame's step; true on arrival.
    protected bool step_to(Vector3 _pos)
    {
        Vector3 pos = transform.localPosition;
        // For example, speed 30 × dt 0.02 × game speed 2 × scale 1 gives a step of 1.2 units.
        float step = Time.deltaTime * KgGameLogic.get_game_speed() * m_curData.fSpeed * m_unitTimeScale;
        float d = Vector2.Distance(pos, _pos);
        if (d > 0f) set_direction(pos.x, _pos.x);
        // When the step would overshoot, the unit snaps onto the point, which counts as arrival.
        transform.localPosition = d <= step ? _pos : pos + (_pos - pos).normalized * step;
        update_dir();
        return d <= step;
    }

    protected override IEnumerator co_state_move_to_target(_AgentSkill _skill)
    {
        Agent target = _skill.mainTarget.curTarget[0];
        set_ani("move", true);
        // The loop ends when the target is gone, becomes unattackable, or is reached; each case
        // returns to idle.
        while (is_valid(target) && !target.m_isUnAttackable)
        {
            yield return null;
            if (is_paused() || KgGameLogic.is_game_paused()) continue;
            // The unit registers every frame, so get_attacker_index finds it while it moves.
            target.add_attacker(this);
            if (m_tower != null) m_tower.m_assignedTargets[m_index] = target;
            if (step_to(fight_pos(target))) break;
        }
        m_stateSequence.new_state("idle", co_state_idle());
    }

    protected override IEnumerator co_state_move_back()
    {
        set_ani("move", true);
        while (true)
        {
            yield return null;
            if (is_paused() || KgGameLogic.is_game_paused()) continue;
            if (step_to(m_vStandByPos)) break;
        }
        m_stateSequence.new_state("idle", co_state_idle());
    }

    protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
    {
        isReadyToFight = true;
        Agent target = skill.mainTarget.curTarget != null && skill.mainTarget.curTarget.Count > 0 ? skill.mainTarget.curTarget[0] : null;
        if (target != null)
        {
            set_direction(transform.localPosition.x, target.transform.localPosition.x);
            if (m_tower != null) m_tower.m_assignedTargets[m_index] = target;
        }
        play_ani("attack", ref skill);
        // The cooldown starts before the execute delay, so the delay counts toward it.
        start_cool_time(skill.fCoolTime);
        yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
        hit(skill);
        m_stateSequence.new_state("idle", co_state_idle());
    }

    /// <summary>
    /// A skill function named in the data runs by name; otherwise the skill's bullet flies at its
    /// targets, or its "melee" hits them.
    /// </summary>
    protected void hit(_AgentSkill _skill)
    {
        if (!string.IsNullOrEmpty(_skill.execFunc))
            StartCoroutine(_skill.execFunc, new object[1] { _skill });
        else if (!string.IsNullOrEmpty(_skill.bullet))
            Bullet.shoot(this, _skill, transform.localPosition + get_damage_pos());
        else
            fn_melee(ref _skill, "melee");
    }

    protected void start_cool_time(float _time)
    {
        m_isCoolTime = true;
        // The cooldown lasts at least 0.05 s. The false argument keeps the tween under Unity's
        // time scale.
        m_tweenCoolTime = DOVirtual.DelayedCall(Mathf.Max(_time, 0.05f), () =>
        {
            m_isCoolTime = false;
            m_tweenCoolTime = null;
        }, false);
        // A paused unit's cooldown freezes; otherwise it runs at the unit's timeScale.
        m_tweenCoolTime.timeScale = is_paused() ? 0f : timeScale;
    }
}
