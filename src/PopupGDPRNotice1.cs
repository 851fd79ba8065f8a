/*
 * Yes stores eu_gdpr as 0 and quits, no asks PopupManager to close one popup, learn-more opens the
 * same page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PopupGDPRNotice1 : PopupBase
{
	public void on_btn_yes()
	{
		PlayerPrefs.SetInt("eu_gdpr", 0);
		PlayerPrefs.Save();
		
		// Quit is ignored in the Unity editor.
		Application.Quit();
	}

	public void on_btn_no()
	{
		PopupManager.instance().on_close_one_popup(false);
	}

	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.velrovo.net:33364/GdprServer/aosdesc.html");
	}
}
