/*
 * A thrown trap flies like any bullet, then stays armed where it lands. On each unpaused frame it
 * checks the valid, attackable monsters, and the first one inside its skill radius sets it off
 * once and releases it.
 */
using System.Collections.Generic;
using UnityEngine;

// A trap a hero throws on a point. It waits there until a monster comes within its skill's
// radius, then goes off through KgGameLogic.finalize_trap.
public class BltTrap : Bullet
{
    static List<BltTrap> s_listTrap = new List<BltTrap>();

    bool m_isArmed = false;

    public static void set_game_pause_trap(bool _pause)
    {
        BltTrap[] traps = s_listTrap.ToArray();
        for (int i = 0; i < traps.Length; i++)
        {
            if (traps[i] == null) continue;
            if (_pause) traps[i].pause();
            else traps[i].resume(true);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        s_listTrap.Add(this);
        // A pooled trap starts unarmed again and arms only when its flight ends.
        m_isArmed = false;
    }

    protected override void OnDisable()
    {
        s_listTrap.Remove(this);
        m_isArmed = false;
        base.OnDisable();
    }

    protected override void on_arrive()
    {
        m_isArmed = true;
    }

    protected override void Update()
    {
        base.Update();
        if (!m_isArmed || is_paused() || KgGameLogic.is_game_paused()) return;
        // The radius is fRx at the trap's level, capped at the last entry (three entries at level
        // 5 use index 2). With no entries it stays 0 and nothing triggers.
        float radius = 0f;
        if (m_skill.mainTarget.fRx != null && m_skill.mainTarget.fRx.Length > 0)
            radius = m_skill.mainTarget.fRx[Mathf.Min(m_skill.mainTarget.fRx.Length - 1, m_nLevel)];
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (!Agent.is_valid(mon) || mon.m_isUnAttackable) continue;
            if (Vector2.Distance(mon.transform.localPosition, transform.localPosition) < radius)
            {
                // Disarming first keeps it from firing twice.
                m_isArmed = false;
                if (m_parent != null) KgGameLogic.instance().finalize_trap(this);
                release(0f);
                return;
            }
        }
    }
}
