using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

// A monster walking its path's waypoints at its speed; it stops to fight whoever blocks or is in
// reach of its skills, and takes its lives from the player at the goal. A soul (start_hon) walks a
// path backwards on the player's side and fights the monsters it meets.
public class MonProc : Agent
{
    public static List<MonProc> s_listMonster = new List<MonProc>();

    [HideInInspector] public int m_idPath = 0;
    [HideInInspector] public _Fighter m_data = null;

    Vector3[] m_points = null;
    int m_idxPoint = 0;
    float m_distance = 0f;
    bool m_isHon = false;
    bool m_isMoving = false;

    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.NORMAL;
    }

    protected override void disable_unit()
    {
        s_listMonster.Remove(this);
        s_listEnemy.Remove(this);
        s_listAlly.Remove(this);
    }

    /// <summary>
    /// Walks the battle-local points of path pathId, starting startTime seconds of walking along
    /// it, after the start animation when one is given ("born").
    /// </summary>
    public void start_wave(int _pathId, Vector3[] _points, Transform[] _path, string _monId, float _startTime, int _n, string _startAnim)
    {
        m_isHon = false;
        m_side = 1;
        start_path(_pathId, _points, _monId, _startTime, _startAnim);
        s_listMonster.Add(this);
        s_listEnemy.Add(this);
    }

    /// <summary>
    /// A soul summoned by the player: walks the reversed points of path pathId (1-based) from its
    /// end toward its start, on the player's side.
    /// </summary>
    public void start_hon(int _pathId, Vector3[] _reversedPoints, Transform[] _path, string _key, float _startTime)
    {
        m_isHon = true;
        m_side = 0;
        start_path(_pathId, _reversedPoints, _key, _startTime, string.Empty);
        s_listAlly.Add(this);
    }

    void start_path(int _pathId, Vector3[] _points, string _key, float _startTime, string _startAnim)
    {
        gameObject.SetActive(true);
        m_idPath = _pathId;
        m_strDataKey = _key;
        m_poolKey = _key;
        m_data = FighterInfoLoader.instance().get_data(_key);
        m_unitInfo = m_data.info;
        m_unitStat = m_data.stat;
        float hpRate = 1f;
        if (m_isHon)
        {
            // A soul fights at the player's level of it (grown as the hero room shows it).
            UnitUserData user = DataManager.instance().get_unit_user_data(int.Parse(_key.Substring(3)), "Hon");
            if (user != null && user.gLv > 0)
                m_data.add_growth_data(ref m_unitStat, (int)user.gLv - 1, PopupHeroRoom.s_statRatePerHonLevel[(int)user.gLv - 1]);
        }
        else
        {
            // Monsters are as tough as the difficulty, or in a named mode the wave, makes them.
            hpRate = Globals.instance().get_difficulty_rate();
        }
        m_fMaxHp = m_unitStat.fHp[Mathf.Min(m_unitStat.fHp.Length - 1, m_nLevel)] * hpRate;
        m_fHp = m_fMaxHp;
        init_buff(this);
        m_isInvisible = m_isInvisibleToTower;
        if (m_isInvisible) m_skeletonUnit.skeleton.SetColor(new Color(1f, 1f, 1f, 0.5f));

        m_points = _points;
        m_idxPoint = 0;
        m_distance = 0f;
        m_isMoving = false;
        transform.localPosition = _points.Length > 0 ? _points[0] : Vector3.zero;
        m_vOldPos = transform.localPosition;
        if (_startTime > 0f) walk(_startTime * m_curData.fSpeed, false);
        m_vStandByPos = transform.localPosition;
        update_dir();

        init_passive();
        start_state();
        if (!string.IsNullOrEmpty(_startAnim))
            m_stateSequence.new_state("born", co_state_born(_startAnim));
    }

    /// <summary>
    /// Seconds of walking the monster has done along its path.
    /// </summary>
    public float get_waved_time()
    {
        if (m_curData.fSpeed <= 0f) return 0f;
        return m_distance / m_curData.fSpeed;
    }

    IEnumerator co_state_born(string _anim)
    {
        yield return StartCoroutine(co_wait_for_time(set_ani(_anim)));
        m_stateSequence.new_state("idle", co_state_idle());
    }

    // A monster fights whoever blocks it; a soul turns on the monster that attacks it.
    protected override void _add_attacker(Agent _fighter)
    {
        if (!is_valid(m_target)) set_target(_fighter);
    }

    protected override IEnumerator co_state_idle()
    {
        isReadyToFight = false;
        m_isMoving = false;
        while (true)
        {
            yield return null;
            if (is_paused() || KgGameLogic.is_game_paused()) continue;
            update_attacker();
            // It keeps a target that blocks it (an attacker) or stands within its move range, and lets a
            // farther one go, so no target out of reach holds it.
            if (!is_valid(m_target) || get_attacker_index(m_target) < 0 && Vector3.Distance(transform.localPosition, m_target.transform.localPosition) > m_unitStat.fMoveRange[0])
                m_target = get_attacker_count() > 0 ? m_listAttacker[0] : null;
            if (!m_isCoolTime)
            {
                int id = get_next_skill_id();
                if (id >= 0)
                {
                    _AgentSkill skill = m_unitInfo.arrSkills[id];
                    if (!search_target(ref skill))
                    {
                        pop_next_skill_id();
                        m_stateSequence.new_state("attack", co_state_attack(skill));
                        yield break;
                    }
                }
            }
            if (is_valid(m_target))
            {
                stand();
                continue;
            }
            if (walk(Time.deltaTime * KgGameLogic.get_game_speed() * m_curData.fSpeed * m_unitTimeScale, true))
            {
                on_path_end();
                yield break;
            }
        }
    }

    void stand()
    {
        if (!m_isMoving) return;
        m_isMoving = false;
        set_ani(m_idle, true);
    }

    // Moves dist along the path; true once the last point is reached.
    bool walk(float _dist, bool _notify)
    {
        if (m_points == null || m_points.Length == 0) return true;
        if (!m_isMoving && _notify)
        {
            m_isMoving = true;
            set_ani("move", true);
        }
        Vector3 pos = transform.localPosition;
        while (_dist > 0f && m_idxPoint < m_points.Length - 1)
        {
            Vector3 next = m_points[m_idxPoint + 1];
            float d = Vector2.Distance(pos, next);
            if (d <= _dist)
            {
                pos = next;
                _dist -= d;
                m_distance += d;
                m_idxPoint++;
                if (_notify && !m_isHon) KgGameLogic.instance().on_way_point_changed(m_idxPoint, this);
            }
            else
            {
                pos += (next - pos).normalized * _dist;
                m_distance += _dist;
                _dist = 0f;
            }
        }
        if (_notify) set_direction(transform.localPosition.x, pos.x);
        transform.localPosition = pos;
        if (_notify) update_dir();
        return m_idxPoint >= m_points.Length - 1;
    }

    // A monster at the goal takes its lives; a soul at the path start is done.
    void on_path_end()
    {
        m_isUnAttackable = true;
        s_listMonster.Remove(this);
        if (!m_isHon) KgGameLogic.instance().decrease_life(this);
        release(0f);
    }

    protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
    {
        isReadyToFight = true;
        m_isMoving = false;
        Agent target = skill.mainTarget.curTarget != null && skill.mainTarget.curTarget.Count > 0 ? skill.mainTarget.curTarget[0] : null;
        if (target != null) set_direction(transform.localPosition.x, target.transform.localPosition.x);
        play_ani("attack", ref skill);
        start_cool_time(skill.fCoolTime);
        yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
        // A skill function named in the data runs by name; otherwise the skill's "melee" hits.
        if (!string.IsNullOrEmpty(skill.execFunc))
            StartCoroutine(skill.execFunc, new object[1] { skill });
        else
            fn_melee(ref skill, "melee");
        m_stateSequence.new_state("idle", co_state_idle());
    }

    void start_cool_time(float _time)
    {
        m_isCoolTime = true;
        m_tweenCoolTime = DOVirtual.DelayedCall(Mathf.Max(_time, 0.05f), () =>
        {
            m_isCoolTime = false;
            m_tweenCoolTime = null;
        }, false);
        m_tweenCoolTime.timeScale = is_paused() ? 0f : timeScale;
    }
}
