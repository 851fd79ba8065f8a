using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's world map: one button per stage (m_stageButtons[i] is stage i + 1) on a map that
/// pages sideways by chapter. A stage opens once the stage before it has a star; pressing it opens
/// the map-select popup for that stage.
/// </summary>
public class MenuMission : MonoBehaviour
{
	public Transform m_map;
	public float m_chapterWidth = 1280.0f;
	public Button[] m_stageButtons;

	const int STAGES_PER_CHAPTER = 5;

	private int m_curChapter = 1;

	void Start()
	{
		// Nothing else sets the map up when the lobby opens, so it shows the chapter of the next
		// stage to play, with the chapter formula SceneLobby.update_ui uses.
		init_mission();
		on_go_chapter(Globals.instance().get_last_map_id() / STAGES_PER_CHAPTER + 1);
	}

	public void init_mission()
	{
		if (null == m_stageButtons)
			return;

		int lastOpen = Mathf.Min(Globals.instance().get_last_map_id(), Globals.instance().m_stageMax);
		for (int i = 0; i < m_stageButtons.Length; ++i)
		{
			Button button = m_stageButtons[i];
			if (null == button)
				continue;

			int stage = i + 1;
			button.interactable = stage <= lastOpen;
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => on_btn_stage(stage));

			// Optional star marks "star1".."star3" under the button.
			int stars = Globals.instance().get_clear_state_star(stage);
			for (int s = 1; s <= 3; ++s)
			{
				Transform star = button.transform.Find("star" + s);
				if (star)
					star.gameObject.SetActive(stars >= s);
			}
		}
	}

	public void on_go_chapter(int _chapter)
	{
		// Same formula as the callers' (stage / 5 + 1), applied to the last stage.
		int maxChapter = Globals.instance().m_stageMax / STAGES_PER_CHAPTER + 1;
		m_curChapter = Mathf.Max(1, Mathf.Min(_chapter, maxChapter));

		if (m_map)
		{
			Vector3 pos = m_map.localPosition;
			m_map.localPosition = new Vector3(-(m_curChapter - 1) * m_chapterWidth, pos.y, pos.z);
		}
	}

	void on_btn_stage(int _stage)
	{
		SceneLobby.instance().on_show_map_selected(_stage);
	}
}
