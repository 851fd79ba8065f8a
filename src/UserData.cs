using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's owned items and units, cleared stages and the two string stores. DataManager
/// saves each part under its own key.
/// </summary>
public class UserData
{
	// Secure key/value store: event and reward times, daily reward claims, chest state.
	public Dictionary<string, ObscuredString> m_seure = new Dictionary<string, ObscuredString>();
	// Records and claims of the named modes (e.g. "infinity_wave", "infinity_reward_5").
	public Dictionary<string, ObscuredString> m_coupon = new Dictionary<string, ObscuredString>();
	// One entry per stage in order, index = stage id - 1.
	public List<_DataIC> m_listClearedStage = new List<_DataIC>();

	public List<ItemUserData> m_listItem = new List<ItemUserData>();
	public List<UnitUserData> m_listUnit = new List<UnitUserData>();
	// Unit records changed since the last DataManager.save_etc, which writes them only then.
	public bool m_dirty5 = false;

	/// <summary>
	/// Grants a reward list; each count is scaled by _rate and rounded half up (1 item at 0.5
	/// gives 1). The caller's list is left as it is.
	/// </summary>
	public void add_item(List<ItemUserData> _items, float _rate = 1f)
	{
		if (null == _items) return;
		for (int i = 0; i < _items.Count; ++i) {
			float scaled = (int)_items[i].cnt * _rate;
			int cnt = (int)System.Math.Round(scaled, System.MidpointRounding.AwayFromZero);
			add_item(_items[i].id, _items[i].type, cnt);
		}
	}

	public void add_item(ItemUserData _item)
	{
		add_item(_item.id, _item.type, (int)_item.cnt);
	}

	/// <summary>
	/// "Money" and "Cash" go to the gold and gem balances, "Hero" and "Mercenary" make the unit
	/// owned at its first level, anything else adds to the owned item's count.
	/// </summary>
	public void add_item(int _id, string _type, int _cnt, int _x = 0)
	{
		switch (_type) {
		case "Money":
			Globals.instance().curGold += _cnt;
			break;
		case "Cash":
			Globals.instance().curGems += _cnt;
			break;
		case "Hero":
			// Heroes count levels from 0, so an owned hero is never replaced.
			if (null == get_unit(_id, _type, false)) {
				m_listUnit.Add(new UnitUserData(_id, _type, 0, 0));
				m_dirty5 = true;
			}
			break;
		case "Mercenary":
			add_unit(new UnitUserData(_id, _type, 0, 1));
			break;
		default:
			find_item(_id, _type, true).cnt += _cnt;
			break;
		}
	}

	/// <summary>
	/// The owned record itself (callers change it and save); null when absent unless _create,
	/// which adds a 0-count record.
	/// </summary>
	public ItemUserData find_item(int _id, string _type, bool _create)
	{
		for (int i = 0; i < m_listItem.Count; ++i) {
			if (m_listItem[i].id == _id && m_listItem[i].type == _type)
				return m_listItem[i];
		}
		if (!_create) return null;

		ItemUserData item = new ItemUserData(_id, _type, 0, 0);
		m_listItem.Add(item);
		return item;
	}

	public ItemUserData get_item_user_data(int _id, string _type, bool _create = true)
	{
		return find_item(_id, _type, _create);
	}

	/// <summary>
	/// Uses one of an owned item and returns how many are left.
	/// </summary>
	public int delete_item(int _id, string _type)
	{
		ItemUserData item = find_item(_id, _type, false);
		if (null == item) return 0;
		return delete_item(item, 1);
	}

	/// <summary>
	/// Takes _count from the record, never below 0, and returns how many are left.
	/// </summary>
	public int delete_item(ItemUserData _item, int _count)
	{
		int left = (int)_item.cnt - _count;
		_item.cnt = left < 0 ? 0 : left;
		return (int)_item.cnt;
	}

	/// <summary>
	/// Copies of the owned items of that type with a count above 0; changing them changes nothing
	/// owned.
	/// </summary>
	public List<ItemUserData> get_item_list(string _type)
	{
		List<ItemUserData> list = new List<ItemUserData>();
		for (int i = 0; i < m_listItem.Count; ++i) {
			ItemUserData item = m_listItem[i];
			if (item.type == _type && 0 < (int)item.cnt)
				list.Add(new ItemUserData(item.id, item.type, (int)item.cnt, 0));
		}
		return list;
	}

	/// <summary>
	/// Takes each entry's count from the owned "Food" item with the same id.
	/// </summary>
	public void delete_food(List<ItemUserData> _foods)
	{
		for (int i = 0; i < _foods.Count; ++i) {
			ItemUserData owned = find_item(_foods[i].id, "Food", false);
			if (null != owned)
				delete_item(owned, (int)_foods[i].cnt);
		}
	}

	/// <summary>
	/// Adds the unit, or replaces a record at gLv 0; an owned unit stays as it is.
	/// </summary>
	public void add_unit(UnitUserData _unit)
	{
		for (int i = 0; i < m_listUnit.Count; ++i) {
			if (m_listUnit[i].id == _unit.id && m_listUnit[i].type == _unit.type) {
				if (0 == (int)m_listUnit[i].gLv) {
					m_listUnit[i] = _unit;
					m_dirty5 = true;
				}
				return;
			}
		}
		m_listUnit.Add(_unit);
		m_dirty5 = true;
	}

	/// <summary>
	/// The unit record itself; null when absent unless _create, which adds an empty one (gLv 0).
	/// </summary>
	public UnitUserData get_unit(int _id, string _type, bool _create)
	{
		for (int i = 0; i < m_listUnit.Count; ++i) {
			if (m_listUnit[i].id == _id && m_listUnit[i].type == _type)
				return m_listUnit[i];
		}
		if (!_create) return null;

		UnitUserData unit = new UnitUserData(_id, _type, 0, 0);
		m_listUnit.Add(unit);
		m_dirty5 = true;
		return unit;
	}
}
