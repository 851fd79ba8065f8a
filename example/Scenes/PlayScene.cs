// The battle scene "play": ScenePlay and KgGameLogic with the objects their code finds by name, and the popups
// ScenePlay.show_popup opens. The battle issue fills in the rest (stage canvas, slots, buttons).
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

public static class PlayScene
{
	public const string NAME = "play";
	public const string POPUPS = "CanvasPopup/";

	public static void Build()
	{
		ScenePlay play = Node("ScenePlay", typeof(ScenePlay)).GetComponent<ScenePlay>();
		Node("KgGameLogic", typeof(KgGameLogic));
		Node("KgGameLogic/pointMassArcher");
		Node("scene/scroll");
		play.m_canvas = Node("Canvas", typeof(Canvas)).GetComponent<Canvas>();
		Node("Canvas/Menu_Root/dlgTop/Life_Star/Raw_Icon", typeof(RawImage));
		Node("Canvas/Menu_Root/dlgTop/Life_Star/Text_Value", typeof(Text));
		play.m_canvasPopup = Node("CanvasPopup", typeof(Canvas), typeof(PopupManager)).GetComponent<Canvas>();
		Node(POPUPS + "imgFader", typeof(Image));
		Node("CanvasTutorial", typeof(TutorialProc));
		Node("Canvas/TickerMessage", typeof(TickerMessage));

		Pause();
		TowerBuild();
		TowerRepair();
		TowerUpgrade();
		Tower();
		MonInfo();
		play.m_popupWin = Win();
		play.m_popupLose = Lose();
		NewMercenary();
		Tooltip();
		Quit();
		OkCancel();
	}

	static void Pause()
	{
		Hidden(POPUPS + "popupPause", typeof(PopupPause));
	}

	static void TowerBuild()
	{
		Hidden(POPUPS + "popupSite_build", typeof(PopupTowerBuild));
	}

	static void TowerRepair()
	{
		Hidden(POPUPS + "popupSite_repair", typeof(PopupTowerRepair));
	}

	static void TowerUpgrade()
	{
		Hidden(POPUPS + "popupSite_upgrade", typeof(PopupTowerUpgrade));
	}

	static void Tower()
	{
		Hidden(POPUPS + "popupTower");
	}

	static void MonInfo()
	{
		Hidden(POPUPS + "popupMonInfo", typeof(PopupOneMonInfo));
	}

	static GameObject Win()
	{
		return Hidden(POPUPS + "popupWin", typeof(PopupWin));
	}

	static GameObject Lose()
	{
		return Hidden(POPUPS + "popupLose", typeof(PopupLose));
	}

	static void NewMercenary()
	{
		Hidden(POPUPS + "popupNewMercenary", typeof(PopupNewMercenary));
	}

	static void Tooltip()
	{
		Hidden(POPUPS + "popupTooltip", typeof(PopupTooltip));
	}

	static void Quit()
	{
		Hidden(POPUPS + "popupQuit", typeof(PopupQuit));
	}

	static void OkCancel()
	{
		Hidden(POPUPS + "popupOkCancel", typeof(PopupOkCancel));
	}
}
