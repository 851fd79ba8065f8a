// The battle scene "play": ScenePlay and KgGameLogic with the objects their code finds by name, and the popups
// ScenePlay.show_popup opens. The stage map and the units are not part of the scene: KgGameLogic loads them from
// the stage bundle and the pools when the battle starts.
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

public static class PlayScene
{
	public const string NAME = "play";
	public const string POPUPS = "CanvasPopup/";
	public const string HUD = "Canvas/Menu_Root/";

	public static void Build()
	{
		// One object: KgGameLogic and ScenePlay reach each other by SendMessage ("refresh_ui", "start_wave").
		GameObject main = Node("ScenePlay", typeof(ScenePlay), typeof(KgGameLogic));
		ScenePlay play = main.GetComponent<ScenePlay>();
		KgGameLogic logic = main.GetComponent<KgGameLogic>();
		Node("ScenePlay/pointMassArcher");
		// Serialized lists, which Unity loads empty.
		logic.m_listPortal = new List<GameObject>();
		logic.m_listStart = new List<FollowButton>();
		// The music plays on the camera; the end of a battle stops it.
		Node("Main Camera", typeof(Camera), typeof(AudioSource));

		// The map view: the stage canvas, the monsters ("battle") and the towers and heroes ("touch") go under
		// the zoomable root, inside the screen-sized "scroll".
		logic.m_scene = Node("scene", typeof(Canvas), typeof(GraphicRaycaster)).transform;
		Node("scene/scroll");
		logic.m_sceneRoot = Node("scene/scroll/root", typeof(PinchZoom)).transform;
		Node("scene/scroll/root/battle");
		Node("scene/scroll/root/touch");

		play.m_canvas = Node("Canvas", typeof(Canvas), typeof(GraphicRaycaster)).GetComponent<Canvas>();
		// The screen area the path buttons stay inside.
		logic.m_boundary = Node("Canvas/boundary").transform;
		((RectTransform)logic.m_boundary).sizeDelta = new Vector2(1280f, 720f);
		Node(HUD + "dlgTop/Life_Star/Raw_Icon", typeof(RawImage));
		play.m_stageLife = Node(HUD + "dlgTop/Life_Star/Text_Value", typeof(Text)).GetComponent<Text>();
		play.m_waveCount = Node(HUD + "dlgTop/Wave/Text_Value", typeof(Text)).GetComponent<Text>();
		// Hidden with its parent while the battle runs.
		play.m_stageTitle = Node(HUD + "dlgTitle/Text_Title", typeof(Text)).GetComponent<Text>();
		play.m_canvasPopup = Node("CanvasPopup", typeof(Canvas), typeof(GraphicRaycaster), typeof(PopupManager)).GetComponent<Canvas>();
		Node(POPUPS + "imgFader", typeof(Image));
		play.m_btnPopupX = Hidden(POPUPS + "btnPopupX", typeof(Button), typeof(PinchMove)).GetComponent<Button>();
		Node("CanvasTutorial", typeof(TutorialProc));
		Node("Canvas/TickerMessage", typeof(TickerMessage));

		Slots(play);
		Heroes(play);
		ItemBook(play);
		Controls(play, logic);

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

	// A HUD button: locked until the first wave, with its cooldown fill.
	static Transform Slot(string path, params System.Type[] components)
	{
		Transform slot = Node(path, components).transform;
		Node(path + "/imgLock");
		Node(path + "/imgProg", typeof(Image));
		return slot;
	}

	// Reinforcements, thunderbolt and souls.
	static void Slots(ScenePlay play)
	{
		play.m_btnSlot1 = Slot(HUD + "btnSlot1", typeof(Button), typeof(Animator));
		play.m_btnSlot2 = Slot(HUD + "btnSlot2", typeof(Button), typeof(Animator));
		Node(HUD + "btnSlot2/ThunderBolt_Icon");
		play.m_btnSummonHon = Slot(HUD + "btnSummonHon", typeof(Button));
	}

	// The two hero buttons (select, level) and their active skill buttons.
	static void Heroes(ScenePlay play)
	{
		play.m_btnHero1 = Slot(HUD + "btnHero1", typeof(Button));
		Node(HUD + "btnHero1/Text_Level", typeof(Text));
		Node(HUD + "btnHero1/Text_GLevel", typeof(Text));
		play.m_btnActive1 = Node(HUD + "btnActive1Root/btnActive1", typeof(RawImage), typeof(Button)).transform;
		play.m_btnActive1Root = Node(HUD + "btnActive1Root").transform;
		play.m_btnHero2 = Slot(HUD + "btnHero2", typeof(Button));
		Node(HUD + "btnHero2/Text_Level", typeof(Text));
		Node(HUD + "btnHero2/Text_GLevel", typeof(Text));
		play.m_btnActive2 = Node(HUD + "btnActive2Root/btnActive2", typeof(RawImage), typeof(Button)).transform;
		play.m_btnActive2Root = Node(HUD + "btnActive2Root").transform;
	}

	// The in-battle item book: its button and the list, whose first row is the template of every row.
	static void ItemBook(ScenePlay play)
	{
		play.m_btnItemBook = Node(HUD + "btnItemBook", typeof(Toggle)).transform;
		Node(HUD + "btnItemBook/imgLock");
		DynamicScrollView list = Hidden(HUD + "ItemBook", typeof(DynamicScrollView)).GetComponent<DynamicScrollView>();
		play.m_inventory = list;
		Node(HUD + "ItemBook/Image_GemBG");
		list.m_scrollContent = Node(HUD + "ItemBook/content");
		string row = HUD + "ItemBook/content/item/btnItem";
		Node(row, typeof(Button));
		Node(row + "/spineItemBook", typeof(SkeletonGraphic));
		Node(row + "/Button_Buy", typeof(Button));
		Node(row + "/imgIcon", typeof(Image));
		Node(row + "/imgIcon/imgX");
		Node(row + "/imgIcon/imgNumBG/RawImage", typeof(RawImage));
		Node(row + "/imgIcon/imgNumBG/txtVal", typeof(Text));
	}

	// What the controls show while they wait or work: the X that cancels a slot or hero waiting for its tap on
	// the map, the soul slots and their energy bar, the freeze overlay and the mega bomb.
	static void Controls(ScenePlay play, KgGameLogic logic)
	{
		play.m_btnSlot1X = Hidden(HUD + "btnSlot1/btnX", typeof(Button)).transform;
		play.m_btnSlot2X = Hidden(HUD + "btnSlot2/btnX", typeof(Button)).transform;
		play.m_btnHero1X = Hidden(HUD + "btnHero1/btnX", typeof(Button)).transform;
		play.m_btnActive1X = Hidden(HUD + "btnActive1Root/btnX", typeof(Button)).transform;
		play.m_btnHero2X = Hidden(HUD + "btnHero2/btnX", typeof(Button)).transform;
		play.m_btnActive2X = Hidden(HUD + "btnActive2Root/btnX", typeof(Button)).transform;
		play.m_game_speed = Node(HUD + "btnSpeed/Text_Speed", typeof(Text)).GetComponent<Text>();

		// One slot per soul the lobby can choose (Globals.get_hon_index 0..2), each a button with its parts.
		play.m_honSlot = new HonSlot[3];
		for (int i = 0; i < play.m_honSlot.Length; i++)
		{
			string slot = HUD + "btnSummonHon/slots/slot" + (i + 1);
			HonSlot hon = Node(slot, typeof(HonSlot), typeof(Button)).GetComponent<HonSlot>();
			hon.m_icon = Node(slot + "/icon", typeof(RawImage)).GetComponent<RawImage>();
			hon.m_txtCost = Node(slot + "/txtCost", typeof(Text)).GetComponent<Text>();
			hon.m_txtCount = Node(slot + "/txtCount", typeof(Text)).GetComponent<Text>();
			hon.m_lock = Node(slot + "/imgLock");
			play.m_honSlot[i] = hon;
		}
		// on_btn_update_hon shows the bar's parent.
		play.m_sliderHonCost = Node(HUD + "btnSummonHon/energy/slider", typeof(Slider)).GetComponent<Slider>();
		play.m_txtHonCost = Node(HUD + "btnSummonHon/energy/txtCost", typeof(Text)).GetComponent<Text>();
		play.m_spineHonCost = Node(HUD + "btnSummonHon/energy/spinePoint", typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>();

		// The freeze item's overlay with its four ice pictures, and the snow.
		logic.m_iceBG = Hidden("Canvas/imgIce", typeof(Image)).GetComponent<Image>();
		foreach (string raw in new[] { "Right/Raw1", "Right/Raw3", "Left/Raw2", "Left/Raw3" })
			Node("Canvas/imgIce/" + raw, typeof(RawImage));
		logic.m_snowParticle = Hidden("Canvas/snow");
		// The mega bomb falls from the top of the screen.
		logic.m_btnMegaBomb = Hidden("Canvas/imgMegaBomb", typeof(Image)).transform;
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

	// The stars won and a reward card, the template of the reward list.
	static GameObject Win()
	{
		PopupWin win = Hidden(POPUPS + "popupWin", typeof(PopupWin)).GetComponent<PopupWin>();
		win.m_stars = new[] { Node(POPUPS + "popupWin/stars/star1"), Node(POPUPS + "popupWin/stars/star2"), Node(POPUPS + "popupWin/stars/star3") };
		win.m_rewardCard = Node(POPUPS + "popupWin/rewards/card", typeof(ItemCard)).GetComponent<ItemCard>();
		return win.gameObject;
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
