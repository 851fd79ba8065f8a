using System.Collections;
using UnityEngine;

/// <summary>
/// Finger-pointer overlay of the tutorials. point() drives the stage-1 battle tutorial, whose step is
/// kept in Globals.tutorialStep (saved), so the battle moves it forward one step at a time and a
/// finished tutorial never points again. point2() shows one-off lobby pointers. m_isTurorial is true
/// while a pointer is up.
/// </summary>
public class TutorialProc : MonoBehaviour
{
	/// <summary>
	/// Steps of the stage-1 tutorial, in the order the battle reaches them.
	/// </summary>
	public static class STEP
	{
		public const int BUILD_TOWER = 1;
		public const int PNT_CALL_WAVE = 2;
		public const int PNT_REINFORCE_BTN = 3;
		public const int PLACE_REINFORCE = 4;
		public const int PNT_MASS_ARCHER_BTN = 5;
		public const int ATTACK_MASS_ARCHER = 6;
		public const int FINISH = 7;
	}

	public enum TUTO
	{
		PNT_OPEN_ITEMBOOK,
		PNT_SELECT_HERO,
		PNT_SELECT_MERCENARY,
		PNT_CHANGE_MERCENARY,
		PNT_CHANGE_HERO,
		PNT_GO_INVENTORY,
		PNT_SHOW_INVENTORY,
	}

	private static TutorialProc s_instance = null;

	/// <summary>
	/// The overlay of the current scene (under "CanvasTutorial" when the scene has one); a bare one
	/// is made when the scene has none.
	/// </summary>
	public static TutorialProc instance()
	{
		if (!s_instance)
		{
			GameObject canvas = GameObject.Find("CanvasTutorial");
			if (canvas)
				s_instance = canvas.GetComponentInChildren<TutorialProc>(true);
			if (!s_instance)
				s_instance = new GameObject("TutorialProc").AddComponent<TutorialProc>();
		}
		return s_instance;
	}

	public GameObject m_root;
	public Transform m_finger;
	/// <summary>Full-screen cover that blocks other touches while a locked pointer is up.</summary>
	public GameObject m_lock;

	[HideInInspector] public bool m_isTurorial = false;

	void Awake()
	{
		s_instance = this;
		if (m_root)
			m_root.SetActive(false);
		if (m_lock)
			m_lock.SetActive(false);
	}

	public int getCurStep()
	{
		return Globals.instance().tutorialStep;
	}

	/// <summary>
	/// Points at a stage-1 step. Only the current step or the next one is shown; earlier steps and
	/// everything after fin() are ignored, so the slot buttons that call this on every refresh point
	/// only while their step is due.
	/// </summary>
	public void point(Vector3 _worldPos, int _step, bool alignTop, bool locked)
	{
		int cur = getCurStep();
		if (cur >= STEP.FINISH || _step < cur || _step > cur + 1)
			return;

		Globals.instance().tutorialStep = _step;
		show(_worldPos, alignTop, locked);
	}

	/// <summary>
	/// Shows a lobby pointer; with _duration above 0 it hides itself after that many seconds.
	/// </summary>
	public void point2(Vector3 _worldPos, TUTO _tuto, bool alignTop = true, bool locked = false, float _duration = 0.0f)
	{
		show(_worldPos, alignTop, locked);

		if (_duration > 0.0f && isActiveAndEnabled)
			StartCoroutine(co_hide_after(_duration));
	}

	public void hide()
	{
		StopAllCoroutines();
		m_isTurorial = false;
		if (m_root)
			m_root.SetActive(false);
		if (m_lock)
			m_lock.SetActive(false);
	}

	/// <summary>
	/// Ends the stage-1 tutorial for good.
	/// </summary>
	public void fin()
	{
		Globals.instance().tutorialStep = STEP.FINISH;
		hide();
	}

	void show(Vector3 _worldPos, bool _alignTop, bool _locked)
	{
		StopAllCoroutines();
		m_isTurorial = true;

		if (m_finger)
		{
			m_finger.position = _worldPos;
			// The finger art points up from below its target; alignTop turns it to point down from
			// above.
			m_finger.localScale = new Vector3(1.0f, _alignTop ? -1.0f : 1.0f, 1.0f);
		}
		if (m_root)
			m_root.SetActive(true);
		if (m_lock)
			m_lock.SetActive(_locked);
	}

	/// <summary>
	/// Stopped by the next show or hide, so it only hides the pointer it was started for.
	/// </summary>
	IEnumerator co_hide_after(float _duration)
	{
		yield return new WaitForSeconds(_duration);
		hide();
	}
}
