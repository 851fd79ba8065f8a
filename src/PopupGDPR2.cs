/*
 * Consent popup: agreeing stores eu_gdpr as 1 and asks PopupManager to close one popup,
 * disagreeing stacks popupGDPRNotice1, and learn-more opens an external page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PopupGDPR2 : PopupBase
{
	private static PopupGDPR2 s_instance = null;
	public static PopupGDPR2 instance() { return s_instance; }

	public Button m_btnClose;

	private void Awake()
	{
		// Each Awake overwrites the static field, so instance() returns the most recently awakened
		// popup.
		s_instance = this;
	}

	private void Start()
	{
		m_btnClose.gameObject.SetActive(true);
	}

	public void on_btn_agree()
	{
		PlayerPrefs.SetInt("eu_gdpr", 1);
		// Save writes the flag to disk immediately instead of waiting for a normal exit.
		PlayerPrefs.Save();

		PopupManager.instance().on_close_one_popup(false);
	}

	public void on_btn_disagree()
	{
		PopupManager.instance().on_add_popup("popupGDPRNotice1");
	}

	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.velrovo.net:33364/GdprServer/aosdesc.html");
	}
}
