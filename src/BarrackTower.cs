using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A barrack: keeps its warriors (skill 0: nCount warriors of info "warrior", each sent again
// coolTime seconds after it dies) around a stand-by point on the path, which the player may move
// within the barrack's range.
public class BarrackTower : Agent
{
    [HideInInspector] public _Fighter m_data = null;
    [HideInInspector] public WarriorProc[] m_warriors = new WarriorProc[0];
    [HideInInspector] public Agent[] m_assignedTargets = new Agent[0];
    [HideInInspector] public BarrackLauncher[] m_barrackLaunchers = new BarrackLauncher[0];

    static Vector3[] s_offsets = new Vector3[] { new Vector3(0f, 14f), new Vector3(-16f, -8f), new Vector3(16f, -8f) };

    protected override void init_unit()
    {
        m_unitType = E_UNIT_TYPE.TOWER;
        m_towerType = eTowerType.eTYPE_BARRACK;
    }

    protected override void disable_unit()
    {
        s_listTower.Remove(this);
        // Warriors not handed over to an upgraded barrack go with it.
        for (int i = 0; i < m_warriors.Length; i++)
        {
            if (Agent.is_valid(m_warriors[i]) && m_warriors[i].get_parent_tower() == this)
                m_warriors[i].release(0f);
            m_warriors[i] = null;
        }
    }

    /// <summary>
    /// Builds the barrack; a zero stand-by point means the nearest point of the nearest path.
    /// </summary>
    public void init(string _key, Vector3 _standByPos, Button _site, int _idSite, bool _skipBuildTime)
    {
        gameObject.SetActive(true);
        m_isSimulate = false;
        transform.Find("imgArea").gameObject.SetActive(false);
        init_data(_key);
        m_btnSite = _site;
        m_idSite = _idSite;
        if (_standByPos == Vector3.zero) _standByPos = nearest_path_point();
        m_vStandByPos = _standByPos;
        int count = m_unitInfo.arrSkills[0].mainTarget.nCount[0];
        m_warriors = new WarriorProc[count];
        m_assignedTargets = new Agent[count];
        m_barrackLaunchers = new BarrackLauncher[count];
        for (int i = 0; i < count; i++)
            m_barrackLaunchers[i] = new BarrackLauncher();
        s_listTower.Add(this);
        StartCoroutine(co_build(_skipBuildTime));
    }

    public override void init_data(string strKey, bool _simulate = false)
    {
        m_strDataKey = strKey;
        m_poolKey = strKey;
        m_data = TowerInfoLoader.instance().get_data(strKey);
        m_unitInfo = m_data.info;
        m_unitStat = m_data.stat;
        m_side = 0;
        init_buff(this);
        float[] rx = m_unitInfo.arrSkills[0].mainTarget.fRx;
        float range = rx[Mathf.Min(rx.Length - 1, m_nLevel)];
        m_areaXrp = range * range;
        m_areaYrp = range * 0.75f * range * 0.75f;
    }

    Vector3 nearest_path_point()
    {
        Vector2 best = transform.localPosition;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < AMap.instance().max_path(); i++)
        {
            Transform[] points = AMap.instance().get_path_points(i);
            if (points == null || points.Length == 0) continue;
            Vector2 pos = calculate_closest_point_through_path(transform.localPosition, points);
            float distance = Vector2.Distance(pos, transform.localPosition);
            if (pos != Vector2.zero && distance < bestDistance)
            {
                best = pos;
                bestDistance = distance;
            }
        }
        return best;
    }

    IEnumerator co_build(bool _skipBuildTime)
    {
        if (!_skipBuildTime) yield return StartCoroutine(co_wait_for_time(set_ani("build")));
        set_ani(m_idle, true);
        float coolTime = m_unitInfo.arrSkills[0].fCoolTime;
        for (int i = 0; i < m_barrackLaunchers.Length; i++)
        {
            if (!m_barrackLaunchers[i].m_isSetWarrior)
                m_barrackLaunchers[i].init(m_data.nGrade, apply_random_offset(m_vStandByPos, i), coolTime, this, i, null);
        }
        start_state();
    }

    /// <summary>
    /// Key of this barrack's warriors.
    /// </summary>
    public string warrior_key()
    {
        if (m_unitInfo.dicInfo != null && m_unitInfo.dicInfo.ContainsKey("warrior")) return m_unitInfo.dicInfo["warrior"];
        return "war" + m_data.nGrade;
    }

    /// <summary>
    /// The place of warrior index around a stand-by point, with a little jitter.
    /// </summary>
    public Vector3 apply_random_offset(Vector3 _pos, int _index)
    {
        Vector3 offset = s_offsets[_index % s_offsets.Length];
        return _pos + offset + new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 3f));
    }

    /// <summary>
    /// Moves the stand-by point to a battle-local point inside the barrack's range; false (and
    /// nothing moves) outside it.
    /// </summary>
    public bool reset_stand_by_pos(Vector2 _localPos)
    {
        if (!check_area(_localPos)) return false;
        m_vStandByPos = _localPos;
        for (int i = 0; i < m_barrackLaunchers.Length; i++)
        {
            Vector3 pos = apply_random_offset(m_vStandByPos, i);
            m_barrackLaunchers[i].m_standByPos = pos;
            if (Agent.is_valid(m_warriors[i])) m_warriors[i].move_to_stand_by_pos(pos);
        }
        on_cancel_reset_stand_by_pos();
        return true;
    }

    // The barrack sends warriors again as they fall.
    protected override IEnumerator co_state_idle()
    {
        while (true)
        {
            yield return null;
            if (is_paused() || KgGameLogic.is_game_paused()) continue;
            float diffTime = Time.deltaTime * KgGameLogic.get_game_speed();
            for (int i = 0; i < m_barrackLaunchers.Length; i++)
                m_barrackLaunchers[i].update(diffTime);
        }
    }
}
