using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// A hero: a warrior the player moves around the map, with an active skill (its second skill),
// levels gained from experience in battle, and a revival m_reviveTime seconds after each death.
public class HeroProc : WarriorProc
{
    public static List<HeroProc> s_listHero = new List<HeroProc>();

    public SkeletonAnimation m_skeletonSelect = null;
    public GameObject m_selectEffect = null;
    public float m_reviveTime = 10f;

    [HideInInspector] public int m_posIndex = 0;
    [HideInInspector] public Button m_btnUI = null;
    [HideInInspector] public Button m_btnActiveUI = null;
    [HideInInspector] public Text m_textLevel = null;

    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.HERO;
    }

    protected override void disable_unit()
    {
        base.disable_unit();
        s_listHero.Remove(this);
    }

    /// <summary>
    /// Places the hero at a battle-local point with its stats grown to its grade level.
    /// </summary>
    public void init(Vector3 _localPos, _Fighter _data, int _gradeLevel)
    {
        gameObject.SetActive(true);
        m_tower = null;
        m_nGrowthLevel = _gradeLevel;
        _UnitStat stat = _data.stat;
        _data.add_growth_data(ref stat, _gradeLevel, 1f);
        init_fighter(_data, stat, name.Replace("(Clone)", string.Empty));
        join(_localPos);
        s_listHero.Add(this);
        set_select_effect(false);
        update_level_text();
    }

    public void set_select_effect(bool _on)
    {
        if (m_selectEffect != null) m_selectEffect.SetActive(_on);
    }

    /// <summary>
    /// The player sends the hero to a point; it goes there without stopping for monsters.
    /// </summary>
    public override void move_to_stand_by_pos(Vector3 vStandByPos)
    {
        AStar astar = GetComponent<AStar>();
        if (astar != null) vStandByPos = astar.get_goal(vStandByPos);
        base.move_to_stand_by_pos(vStandByPos);
    }

    /// <summary>
    /// Fires the active skill (the second skill): around the tapped point when the hero's skill
    /// takes a tap, else at the targets it finds. False when it cannot fire: the hero is dead,
    /// has no such skill, or the skill finds nothing to hit and has no bullet to throw.
    /// </summary>
    public bool active_skill(Vector2 _localPos)
    {
        if (is_dead() || m_unitInfo.arrSkills == null || m_unitInfo.arrSkills.Length < 2) return false;
        _AgentSkill skill = m_unitInfo.arrSkills[1];
        if (m_unitInfo.activeTouch)
        {
            skill.init();
            List<Target> found = new List<Target>();
            get_target_monster(ref found, skill.mainTarget, _localPos);
            int count = skill.mainTarget.nCount[Mathf.Min(skill.mainTarget.nCount.Length - 1, m_nLevel)];
            skill.mainTarget.curTarget = new List<Agent>();
            for (int i = 0; i < found.Count && i < count; i++)
                skill.mainTarget.curTarget.Add(found[i].m_agent);
            if (skill.mainTarget.curTarget.Count == 0)
            {
                if (string.IsNullOrEmpty(skill.bullet) && string.IsNullOrEmpty(skill.execFunc)) return false;
                skill.mainTarget.curPos = new List<Vector3>();
                skill.mainTarget.curPos.Add(_localPos);
            }
        }
        else if (search_target(ref skill))
        {
            return false;
        }
        set_direction(transform.localPosition.x, _localPos.x);
        play_ani("skill", ref skill);
        StartCoroutine(co_active(skill));
        return true;
    }

    IEnumerator co_active(_AgentSkill _skill)
    {
        yield return StartCoroutine(co_wait_for_time(_skill.fExecuteDelay));
        hit(_skill);
    }

    /// <summary>
    /// Levels up while the experience reaches the next step of s_expLevel.
    /// </summary>
    public override void _update_exp(int _giveExp)
    {
        bool levelUp = false;
        while (m_nLevel < s_expLevel.Length && m_nExp >= s_expLevel[m_nLevel])
        {
            m_nLevel++;
            levelUp = true;
        }
        if (!levelUp) return;
        float rate = m_fMaxHp > 0f ? m_fHp / m_fMaxHp : 1f;
        m_fMaxHp = m_unitStat.fHp[Mathf.Min(m_unitStat.fHp.Length - 1, m_nLevel)];
        m_fHp = m_fMaxHp * rate;
        init_buff(this);
        update_level_text();
    }

    void update_level_text()
    {
        if (m_textLevel != null) m_textLevel.text = "Lv." + (m_nLevel + 1);
    }

    // Heroes are not put away on death: they lie down and revive where they were sent last.
    protected override void _co_dead(float _wait)
    {
        set_ani("death");
        if (m_btnUI != null) m_btnUI.interactable = false;
        StartCoroutine(co_revive());
    }

    IEnumerator co_revive()
    {
        yield return StartCoroutine(co_wait_for_time(m_reviveTime));
        int level = m_nLevel;
        enable_agent(true);
        m_nLevel = level;
        transform.localPosition = m_vStandByPos;
        reset_hp();
        s_listWarriors.Add(this);
        s_listAlly.Add(this);
        s_listHero.Add(this);
        if (m_btnUI != null) m_btnUI.interactable = true;
        set_ani("revive");
        add_ani(m_idle);
        init_passive();
        start_state();
    }
}
