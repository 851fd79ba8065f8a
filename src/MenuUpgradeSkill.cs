using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// One skill button of an upgrade tree: icon, owned level and a highlight while selected.
	/// Pressing it selects the skill in the upgrade room.
	/// </summary>
	public class MenuUpgradeSkill : MonoBehaviour
	{
		public RawImage m_icon;
		public TMPro.TextMeshProUGUI m_txtLevel;
		public GameObject m_selected;

		[HideInInspector] public int m_level = 0;
		[HideInInspector] public string m_type = string.Empty;
		[HideInInspector] public _UpgradeSkill m_upgradeSkill = null;

		public void init(string _type, _UpgradeSkill _skill)
		{
			m_type = _type;
			m_upgradeSkill = _skill;

			if (m_icon)
				m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _skill.icon, "/03_Skill/");

			Button button = GetComponent<Button>();
			if (button)
			{
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(on_btn_select);
			}

			on_unselected();
			update_ui();
		}

		/// <summary>
		/// The level is read from the saved upgrades each time, since the room stores a purchase
		/// there and not here.
		/// </summary>
		public void update_ui()
		{
			if (null == m_upgradeSkill)
				return;

			UpgradeUserData data = DataManager.instance().get_upgrade_user_data(m_upgradeSkill.id, m_type);
			m_level = null == data ? 0 : Mathf.Max(0, (int)data.lv);

			if (m_txtLevel)
				m_txtLevel.text = m_level + "/" + m_upgradeSkill.levels.Count;
		}

		public void on_selected()
		{
			if (m_selected)
				m_selected.SetActive(true);
		}

		public void on_unselected()
		{
			if (m_selected)
				m_selected.SetActive(false);
		}

		public void on_btn_select()
		{
			PopupUpgradeRoom room = GetComponentInParent<PopupUpgradeRoom>();
			if (null == room)
				room = PopupManager.instance().find_popup<PopupUpgradeRoom>();
			if (room)
				room.on_btn_select_skill(this);
		}
	}
}
