using UnityEngine;

// One warrior slot of a barrack (BarrackTower.m_barrackLaunchers): sends the slot's warrior out
// and sends a new one coolTime seconds of game time after it dies.
public class BarrackLauncher
{
    public bool m_isSetWarrior = false;
    public Vector3 m_standByPos;

    BarrackTower m_owner = null;
    int m_index = 0;
    float m_coolTime = 0f;
    float m_remain = 0f;

    /// <summary>
    /// Sends the slot's warrior to the stand-by point. When an upgraded barrack takes over from
    /// prevTower, the old slot's living warrior is replaced where it stands, keeping its target.
    /// </summary>
    public void init(int _grade, Vector3 _standByPos, float _coolTime, BarrackTower _owner, int _index, BarrackTower _prevTower)
    {
        m_isSetWarrior = true;
        m_owner = _owner;
        m_index = _index;
        m_coolTime = _coolTime;
        m_standByPos = _standByPos;
        m_remain = 0f;

        Vector3 from = _owner.transform.localPosition;
        WarriorProc prev = _prevTower != null ? _prevTower.m_warriors[_index] : null;
        if (Agent.is_valid(prev))
        {
            from = prev.transform.localPosition;
            _prevTower.m_warriors[_index] = null;
            prev.release(0f);
        }
        send(from, _owner.m_assignedTargets[_index]);
    }

    void send(Vector3 _from, Agent _target)
    {
        string key = m_owner.warrior_key();
        GameObject obj = PrefabPool.instance().pop_unit(key, "avatar", "/Warrior/");
        obj.transform.SetParent(KgGameLogic.instance().m_rootBattle, false);
        WarriorProc warrior = obj.GetComponent<WarriorProc>();
        warrior.init(m_owner, _from, _target, m_index, key);
        if (!Agent.is_valid(_target)) warrior.move_to_stand_by_pos(m_standByPos);
        else warrior.m_vStandByPos = m_standByPos;
        m_owner.m_warriors[m_index] = warrior;
    }

    /// <summary>
    /// Counts down after the warrior's death and sends a new one.
    /// </summary>
    public void update(float _diffTime)
    {
        if (!m_isSetWarrior || Agent.is_valid(m_owner.m_warriors[m_index])) return;
        m_remain += _diffTime;
        if (m_remain < m_coolTime) return;
        m_remain = 0f;
        m_owner.m_assignedTargets[m_index] = null;
        send(m_owner.transform.localPosition, null);
    }
}
