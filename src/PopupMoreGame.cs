using UnityEngine;

/// <summary>
/// "More games" popup, shown from the lobby button and at start-up. working stays true while it is
/// open; isShowed tells whether it was actually shown.
/// </summary>
public class PopupMoreGame : PopupBase
{
	/// <summary>
	/// Set by the start-up before opening: the popup then shows at most once a day and otherwise
	/// closes at once, leaving the start-up to show the cross promotion instead.
	/// </summary>
	[HideInInspector] public bool m_checkRate = false;

	private bool m_working = false;
	public bool working { get { return m_working; } }

	private bool m_isShowed = false;
	public bool isShowed { get { return m_isShowed; } }

	const string KEY_SHOWN_DAY = "more_game_day";

	void OnEnable()
	{
		m_working = true;
		m_isShowed = true;

		if (m_checkRate)
		{
			m_checkRate = false;

			string today = System.DateTime.Now.ToString("yyyyMMdd");
			if (PlayerPrefs.GetString(KEY_SHOWN_DAY, string.Empty) == today)
			{
				m_isShowed = false;
				// Closed on the next frame rather than inside OnEnable.
				Invoke("on_btn_start", 0.0f);
				return;
			}

			PlayerPrefs.SetString(KEY_SHOWN_DAY, today);
			PlayerPrefs.Save();
		}
	}

	void OnDisable()
	{
		m_working = false;
	}

	/// <summary>
	/// The start button (and the back key at start-up) closes the popup.
	/// </summary>
	public void on_btn_start()
	{
		PopupManager.instance().on_close_popup(gameObject);
		m_working = false;
	}
}
