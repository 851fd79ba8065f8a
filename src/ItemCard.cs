using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card view of a reward item, a mercenary or a soul: icon, count, level, grade stars and, for
/// some lists, the name. Widgets left empty are skipped.
/// </summary>
public class ItemCard : MonoBehaviour
{
	public RawImage m_icon;
	public Text m_count;
	public Text m_level;
	public Text m_name;
	/// <summary>Shown while the unit is not owned yet (level 0).</summary>
	public GameObject m_lock;
	public GameObject[] m_stars;

	/// <summary>
	/// A reward item: its icon and "x<count>".
	/// </summary>
	public void init(ItemUserData _item)
	{
		_ItemInfo info = ItemInfoLoader.instance().find_item_by_id(_item.id, _item.type);
		set_icon(info.strPicFile);
		set_text(m_count, "x" + (int)_item.cnt);
		set_text(m_level, string.Empty);
		set_text(m_name, string.Empty);
		set_lock(false);
		set_stars(info.grade);
	}

	/// <summary>
	/// A mercenary: its picture and level; locked while not owned.
	/// </summary>
	public void init(UnitUserData _unit)
	{
		int level = (int)_unit.gLv;
		set_picture("Icon_Mercenary" + _unit.id);
		set_text(m_count, string.Empty);
		set_text(m_level, level > 0 ? "Lv." + level : string.Empty);
		set_text(m_name, string.Empty);
		set_lock(level <= 0);
		set_stars(ItemInfoLoader.instance().find_item_by_id(_unit.id, "Mercenary").grade);
	}

	/// <summary>
	/// A soul: its picture, level, grade and the cards owned against the cards its next level needs.
	/// </summary>
	public void init_hon(UnitUserData _unit)
	{
		int level = (int)_unit.gLv;
		set_picture("Icon_mon" + _unit.id);

		ItemUserData pieces = DataManager.instance().m_userData.find_item(_unit.id, "HonPiece", false);
		int have = null == pieces ? 0 : (int)pieces.cnt;
		if (level < PopupHeroRoom.s_needCardPerHonLevel.Length)
			set_text(m_count, have + "/" + (int)PopupHeroRoom.s_needCardPerHonLevel[level]);
		else
			set_text(m_count, have.ToString());

		set_text(m_level, level > 0 ? "Lv." + level : string.Empty);
		set_text(m_name, string.Empty);
		set_lock(level <= 0);
		set_stars(ItemInfoLoader.instance().find_item_by_id(_unit.id, "Hon").grade);
	}

	public void init_hon_with_name(UnitUserData _unit)
	{
		init_hon(_unit);
		set_text(m_name, LocalTextLoader.instance().get_string("mon" + _unit.id + ".name"));
	}

	void set_icon(string _picFile)
	{
		if (null == m_icon)
			return;

		Texture texture = BundleManager.instance().load_resource<Texture>("image", _picFile, "/03_Item/");
		if (null == texture)
			texture = BundleManager.instance().load_resource<Texture>("image", _picFile, "/Picture/");
		m_icon.texture = texture;
	}

	void set_picture(string _name)
	{
		if (m_icon)
			m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _name, "/Picture/");
	}

	void set_lock(bool _locked)
	{
		if (m_lock)
			m_lock.SetActive(_locked);
	}

	void set_stars(int _grade)
	{
		if (null == m_stars)
			return;
		for (int i = 0; i < m_stars.Length; ++i)
		{
			if (m_stars[i])
				m_stars[i].SetActive(i < _grade);
		}
	}

	static void set_text(Text _text, string _value)
	{
		if (_text)
			_text.text = _value;
	}
}
