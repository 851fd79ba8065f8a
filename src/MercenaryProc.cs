using System.Collections;
using UnityEngine;

// A mercenary summoned onto the map for its life time; it fights like a warrior, then dies.
public class MercenaryProc : WarriorProc
{
    /// <summary>
    /// Summons mercenary key at pos (battle-local) for lifeTime seconds of game time, grown to the
    /// player's level of that mercenary. It may belong to a barrack slot (tower, index), fight a
    /// first target, go under another parent, and take the place of an earlier unit.
    /// </summary>
    public void init(BarrackTower _tower, Vector3 _pos, Agent _target, int _index, string _key, float _lifeTime, Transform _parent, Agent _prev)
    {
        gameObject.SetActive(true);
        if (_parent != null) transform.SetParent(_parent, false);
        if (_prev != null)
        {
            _pos = _prev.transform.localPosition;
            _prev.release(0f);
        }
        m_tower = _tower;
        m_index = _index;
        _Fighter data = FighterInfoLoader.instance().get_data(_key);
        _UnitStat stat = data.stat;
        UnitUserData user = DataManager.instance().get_unit_user_data(int.Parse(_key.Substring(3)), "Mercenary");
        // Read at gLv - 1, so levels 0 and 1 fight alike (as the hero room shows them).
        data.add_growth_data(ref stat, user != null ? Mathf.Max((int)user.gLv - 1, 0) : 0, 1f);
        init_fighter(data, stat, _key);
        join(_pos);
        if (is_valid(_target)) set_target(_target);
        if (_lifeTime > 0f) StartCoroutine(co_life_time(_lifeTime));
    }

    IEnumerator co_life_time(float _lifeTime)
    {
        yield return StartCoroutine(co_wait_for_time(_lifeTime));
        if (!is_dead()) dead(eTowerType.eTYPE_NONE, null);
    }
}
