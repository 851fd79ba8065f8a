/*
 * Keeps timed entries that update_state counts down in game time scaled by game speed, starting
 * the owner's coroutine by name when one runs out. stop_state only halts the countdown and keeps
 * the entries; clear_state drops them all.
 */
using System.Collections.Generic;
using UnityEngine;

// The passive skills of a unit: each reruns the owner's coroutine named by the skill every cooldown
// of game time (a cooldown of 0 runs it once), with the skill as its argument.
public class KgStatePassiveManager
{
    class Passive
    {
        public string funcName;
        public _AgentSkill skill;
        public float coolTime;
        public float remain;
    }

    Agent m_owner = null;
    List<Passive> m_listPassive = new List<Passive>();
    bool m_isStarted = false;

    public void init(Agent _owner)
    {
        clear_state();
        m_owner = _owner;
    }

    public void new_state(string _funcName, ref _AgentSkill _skill, float _coolTime)
    {
        Passive passive = new Passive();
        passive.funcName = _funcName;
        passive.skill = _skill;
        passive.coolTime = _coolTime;
        // With remain at zero, a new entry fires on the first update after start_state.
        passive.remain = 0f;
        m_listPassive.Add(passive);
    }

    public void update_state()
    {
        if (!m_isStarted || m_owner == null || !m_owner.isActiveAndEnabled)
            return;
        float diffTime = Time.deltaTime * KgGameLogic.get_game_speed();
        // Iterates backwards so that removing a one-shot entry does not skip the entry after it.
        for (int i = m_listPassive.Count - 1; i >= 0; i--)
        {
            Passive passive = m_listPassive[i];
            passive.remain -= diffTime;
            if (passive.remain > 0f)
                continue;
            // Remain is reset to the full cooldown, so any overshoot below zero is lost: with a
            // cooldown of 2 and remain at -0.1, the next run comes 2 seconds after this frame.
            if (passive.coolTime > 0f)
                passive.remain = passive.coolTime;
            else
                m_listPassive.RemoveAt(i);
            m_owner.StartCoroutine(passive.funcName, new object[1] { passive.skill });
        }
    }

    public void start_state()
    {
        m_isStarted = true;
    }

    public void stop_state()
    {
        m_isStarted = false;
    }

    public void clear_state()
    {
        m_isStarted = false;
        m_listPassive.Clear();
    }
}
