// The lobby scene "lobbyVelrovo": SceneLobby, its canvases and its popups. Each popup has its own method; the
// issue that uses a popup fills in the objects its code finds inside it.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

public static class LobbyScene
{
	public const string NAME = "lobbyVelrovo";
	public const string POPUPS = "CanvasPopup/";

	public static void Build()
	{
		SceneLobby lobby = Node("SceneLobby", typeof(SceneLobby)).GetComponent<SceneLobby>();
		Node("Canvas", typeof(CanvasScaler));
		Node("CanvasPopup", typeof(CanvasScaler), typeof(PopupManager));
		Node("CanvasTutorial", typeof(CanvasScaler), typeof(TutorialProc));
		Node("Canvas/LeftBottom/Image_MenuAndroid");
		Node("Canvas/LeftBottom/Image_MenuIOS");
		Node("Canvas/MenuMission", typeof(MenuMission));
		Node("Canvas/TickerMessage", typeof(TickerMessage));
		lobby.m_btnInfinity = Node("Canvas/btnInfinity", typeof(Image), typeof(Button)).GetComponent<Button>();
		Node("Canvas/btnInfinity/TMP_Title", typeof(TextMeshProUGUI));
		lobby.m_btnFreeChest = Node("Canvas/btnFreeChest", typeof(Image), typeof(Button)).GetComponent<Button>();

		Store();
		HeroRoom();
		UpgradeRoom();
		MapSelect();
		Infinity();
		DailyReward();
		OpenChest();
		Option();
		MoreGame();
		Tooltip();
		ItemInfo();
		ChestInfo();
		GDPR2();
		GDPRNotice1();
		StarRating();
		UpdateApp();
		Quit();
		OkCancel();
	}

	static void Store()
	{
		Hidden(POPUPS + "popupStore", typeof(PopupShop));
	}

	static void HeroRoom()
	{
		Hidden(POPUPS + "popupHeroRoom", typeof(PopupHeroRoom));
	}

	static void UpgradeRoom()
	{
		Hidden(POPUPS + "popupUpgradeRoom", typeof(PopupUpgradeRoom));
	}

	static void MapSelect()
	{
		Hidden(POPUPS + "popupMapSelect", typeof(PopupMapSelect));
	}

	static void Infinity()
	{
		Hidden(POPUPS + "popupInfinity", typeof(PopupInfinity));
	}

	static void DailyReward()
	{
		Hidden(POPUPS + "popupDailyReward", typeof(PopupDailyReward));
	}

	static void OpenChest()
	{
		Hidden(POPUPS + "popupOpenChest", typeof(PopupOpenChest));
	}

	static void Option()
	{
		Hidden(POPUPS + "popupOption", typeof(PopupOption));
	}

	static void MoreGame()
	{
		Hidden(POPUPS + "popupMoreGame", typeof(PopupMoreGame));
	}

	static void Tooltip()
	{
		Hidden(POPUPS + "popupTooltip", typeof(PopupTooltip));
	}

	static void ItemInfo()
	{
		Hidden(POPUPS + "popupItemInfo", typeof(PopupItemInfo));
	}

	static void ChestInfo()
	{
		Hidden(POPUPS + "popupChestInfo", typeof(PopupChestInfo));
	}

	static void GDPR2()
	{
		Hidden(POPUPS + "popupGDPR2", typeof(PopupGDPR2));
	}

	static void GDPRNotice1()
	{
		Hidden(POPUPS + "popupGDPRNotice1", typeof(PopupGDPRNotice1));
	}

	static void StarRating()
	{
		Hidden(POPUPS + "popupStarRating", typeof(PopupStarRating));
	}

	static void UpdateApp()
	{
		Hidden(POPUPS + "popupUpdateApp", typeof(PopupUpdateApp));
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
