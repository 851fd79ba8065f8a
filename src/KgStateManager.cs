using System.Collections;
using UnityEngine;

// One running state of a unit (its action sequence or its trigger loop): a named routine run as a
// coroutine on the owner. A new state replaces the old one; it starts on the next update_state
// after start_state.
public class KgStateManager
{
    public string m_name = string.Empty;

    Agent m_owner = null;
    IEnumerator m_routine = null;
    Coroutine m_running = null;
    bool m_isStarted = false;

    public void init(Agent _owner)
    {
        clear_state();
        m_owner = _owner;
    }

    public void new_state(string _name, IEnumerator _routine)
    {
        stop_routine();
        m_name = _name;
        m_routine = _routine;
    }

    /// <summary>
    /// Starts the pending routine once the state is started and the owner is active.
    /// </summary>
    public void update_state()
    {
        if (!m_isStarted || m_routine == null || m_owner == null || !m_owner.isActiveAndEnabled)
            return;
        IEnumerator routine = m_routine;
        m_routine = null;
        m_running = m_owner.StartCoroutine(routine);
    }

    public void start_state()
    {
        m_isStarted = true;
    }

    public void stop_state()
    {
        m_isStarted = false;
        stop_routine();
        m_routine = null;
    }

    public void clear_state()
    {
        stop_state();
        m_name = string.Empty;
    }

    void stop_routine()
    {
        if (m_running != null && m_owner != null)
            m_owner.StopCoroutine(m_running);
        m_running = null;
    }
}
