// The boot scene (its name is not in the code): SceneStartVelrovo and the popups of the start.
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

public static class BootScene
{
	public const string NAME = "SceneStartVelrovo";

	public static void Build()
	{
		SceneStartVelrovo start = Node("SceneStartVelrovo", typeof(SceneStartVelrovo)).GetComponent<SceneStartVelrovo>();
		// The touch button shows once the start is done.
		start.m_touch = Hidden("Canvas/btnTouch", typeof(Button)).GetComponent<Button>();
		// Its label takes its text from the text table by key (TranslateText) when the button shows.
		GameObject label = Node("Canvas/btnTouch/txtTouch", typeof(Text), typeof(TranslateText));
		label.GetComponent<TranslateText>().m_key = "ui_touch_to_start";
		start.m_txtTouch = label.GetComponent<Text>();

		Node("CanvasPopup", typeof(PopupManager));
		Hidden("CanvasPopup/popupAcceptTerms", typeof(PopupAcceptTerms));
		Hidden("CanvasPopup/popupMoreGame", typeof(PopupMoreGame));
		Hidden("CanvasPopup/popupCrossPromotion", typeof(PopupCrossPromotion));
		// PopupGDPR1 stays awake (start-up reads its instance); its root shows the consent.
		Node("CanvasPopup/popupGDPR1", typeof(PopupGDPR1)).GetComponent<PopupGDPR1>().m_root = Hidden("CanvasPopup/popupGDPR1/root");
	}
}
