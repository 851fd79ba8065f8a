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
		// The camera plays the lobby music (the options' music toggle starts and stops it).
		Node("Main Camera", typeof(Camera), typeof(AudioSource));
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
		const string P = POPUPS + "popupDailyReward/root/";
		PopupDailyReward popup = Hidden(POPUPS + "popupDailyReward", typeof(PopupDailyReward)).GetComponent<PopupDailyReward>();
		popup.m_root = Node(P.TrimEnd('/'));
		popup.m_tgFirst7 = Node(P + "tgFirst7", typeof(Toggle)).GetComponent<Toggle>();
		popup.m_tgDialy = Node(P + "tgDaily", typeof(Toggle)).GetComponent<Toggle>();
		// One row per table day; a row's icon sits on its button (the code finds the button as the icon's parent).
		popup.m_first7DaysItems = Node(P + "first7Items").transform;
		for (int i = 0; i < 7; ++i)
			Node(P + "first7Items/day" + i, typeof(Button), typeof(Menu7DaysItem));
		popup.m_dailyRewradItems = Node(P + "dailyItems").transform;
		for (int i = 0; i < 30; ++i)
			Node(P + "dailyItems/day" + i, typeof(Button), typeof(MenuDailyReward));
	}

	static void OpenChest()
	{
		PopupOpenChest popup = Hidden(POPUPS + "popupOpenChest", typeof(PopupOpenChest)).GetComponent<PopupOpenChest>();
		// A chest deals at most 6 cards: a spine and an item card under each object that flies.
		popup.m_spineCard = new Spine.Unity.SkeletonGraphic[6];
		popup.m_itemCard = new ItemCard[6];
		for (int i = 0; i < 6; ++i)
		{
			popup.m_spineCard[i] = Node(POPUPS + "popupOpenChest/card" + i + "/spine", typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>();
			popup.m_itemCard[i] = Node(POPUPS + "popupOpenChest/card" + i + "/itemCard", typeof(ItemCard)).GetComponent<ItemCard>();
		}
	}

	static void Option()
	{
		const string P = POPUPS + "popupOption/";
		PopupOption popup = Hidden(POPUPS + "popupOption", typeof(PopupOption)).GetComponent<PopupOption>();
		popup.m_btnToggleMusic = Node(P + "tgMusic", typeof(Toggle)).GetComponent<Toggle>();
		Node(P + "tgMusic/Icon_Music", typeof(RawImage));
		popup.m_btnToggleSound = Node(P + "tgSound", typeof(Toggle)).GetComponent<Toggle>();
		Node(P + "tgSound/Icon_Sound", typeof(RawImage));
		// The cloud buttons are wired to their handlers, so the gate (interactable) holds for a tap.
		popup.m_btnCloudSave = CloudButton(P + "btnCloudSave");
		popup.m_btnCloudSave.onClick.AddListener(popup.on_btn_gpgs_cloud_save);
		popup.m_btnCloudLoad = CloudButton(P + "btnCloudLoad");
		popup.m_btnCloudLoad.onClick.AddListener(popup.on_btn_gpgs_cloud_load);
		popup.m_popupLanguage = Hidden(P + "popupLanguage");
		popup.m_popupHelp = Hidden(P + "popupHelp");
		// The tip list copies its first row (a "Text" inside) for each tip.
		popup.m_tipList = Node(P + "popupHelp/tipList", typeof(DynamicScrollView)).GetComponent<DynamicScrollView>();
		popup.m_tipList.m_scrollContent = Node(P + "popupHelp/tipList/content");
		Node(P + "popupHelp/tipList/content/row/Text", typeof(Text));
	}

	static Button CloudButton(string path)
	{
		Node(path + "/Raw_Icon", typeof(RawImage));
		Node(path + "/Button_Tooltip", typeof(Button));
		return Node(path, typeof(Button)).GetComponent<Button>();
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
