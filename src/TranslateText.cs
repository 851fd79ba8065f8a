/*
 * Fills a UI Text and/or a TextMeshPro label on the same object with the localized format string
 * for m_key. m_value and m_value2 fill {0} and {1}, m_add is appended, and the text refreshes each
 * time the object is enabled.
 */
using UnityEngine;

public class TranslateText : MonoBehaviour 
{
	public string m_key;
	public string m_value;
	public string m_value2;
	public string m_add = string.Empty;

	private UnityEngine.UI.Text m_text;
	private TMPro.TextMeshProUGUI m_tmp;

	void Awake()
	{
		m_text = this.GetComponent<UnityEngine.UI.Text>();
		m_tmp = this.GetComponent<TMPro.TextMeshProUGUI>();
	}
	
	void OnEnable()
	{
		update_ui();
	}

	/// <summary>
	/// Call this after changing the fields while the object is enabled.
	/// </summary>
	public void update_ui()
	{
		if( m_text )
			m_text.text = string.Format( LocalTextLoader.instance().get_string( m_key ), m_value, m_value2 ) + m_add;

		if( m_tmp )
			m_tmp.text = string.Format( LocalTextLoader.instance().get_string( m_key ), m_value, m_value2 ) + m_add;

	}
}
