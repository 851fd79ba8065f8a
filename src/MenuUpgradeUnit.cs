using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// One upgrade tree of the upgrade room (a tower or a unit): one MenuUpgradeSkill per skill of the
	/// tree, in skill order.
	/// </summary>
	public class MenuUpgradeUnit : MonoBehaviour
	{
		public MenuUpgradeSkill[] m_upgradeSkills;

		/// <summary>
		/// Binds the skill buttons already placed (the inspector list, else the children), copies the
		/// last one for any skill without a button and hides buttons beyond the tree's skills.
		/// </summary>
		public void init_info(_UpgradeInfo _info)
		{
			List<MenuUpgradeSkill> buttons = new List<MenuUpgradeSkill>();
			if (null != m_upgradeSkills)
			{
				foreach (MenuUpgradeSkill skill in m_upgradeSkills)
				{
					if (skill && !buttons.Contains(skill))
						buttons.Add(skill);
				}
			}
			if (buttons.Count == 0)
				buttons.AddRange(GetComponentsInChildren<MenuUpgradeSkill>(true));

			int count = _info.skills.Count;
			while (buttons.Count < count)
			{
				MenuUpgradeSkill skill;
				if (buttons.Count > 0)
				{
					MenuUpgradeSkill last = buttons[buttons.Count - 1];
					skill = Instantiate(last.gameObject, last.transform.parent, false).GetComponent<MenuUpgradeSkill>();
				}
				else
				{
					GameObject go = new GameObject();
					go.transform.SetParent(transform, false);
					skill = go.AddComponent<MenuUpgradeSkill>();
				}
				skill.name = "skill" + buttons.Count;
				buttons.Add(skill);
			}

			for (int i = 0; i < buttons.Count; ++i)
			{
				bool used = i < count;
				buttons[i].gameObject.SetActive(used);
				if (used)
					buttons[i].init(_info.type, _info.skills[i]);
			}

			m_upgradeSkills = buttons.GetRange(0, count).ToArray();
		}

		/// <summary>
		/// Re-reads every skill's level from the saved upgrades (after a purchase).
		/// </summary>
		public void update_ui()
		{
			if (null == m_upgradeSkills)
				return;

			foreach (MenuUpgradeSkill skill in m_upgradeSkills)
			{
				if (skill)
					skill.update_ui();
			}
		}
	}
}
