using UnityEngine;

/// <summary>
/// Asks for a store rating. The lobby calls check_rating when it starts; the popup opens only when
/// the player comes back from a won battle and has not rated yet, and the lobby waits until it is
/// closed.
/// </summary>
public class PopupStarRating : PopupBase
{
	/// <summary>Store page opened by the rate button.</summary>
	public string m_url = string.Empty;

	const string KEY_RATED = "star_rating";

	public void check_rating()
	{
		// The win flag is set by the battle and read once here.
		bool won = Globals.instance().m_isWinBattle;
		Globals.instance().m_isWinBattle = false;

		if (!won || PlayerPrefs.GetInt(KEY_RATED, 0) != 0)
			return;

		PopupManager.instance().on_add_popup(gameObject);
	}

	public void on_btn_rate()
	{
		PlayerPrefs.SetInt(KEY_RATED, 1);
		PlayerPrefs.Save();

		if (!string.IsNullOrEmpty(m_url))
			Application.OpenURL(m_url);

		on_btn_close();
	}

	/// <summary>
	/// "Later": asked again after the next win.
	/// </summary>
	public void on_btn_close()
	{
		PopupManager.instance().on_close_popup(gameObject);
	}
}
