using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows what a chest may hold; the text comes already localised.
/// </summary>
public class PopupChestInfo : PopupBase
{
	public Text m_text;

	public void set_key(string _text)
	{
		if (m_text)
			m_text.text = _text;
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_popup(gameObject);
	}
}
