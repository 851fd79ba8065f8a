// The lobby scene "lobbyVelrovo": SceneLobby, its canvases and its popups. Each popup has its own method,
// holding the objects its code finds inside it.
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
		const string P = POPUPS + "popupMapSelect/";
		PopupMapSelect popup = Hidden(POPUPS + "popupMapSelect", typeof(PopupMapSelect)).GetComponent<PopupMapSelect>();
		// Up to 6 stars: 3 in story, one more for each harder mode cleared.
		popup.m_star = new GameObject[6];
		for (int i = 0; i < popup.m_star.Length; ++i)
			popup.m_star[i] = Node(P + "Stars/" + i);
		// Mode buttons story, challenge, hard, hell; each one's check is named by its difficulty, the name
		// on_btn_difficulty reads from the object its button hands over.
		popup.m_modes = new Transform[4];
		popup.m_modeCheck = new GameObject[4];
		for (int i = 0; i < 4; ++i)
		{
			string mode = P + "Modes/Mode" + i;
			popup.m_modes[i] = Node(mode, typeof(Button)).transform;
			Node(mode + "/Raw_Icon", typeof(RawImage));
			Node(mode + "/TMP_Mode", typeof(TextMeshProUGUI));
			popup.m_modeCheck[i] = Node(mode + "/" + i);
		}
		Team(popup, P);

		popup.m_dropItemList = Rows(P + "DropItemList");
		string row = P + "DropItemList/Content/Row/";
		Node(row + "imgItem", typeof(Image));
		Node(row + "Price/Text", typeof(Text));
		Node(row + "imgBG", typeof(Image), typeof(Button));
		Node(row + "check", typeof(RawImage));
	}

	static void Infinity()
	{
		const string P = POPUPS + "popupInfinity/";
		PopupInfinity popup = Hidden(POPUPS + "popupInfinity", typeof(PopupInfinity)).GetComponent<PopupInfinity>();
		Team(popup, P);

		popup.m_rewardList = Rows(P + "RewardList");
		string row = P + "RewardList/Content/Row/";
		Node(row + "Button_Get", typeof(Button));
		Node(row + "Image_ItemBG/Image_Icon/Image/RawImage", typeof(RawImage));
		Node(row + "Image_ItemBG/Raw_Dia", typeof(RawImage));
		Node(row + "Image_ItemBG/Raw_Check", typeof(RawImage));
		Node(row + "Image_ItemBG/TMP_Reward", typeof(TextMeshProUGUI));
		Node(row + "Text_Desc", typeof(Text));
	}

	// The team parts the map select and infinity popups share, under the same field names: the slots and the
	// panels that change heroes (a picker of heroes 1-4, Globals.m_heroMax), the mercenary (1-6,
	// m_mercenaryMax) and the souls (slots as many as upgrades can open, m_honSlotLimit).
	static void Team(Component popup, string path)
	{
		Set(popup, "m_heroSlot", new[] { Slot(path + "HeroSlot1"), Slot(path + "HeroSlot2") });
		Set(popup, "m_petSlot", Slot(path + "PetSlot"));
		Set(popup, "m_honSlot", Slot(path + "HonSlot"));
		Set(popup, "m_mercenarySlot", Slot(path + "MercenarySlot"));
		Set(popup, "m_selectHeroSlot2", new[] { Slot(path + "ChangeHero/Slot1"), Slot(path + "ChangeHero/Slot2") });
		Set(popup, "m_tgHeroList", Units(path + "ChangeHero/List", 4));
		Set(popup, "m_mercenarySlot2", Slot(path + "ChangeMercenary/Slot"));
		Set(popup, "m_tgMercenaryList", Units(path + "ChangeMercenary/List", 6));
		Transform[] honSlots = new Transform[4];
		for (int i = 0; i < honSlots.Length; ++i)
			honSlots[i] = Slot(path + "ChangeHon/Slot" + (i + 1));
		Set(popup, "m_selectHonSlot2", honSlots);
		DynamicScrollView honList = Rows(path + "ChangeHon/List");
		Node(path + "ChangeHon/List/Content/Row/Image_Card", typeof(ItemCard), typeof(Button));
		Node(path + "ChangeHon/List/Content/Row/Image_Select");
		Set(popup, "m_honList", honList);
	}

	static void Set(Component popup, string field, object value)
	{
		popup.GetType().GetField(field).SetValue(popup, value);
	}

	// A team slot (hero, mercenary, soul, pet) with its lock, icon, level and exp bar.
	static Transform Slot(string path)
	{
		Transform slot = Node(path, typeof(Image), typeof(Button)).transform;
		Node(path + "/lock");
		Node(path + "/Raw_Icon", typeof(RawImage));
		Node(path + "/Image_Level/Text", typeof(Text));
		Node(path + "/Slider_Exp", typeof(Slider));
		return slot;
	}

	// A picker of units 1..count: toggles named by unit id.
	static ToggleGroup Units(string path, int count)
	{
		ToggleGroup group = Node(path, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
		for (int id = 1; id <= count; ++id)
		{
			string unit = path + "/" + id;
			Node(unit, typeof(Toggle));
			foreach (string part in new[] { "lock", "Raw_Icon", "check" })
				Node(unit + "/" + part);
			Node(unit + "/spineShadow", typeof(Spine.Unity.SkeletonGraphic));
			Node(unit + "/spineHero", typeof(Spine.Unity.SkeletonGraphic));
			Node(unit + "/Text_Name", typeof(Text));
			Node(unit + "/Image_Level/Text", typeof(Text));
			Node(unit + "/Slider_Exp", typeof(Slider));
		}
		return group;
	}

	// A DynamicScrollView whose content holds the row template "Row" (the caller adds its parts).
	static DynamicScrollView Rows(string path)
	{
		DynamicScrollView list = Node(path, typeof(DynamicScrollView)).GetComponent<DynamicScrollView>();
		list.m_scrollContent = Node(path + "/Content");
		Node(path + "/Content/Row", typeof(ScrollViewItem));
		return list;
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
