using UnityEngine;

/// <summary>
/// "Quit the game?" box. It is not stacked in PopupManager: the back key checks it first, so it
/// closes before any popup beneath it.
/// </summary>
public class PopupQuit : PopupBase
{
	public void on_show_popup()
	{
		gameObject.SetActive(true);
	}

	public void on_close_popup()
	{
		gameObject.SetActive(false);
	}

	public void on_btn_yes()
	{
		Application.Quit();
	}

	public void on_btn_no()
	{
		on_close_popup();
	}
}
