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
		const string P = POPUPS + "popupHeroRoom/";
		PopupHeroRoom room = Hidden(POPUPS + "popupHeroRoom", typeof(PopupHeroRoom)).GetComponent<PopupHeroRoom>();

		// Hero picker: one toggle per hero named by its index, then one more child (update_hero_scroll reads
		// all but the last); the picker's grandparent is hidden on the soul and mercenary tabs.
		room.m_selectHero = Node(P + "Heroes/View/List", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
		for (int i = 1; i <= 4; ++i)
		{
			Toggle hero = Node(P + "Heroes/View/List/" + i, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
			hero.group = room.m_selectHero;
			hero.onValueChanged.AddListener(on => room.on_btn_select_hero(hero));
			Hidden(P + "Heroes/View/List/" + i + "/lock");
			Node(P + "Heroes/View/List/" + i + "/Raw_Icon", typeof(RawImage));
			Node(P + "Heroes/View/List/" + i + "/Image_Level/Text", typeof(Text));
			Node(P + "Heroes/View/List/" + i + "/Slider_Exp", typeof(Slider));
		}
		Node(P + "Heroes/View/List/Soon");
		room.m_heroDetail = Hidden(P + "Info/Detail");
		room.m_skillDetail = Node(P + "Info/Detail/Text", typeof(Text)).GetComponent<Text>();

		// Foods: the list's row template and the six selected slots (a slot's button gives one back).
		room.m_foodList = RoomList(P + "Growth/Foods", "food");
		FoodRow(P + "Growth/Foods/Content/food");
		room.m_itemSelectedFoods = new ScrollViewItem[6];
		for (int i = 0; i < 6; ++i)
		{
			int slot = i;
			room.m_itemSelectedFoods[i] = FoodRow(P + "Growth/Selected/" + i);
			room.m_itemSelectedFoods[i].transform.Find("imgBG").GetComponent<Button>().onClick.AddListener(() => room.on_click_selected_food(slot));
		}

		// Souls and mercenaries: card lists; a soul's selection mark sits on the row, a mercenary's on its card.
		room.m_honList = RoomList(P + "Hon/List", "hon");
		Node(P + "Hon/List/Content/hon/Image_Card", typeof(RawImage), typeof(Button), typeof(ItemCard));
		Hidden(P + "Hon/List/Content/hon/Image_Select");
		room.m_honStars = new GameObject[3];
		for (int i = 0; i < 3; ++i)
			room.m_honStars[i] = Node(P + "Hon/Stars/" + i);
		room.m_mercenaryList = RoomList(P + "Mercenary/List", "mercenary");
		Node(P + "Mercenary/List/Content/mercenary/Image_Card", typeof(RawImage), typeof(Button), typeof(ItemCard));
		Hidden(P + "Mercenary/List/Content/mercenary/Image_Card/Image_Select");
		room.m_btnMercenaryUpgrade = Node(P + "Mercenary/btnUpgrade", typeof(Image), typeof(Button)).GetComponent<Button>();
		room.m_btnMercenaryUpgrade.onClick.AddListener(room.on_btn_upgrade_mercenary);
		room.m_btnHonUpgrade = Node(P + "Hon/btnUpgrade", typeof(Image), typeof(Button)).GetComponent<Button>();
		room.m_btnHonUpgrade.onClick.AddListener(room.on_btn_upgrade_hon);
		room.m_btnEatFoods = Node(P + "Growth/btnEat", typeof(Image), typeof(Button)).GetComponent<Button>();
		room.m_btnEatFoods.onClick.AddListener(room.on_btn_eat_food);
	}

	/// <summary>A DynamicScrollView at path whose content holds the row template named row.</summary>
	static DynamicScrollView RoomList(string path, string row)
	{
		DynamicScrollView list = Node(path, typeof(DynamicScrollView)).GetComponent<DynamicScrollView>();
		list.m_scrollContent = Node(path + "/Content/" + row).transform.parent.gameObject;
		return list;
	}

	/// <summary>A food row as PopupHeroRoom fills it: picture, count, price, check mark and the tier button.</summary>
	static ScrollViewItem FoodRow(string path)
	{
		ScrollViewItem row = Node(path, typeof(ScrollViewItem)).GetComponent<ScrollViewItem>();
		Node(path + "/imgItem", typeof(Image));
		Node(path + "/Count/Text", typeof(Text));
		Node(path + "/Price/Text", typeof(Text));
		Node(path + "/check", typeof(RawImage));
		Node(path + "/imgBG", typeof(Image), typeof(Button));
		return row;
	}

	static void UpgradeRoom()
	{
		const string P = POPUPS + "popupUpgradeRoom/";
		PopupUpgradeRoom room = Hidden(POPUPS + "popupUpgradeRoom", typeof(PopupUpgradeRoom)).GetComponent<PopupUpgradeRoom>();

		// One menu per upgrade tree, paired by index with its key; each holds one skill button, which
		// UI.MenuUpgradeUnit.init_info copies for the tree's other skills.
		room.m_towers = new[] { "Barrack", "Archer", "Cannon", "Magic" };
		room.m_upgradeTowers = UpgradeMenus(P + "Towers/", room.m_towers);
		room.m_units = new[] { "Hon", "Meteor" };
		room.m_unitBody = Hidden(P + "Units");
		room.m_upgradeUnits = UpgradeMenus(P + "Units/", room.m_units);
		room.m_towerUpgrade = Node(P + "Towers/btnUpgrade", typeof(Image), typeof(Button)).GetComponent<Button>();
		room.m_towerUpgrade.onClick.AddListener(room.on_btn_tower_upgrade);
		room.m_unitUpgrade = Node(P + "Units/btnUpgrade", typeof(Image), typeof(Button)).GetComponent<Button>();
		room.m_unitUpgrade.onClick.AddListener(room.on_btn_unit_upgrade);

		// Tabs: the tower toggle drives m_isTower and redraws; each toggle shows its own page.
		ToggleGroup tabs = Node(P + "Tabs", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
		Toggle tower = Node(P + "Tabs/Tower", typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		Toggle unit = Node(P + "Tabs/Unit", typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		tower.group = unit.group = tabs;
		tower.isOn = true;
		GameObject towers = Node(P + "Towers");
		tower.onValueChanged.AddListener(on => room.m_isTower = on);
		tower.onValueChanged.AddListener(on => room.update_ui(false));
		tower.onValueChanged.AddListener(towers.SetActive);
		unit.onValueChanged.AddListener(room.m_unitBody.SetActive);
	}

	static UI.MenuUpgradeUnit[] UpgradeMenus(string path, string[] keys)
	{
		UI.MenuUpgradeUnit[] menus = new UI.MenuUpgradeUnit[keys.Length];
		for (int i = 0; i < keys.Length; ++i)
		{
			menus[i] = Node(path + keys[i], typeof(UI.MenuUpgradeUnit)).GetComponent<UI.MenuUpgradeUnit>();
			Node(path + keys[i] + "/skill0", typeof(Image), typeof(Button), typeof(UI.MenuUpgradeSkill));
		}
		return menus;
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
