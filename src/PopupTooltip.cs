using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short text bubble shown next to the button that asked for it; any close (its button, a tap on
/// the map, the back key) goes through PopupManager.
/// </summary>
public class PopupTooltip : PopupBase
{
	public Transform m_root;
	public Text m_text;
	public Transform m_arrow;

	/// <summary>
	/// _offset is added to _pos in the bubble's local units, e.g. (0, 150) to sit above the button.
	/// _flip mirrors the arrow for a button near the right edge of the screen.
	/// </summary>
	public void set_key(string _text, Vector3 _pos, Vector3 _offset, bool _flip = false)
	{
		if (m_text)
			m_text.text = _text;

		Transform bubble = m_root ? m_root : transform;
		bubble.position = _pos;
		bubble.localPosition += _offset;

		if (m_arrow)
			m_arrow.localScale = new Vector3(_flip ? -1.0f : 1.0f, 1.0f, 1.0f);
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_popup(gameObject);
	}
}
