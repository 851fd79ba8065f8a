using UnityEngine;

/// <summary>
/// Terms of service asked on the first run; the start-up waits on accepted and then closes it.
/// </summary>
public class PopupAcceptTerms : PopupBase
{
	private bool m_accepted = false;
	public bool accepted { get { return m_accepted; } }

	public void on_btn_accept()
	{
		m_accepted = true;
	}
}
