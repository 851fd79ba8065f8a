using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// A tower that shoots the monsters in its range: its skills find the targets and it fires the
// skill's bullet from its launchers, one after another. Base of the cannon and magic towers,
// whose bullets are of their own kinds. Towers level up with experience.
public class ArcherTower : Agent
{
    [HideInInspector] public _Fighter m_data = null;

    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.TOWER;
        m_towerType = eTowerType.eTYPE_ARCHER;
    }

    // Key of the tower's upgrades in KgGameLogic.m_dicUpgradeBuff.
    protected virtual string upgrade_key()
    {
        return "Archer";
    }

    protected override void disable_unit()
    {
        s_listTower.Remove(this);
    }

    public void init(string _key, Vector3 _standByPos, Button _site, int _idSite, bool _skipBuildTime)
    {
        gameObject.SetActive(true);
        m_isSimulate = false;
        transform.Find("imgArea").gameObject.SetActive(false);
        init_data(_key);
        m_vStandByPos = _standByPos;
        m_btnSite = _site;
        m_idSite = _idSite;
        s_listTower.Add(this);
        StartCoroutine(co_build(_skipBuildTime));
    }

    /// <summary>
    /// Takes the tower's data; a simulated tower only shows its range.
    /// </summary>
    public override void init_data(string strKey, bool _simulate = false)
    {
        m_strDataKey = strKey;
        m_poolKey = strKey;
        m_data = TowerInfoLoader.instance().get_data(strKey);
        m_unitInfo = m_data.info;
        m_unitStat = m_data.stat;
        m_side = 0;
        if (m_unitStat.fHp != null && m_unitStat.fHp.Length > 0)
            m_fMaxHp = m_unitStat.fHp[Mathf.Min(m_unitStat.fHp.Length - 1, m_nLevel)];
        m_fHp = m_fMaxHp;
        init_buff(this);
        // The player's upgrades: range in map units and percent, damage in percent.
        m_curRate = new _UnitCurStatRate();
        m_curRate.fAttackRange = upgrade_stat(upgrade_key(), "arx");
        m_curRate.fAttackRangeP = upgrade_stat(upgrade_key(), "arx_p") * 0.01f;
        add_damage((upgrade_stat(upgrade_key(), "ap_p") + upgrade_stat(upgrade_key(), "map_p")) * 0.01f);
        update_area();
    }

    // The range ellipse of the first skill (Agent.check_area reads it).
    protected void update_area()
    {
        m_areaXrp = 1f;
        m_areaYrp = 1f;
        if (m_unitInfo.arrSkills == null || m_unitInfo.arrSkills.Length == 0) return;
        float[] rx = m_unitInfo.arrSkills[0].mainTarget.fRx;
        if (rx == null || rx.Length == 0) return;
        float range = rx[Mathf.Min(rx.Length - 1, m_nLevel)];
        range += range * m_curRate.fAttackRangeP + m_curRate.fAttackRange;
        m_areaXrp = range * range;
        m_areaYrp = range * 0.75f * range * 0.75f;
    }

    IEnumerator co_build(bool _skipBuildTime)
    {
        if (!_skipBuildTime) yield return StartCoroutine(co_wait_for_time(set_ani("build")));
        set_ani(m_idle, true);
        start_state();
    }

    protected override IEnumerator co_state_idle()
    {
        isReadyToFight = false;
        while (true)
        {
            yield return null;
            if (is_paused() || KgGameLogic.is_game_paused() || m_isCoolTime) continue;
            int id = get_next_skill_id();
            if (id < 0) continue;
            _AgentSkill skill = m_unitInfo.arrSkills[id];
            if (!search_target(ref skill))
            {
                pop_next_skill_id();
                m_stateSequence.new_state("attack", co_state_attack(skill));
                yield break;
            }
        }
    }

    protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
    {
        isReadyToFight = true;
        play_ani("attack", ref skill);
        m_isCoolTime = true;
        m_tweenCoolTime = DOVirtual.DelayedCall(Mathf.Max(skill.fCoolTime, 0.05f), () =>
        {
            m_isCoolTime = false;
            m_tweenCoolTime = null;
        }, false);
        m_tweenCoolTime.timeScale = is_paused() ? 0f : timeScale;
        yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
        // A skill function named in the data runs by name; otherwise the skill's bullet flies.
        if (!string.IsNullOrEmpty(skill.execFunc))
            StartCoroutine(skill.execFunc, new object[1] { skill });
        else
            StartCoroutine(co_shoot(skill));
        m_stateSequence.new_state("idle", co_state_idle());
    }

    // Fires the skill's bullet at each target, from the tower's launchers in turn,
    // s_fDelayBetweenLaunchers apart.
    IEnumerator co_shoot(_AgentSkill _skill)
    {
        List<Agent> targets = _skill.mainTarget.curTarget;
        for (int i = 0; targets != null && i < targets.Count; i++)
        {
            if (i > 0) yield return StartCoroutine(co_wait_for_time(s_fDelayBetweenLaunchers));
            Vector3 from = transform.localPosition;
            if (m_launchers != null && m_launchers.Length > 0)
                from = KgGameLogic.instance().local_position(m_launchers[i % m_launchers.Length].transform.position);
            Bullet.shoot_at(this, _skill, targets[i], from);
        }
    }

    /// <summary>
    /// Levels up while the experience reaches the next step of s_expPerTowerLevel.
    /// </summary>
    public override void _update_exp(int _giveExp)
    {
        int level = m_nLevel;
        while (m_nLevel < s_expPerTowerLevel.Length && m_nExp >= s_expPerTowerLevel[m_nLevel])
            m_nLevel++;
        if (level == m_nLevel) return;
        init_buff(this);
        update_area();
    }
}
