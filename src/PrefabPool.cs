using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools of reusable copies of prefabs, one pool per key. A pool loads its prefab from
/// "&lt;bundle&gt;&lt;folder&gt;&lt;key&gt;" (see BundleManager), e.g. ("AT_1", "tower") from
/// "tower/AT_1" and ("blt_arrow_1", "prefab", "/Bullet/") from "prefab/Bullet/blt_arrow_1"; a key
/// first asked for without a bundle (the hit and death effects) comes from "prefab/Effect/&lt;key&gt;".
/// Copies keep the "(Clone)" name Instantiate gives them and wait inactive under the pool.
/// </summary>
public class PrefabPool : StaticObject
{
    private static PrefabPool s_instance = null;
    private static bool s_appIsQuitting = false;

    public static PrefabPool instance()
    {
        if (s_appIsQuitting) return null;
        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "PrefabPool";
            s_instance = obj.AddComponent(typeof(PrefabPool)) as PrefabPool;
        }
        return s_instance;
    }

    class _Pool
    {
        public string path;
        public GameObject prefab;
        public int grow = 1;
        public List<GameObject> free = new List<GameObject>();
    }

    class _Return
    {
        public string key;
        public GameObject obj;
        public float time;
    }

    private Dictionary<string, _Pool> m_pools = new Dictionary<string, _Pool>();
    private List<_Return> m_returns = new List<_Return>();
    private float m_updateSpeed = 1f;

    void Awake()
    {
        _Awake();
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    /// <summary>
    /// Makes sure the pool has at least _count copies waiting; _grow is how many copies are made at
    /// once when the pool runs dry.
    /// </summary>
    public void init_pool(string _key, int _count, int _grow, string _bundle, string _folder = "/")
    {
        _Pool pool = get_pool(_key, _bundle, _folder);
        pool.grow = Mathf.Max(1, _grow);
        remove_destroyed(pool);
        while (pool.free.Count < _count)
        {
            pool.free.Add(create(pool));
        }
    }

    public GameObject pop_unit(string _key)
    {
        return pop_unit(_key, "prefab", "/Effect/");
    }

    /// <summary>
    /// A copy from the key's pool, made on first use. It is handed out inactive, still under the
    /// pool: the caller (or the unit's own init) places and activates it.
    /// </summary>
    public GameObject pop_unit(string _key, string _bundle, string _folder = "/")
    {
        _Pool pool = get_pool(_key, _bundle, _folder);
        remove_destroyed(pool);
        if (pool.free.Count == 0)
        {
            for (int i = 0; i < pool.grow; ++i)
            {
                pool.free.Add(create(pool));
            }
        }

        GameObject obj = pool.free[pool.free.Count - 1];
        pool.free.RemoveAt(pool.free.Count - 1);
        cancel_return(obj);
        return obj;
    }

    /// <summary>
    /// Puts the object back after _delay seconds of game time (scaled by set_update_speed, so a
    /// paused game keeps it out): it is deactivated and waits under the pool again.
    /// </summary>
    public void return_to_pool(string _key, GameObject _obj, float _delay)
    {
        if (!_obj)
            return;

        cancel_return(_obj);
        if (_delay <= 0f)
        {
            put_back(_key, _obj);
            return;
        }

        _Return ret = new _Return();
        ret.key = _key;
        ret.obj = _obj;
        ret.time = _delay;
        m_returns.Add(ret);
    }

    /// <summary>
    /// Game speed for the return timers: 0 while paused, else the current game speed.
    /// </summary>
    public void set_update_speed(float _speed)
    {
        m_updateSpeed = _speed;
    }

    void Update()
    {
        float dt = Time.deltaTime * m_updateSpeed;
        for (int i = 0; i < m_returns.Count; )
        {
            _Return ret = m_returns[i];
            ret.time -= dt;
            if (ret.time > 0f)
            {
                ++i;
                continue;
            }

            m_returns.RemoveAt(i);
            put_back(ret.key, ret.obj);
        }
    }

    _Pool get_pool(string _key, string _bundle, string _folder)
    {
        _Pool pool;
        if (!m_pools.TryGetValue(_key, out pool))
        {
            pool = new _Pool();
            pool.path = _bundle + _folder + _key;
            m_pools[_key] = pool;
        }
        return pool;
    }

    GameObject create(_Pool _pool)
    {
        if (!_pool.prefab)
            _pool.prefab = Resources.Load<GameObject>(_pool.path);

        GameObject obj = Object.Instantiate(_pool.prefab, transform);
        obj.SetActive(false);
        return obj;
    }

    void put_back(string _key, GameObject _obj)
    {
        // Objects destroyed meanwhile (e.g. with their scene) are simply dropped.
        if (!_obj)
            return;

        _obj.SetActive(false);
        _obj.transform.SetParent(transform, false);

        _Pool pool;
        if (!m_pools.TryGetValue(_key, out pool))
        {
            pool = get_pool(_key, "prefab", "/Effect/");
        }
        if (!pool.free.Contains(_obj))
            pool.free.Add(_obj);
    }

    void cancel_return(GameObject _obj)
    {
        m_returns.RemoveAll(r => r.obj == _obj);
    }

    static void remove_destroyed(_Pool _pool)
    {
        _pool.free.RemoveAll(o => !o);
    }
}
