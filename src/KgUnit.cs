using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Base of every battle unit (Agent) and bullet: level, death, pause and speed, and waits in game
// time. Agent declares its own Awake/OnEnable/OnDisable, which call init_unit/enable_unit/disable_unit.
public class KgUnit : MonoBehaviour
{
    // The tower kind, and the weapon kind a hit or a death comes from.
    public enum eTowerType
    {
        eTYPE_NONE = 0,
        eTYPE_ARCHER,
        eTYPE_BARRACK,
        eTYPE_CANNON,
        eTYPE_MAGIC,
    }

    static List<KgUnit> s_listBullet = new List<KgUnit>();

    [HideInInspector] public int m_nLevel = 0;
    [HideInInspector] public bool m_isNeutralized = false;
    [HideInInspector] public int m_neutralizedCount = 0;
    // Speed multiplier of this unit alone (slows and hastes), on top of the game speed.
    [HideInInspector] public float m_unitTimeScale = 1f;
    [HideInInspector] public E_UNIT_TYPE m_unitType = E_UNIT_TYPE.NORMAL;
    [HideInInspector] public bool m_isDied = false;

    // Pool key the unit goes back under in release(); null = its name without "(Clone)".
    protected string m_poolKey = null;

    float m_timeScale = 1f;
    bool m_isPaused = false;

    /// <summary>
    /// The game speed currently applied to this unit.
    /// </summary>
    public float timeScale
    {
        get { return m_timeScale; }
    }

    /// <summary>
    /// Pauses or resumes every live bullet; resending false applies a new game speed.
    /// </summary>
    public static void set_game_pause_bullet(bool _pause)
    {
        KgUnit[] bullets = s_listBullet.ToArray();
        for (int i = 0; i < bullets.Length; i++)
        {
            if (bullets[i] == null) continue;
            if (_pause) bullets[i].pause();
            else bullets[i].resume(true);
        }
    }

    // Bullets join the list while they are active.
    protected void register_bullet(bool _add)
    {
        s_listBullet.Remove(this);
        if (_add) s_listBullet.Add(this);
    }

    public bool is_dead()
    {
        return m_isDied;
    }

    public bool is_paused()
    {
        return m_isPaused;
    }

    protected virtual void init_unit()
    {
    }

    protected virtual void enable_unit()
    {
        m_isDied = false;
        m_isPaused = false;
        m_unitTimeScale = 1f;
        m_timeScale = KgGameLogic.get_game_speed();
        // A unit taken from the pool starts at the game's current speed, or paused with the game.
        if (KgGameLogic.is_game_paused())
            pause();
        else
            _set_speed(m_timeScale);
    }

    protected virtual void disable_unit()
    {
    }

    public void pause()
    {
        m_isPaused = true;
        _set_speed(0f);
        _pause();
    }

    /// <summary>
    /// _byGame: the game resumed or changed speed, so the game speed is taken again. A unit
    /// still stunned or frozen, or a game still paused, keeps the unit paused.
    /// </summary>
    public void resume(bool _byGame)
    {
        if (_byGame) m_timeScale = KgGameLogic.get_game_speed();
        if (KgGameLogic.is_game_paused() || m_isNeutralized) return;
        m_isPaused = false;
        _set_speed(m_timeScale);
        _resume();
    }

    protected virtual void _pause()
    {
    }

    protected virtual void _resume()
    {
    }

    protected virtual void _set_speed(float _timeScale)
    {
    }

    /// <summary>
    /// Sets the unit's own speed multiplier (1 = normal).
    /// </summary>
    public void update_speed(float _rate)
    {
        m_unitTimeScale = _rate;
        if (!m_isPaused) _set_speed(m_timeScale);
    }

    // A rate at or below zero would stop the unit for good; it is held at 0.1.
    static float speed_rate(float _rate)
    {
        return _rate < 0.1f ? 0.1f : _rate;
    }

    /// <summary>
    /// Multiplies the unit's speed by rate; sub_speed with the same rate undoes it.
    /// </summary>
    public void add_speed(float _rate)
    {
        update_speed(m_unitTimeScale * speed_rate(_rate));
    }

    public void sub_speed(float _rate)
    {
        update_speed(m_unitTimeScale / speed_rate(_rate));
    }

    /// <summary>
    /// Sum of one stat of the player's upgrades for a target ("Archer", "Barrack", ...), from
    /// KgGameLogic.m_dicUpgradeBuff; 0 without any.
    /// </summary>
    protected static float upgrade_stat(string _target, string _stat)
    {
        KgGameLogic logic = KgGameLogic.instance();
        if (logic == null || logic.m_dicUpgradeBuff == null || !logic.m_dicUpgradeBuff.ContainsKey(_target)) return 0f;
        float sum = 0f;
        List<_UpgradeBuff> buffs = logic.m_dicUpgradeBuff[_target];
        for (int i = 0; i < buffs.Count; i++)
        {
            if (buffs[i].dicStat.ContainsKey(_stat)) sum += float.Parse(buffs[i].dicStat[_stat][0]);
        }
        return sum;
    }

    /// <summary>
    /// Puts the unit back into its pool after the delay.
    /// </summary>
    public void release(float _delay)
    {
        string key = m_poolKey;
        if (string.IsNullOrEmpty(key)) key = name.Replace("(Clone)", string.Empty);
        PrefabPool.instance().return_to_pool(key, gameObject, _delay);
    }

    /// <summary>
    /// Waits a span of game time and stalls while the game or this unit is paused.
    /// </summary>
    public IEnumerator co_wait_for_time(float _time = 0f)
    {
        return co_wait_for_time(_time, false);
    }

    /// <summary>
    /// _ignoreSelfPause: only a game pause stalls the wait (a stun waits out its own pause).
    /// </summary>
    public IEnumerator co_wait_for_time(float _time, bool _ignoreSelfPause)
    {
        while (is_held(_ignoreSelfPause))
            yield return null;
        while (0f < _time)
        {
            yield return null;
            _time -= Time.deltaTime * KgGameLogic.get_game_speed();
            while (is_held(_ignoreSelfPause))
                yield return null;
        }
    }

    bool is_held(bool _ignoreSelfPause)
    {
        return KgGameLogic.is_game_paused() || (!_ignoreSelfPause && m_isPaused);
    }

    /// <summary>
    /// Whether pos lies inside the ellipse around this unit with squared radii rx2 and ry2.
    /// </summary>
    public bool check_area(Vector3 _pos, float _rx2, float _ry2)
    {
        return check_area(transform.localPosition, _pos, _rx2, _ry2);
    }

    public bool check_area(Vector3 _center, Vector3 _pos, float _rx2, float _ry2)
    {
        float dx = _center.x - _pos.x;
        float dy = _center.y - _pos.y;
        return dx * dx / _rx2 + dy * dy / _ry2 < 1f;
    }
}
