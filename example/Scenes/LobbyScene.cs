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

	// The store's four lists; each content holds one row template with the children the row code finds.
	static void Store()
	{
		const string STORE = POPUPS + "popupStore/Root/";
		PopupShop shop = Hidden(POPUPS + "popupStore", typeof(PopupShop)).GetComponent<PopupShop>();
		(string, System.Type)[] pack = { ("Image_ItemBG/Raw_Item", typeof(RawImage)), ("TMP_Name", typeof(TextMeshProUGUI)), ("Text_Desc", typeof(Text)),
			("Raw_Bonus/TMP_Value", typeof(TextMeshProUGUI)), ("Raw_Bonus/Raw_Eff", typeof(RawImage)), ("Raw_Sale/TMP_Value", typeof(TextMeshProUGUI)) };
		shop.m_gemList = ScrollList(STORE + "Scroll_Gem", pack, ("Buy", null), ("Buy_F/Button_Buy", typeof(Button)),
			("Buy_F/Button_Buy/TMP_Buy", typeof(TextMeshProUGUI)), ("Image_PriceBG/Text", typeof(TextMeshProUGUI)));
		shop.m_goldList = ScrollList(STORE + "Scroll_Gold", pack, ("Image_PriceBG/TMP_Price", typeof(TextMeshProUGUI)));
		shop.m_itemList = ScrollList(STORE + "Scroll_Item", pack[..3], ("Image_Count/Text_Count", typeof(Text)), ("Image_Count/RawImage", typeof(RawImage)),
			("Image_HaveCount/Text_Count", typeof(Text)), ("Buy_Free/Button_Buy", typeof(Button)), ("Image_Cover", null),
			("Image_TimeBG/TMP_Time", typeof(TextMeshProUGUI)), ("Buy", null), ("Image_PriceBG/TMP_Price", typeof(TextMeshProUGUI)));
		shop.m_heroList = ScrollList(STORE + "Scroll_Hero", pack[1..3], ("Image_ItemBG/spineHero", typeof(Spine.Unity.SkeletonGraphic)),
			("Image_PriceBG/TMP_Price", typeof(TextMeshProUGUI)), ("Buy", null));
	}

	static DynamicScrollView ScrollList(string path, (string, System.Type)[] shared, params (string, System.Type)[] own)
	{
		DynamicScrollView list = Node(path, typeof(DynamicScrollView)).GetComponent<DynamicScrollView>();
		list.m_scrollContent = Node(path + "/Content");
		foreach ((string child, System.Type type) in System.Linq.Enumerable.Concat(shared, own))
			Node(path + "/Content/item/" + child, type == null ? System.Type.EmptyTypes : new[] { type });
		return list;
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

	// One card per reward: at most six (the money and five drawn).
	static void OpenChest()
	{
		PopupOpenChest chest = Hidden(POPUPS + "popupOpenChest", typeof(PopupOpenChest)).GetComponent<PopupOpenChest>();
		chest.m_spineCard = new Spine.Unity.SkeletonGraphic[6];
		chest.m_itemCard = new ItemCard[6];
		for (int i = 0; i < 6; ++i)
		{
			string card = POPUPS + "popupOpenChest/Root/Card" + i;
			chest.m_spineCard[i] = Node(card + "/spineCard", typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>();
			chest.m_itemCard[i] = Node(card + "/ItemCard", typeof(ItemCard)).GetComponent<ItemCard>();
		}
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
