using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reward notice: a title, a description and the icon of the reward.
/// </summary>
public class PopupItemInfo : PopupBase
{
	public Text m_title;
	public Text m_description;
	public RawImage m_icon;

	/// <summary>
	/// The icon is the texture named _picFile (item icons first, then pictures), or _icon when given.
	/// _nativeSize sizes the icon to its texture.
	/// </summary>
	public void set_key(string _title, string _description, string _picFile, Texture _icon, bool _nativeSize)
	{
		if (m_title)
			m_title.text = _title;
		if (m_description)
			m_description.text = _description;

		if (m_icon)
		{
			Texture texture = _icon;
			if (null == texture && !string.IsNullOrEmpty(_picFile))
			{
				texture = BundleManager.instance().load_resource<Texture>("image", _picFile, "/03_Item/");
				if (null == texture)
					texture = BundleManager.instance().load_resource<Texture>("image", _picFile, "/Picture/");
			}
			m_icon.texture = texture;
			if (_nativeSize)
				m_icon.SetNativeSize();
		}
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_popup(gameObject);
	}
}
