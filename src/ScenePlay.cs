/*
 * Runs the in-game screen of a stage. It turns touches that miss the UI into world taps for
 * KgGameLogic, opens build, repair and upgrade popups over sites and towers, and drives cooldown
 * buttons for reinforcements, thunderbolt, two heroes, hon summons and items. Most buttons arm a
 * touch mode on m_logic and show an X marker, which a second press or clear_selected removes. Each
 * cooldown is a DOTween fill from 1 to 0 whose completion re-enables its button. The tweens carry
 * four tags made in Start after waiting for m_logic.m_bAwakeFinished, so set_update_speed can
 * retime them and OnDestroy can kill them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenePlay : MonoBehaviour
{
    /// <summary>
    /// Display state of the selected inventory item in refresh_item_ui. IDLE means nothing is
    /// selected, SELECTED means an item is armed while m_logic.m_isItemWorking is false, and
    /// RUNNING means it is working, which greys out and locks every item button.
    /// </summary>
    public enum STATE
    {
        IDLE = 0,
        SELECTED,
        RUNNING,
    };
    /// <summary>
    /// Seconds the next-wave countdown takes to empty when Globals m_mode is empty; it is also a
    /// factor in the early-call gold bonus in on_btn_start_wave.
    /// </summary>
    public ObscuredFloat NEXT_WAVE_PROG_TIME = 20.0f;
    /// <summary>
    /// Countdown length used for any non-empty m_mode, both in the fill tween and in the bonus
    /// formula.
    /// </summary>
    public ObscuredFloat NEXT_WAVE_PROG_TIME_INFINITY = 30.0f;
    /// <summary>
    /// Gold paid per second skipped when a wave is called early: with a 20 s countdown and half of
    /// it left, 0.5 * 3 * 20 = 30 gold.
    /// </summary>
    public ObscuredFloat INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC = 3.0f;

    public KgGameLogic m_logic;
    public Canvas m_canvas;
    public Canvas m_canvasPopup;
    public PopupQuit m_popupQuit;
    public GameObject m_popupWin;
    public GameObject m_popupLose;
    public PopupTowerRepair m_popupTowerRepair;
    public PopupTowerBuild m_popupTowerBuild;
    public PopupTowerUpgrade m_popupTowerUpgrade;

    public DynamicScrollView m_inventory;
    public Transform m_btnItemBook;
    public Button m_btnPopupX;
    public TMPro.TextMeshProUGUI m_curGems;

    public Transform m_btnSlot1;
    public Transform m_btnSlot1X;
    public Transform m_btnSlot2;
    public Transform m_btnSlot2X;
    public Transform m_btnHero1;
    public Transform m_btnHero1X;
    public Transform m_btnActive1;
    public Transform m_btnActive1X;
    public Transform m_btnActive1Root;
    public Transform m_btnHero2;
    public Transform m_btnHero2X;
    public Transform m_btnActive2;
    public Transform m_btnActive2X;
    public Transform m_btnActive2Root;
    public Transform m_btnSummonHon;
    public HonSlot[] m_honSlot = null;
    public RawImage m_rawPetIcon;
    public Slider m_sliderHonCost;
    public Text m_txtHonCost;
    public SkeletonGraphic m_spineHonCost;

    public SkeletonGraphic m_spineItemBook;

    public Text m_stageLife;
    public Text m_waveCount;
    public Text m_stageDifficulty;
    public Text m_stageTitle;
    public Text m_game_speed;

    public Transform[] m_pos1;

    /// <summary>
    /// Item IDs shown in the item book, in display order. A ScrollViewItem's m_index indexes this
    /// array, so refresh_item_ui, on_btn_buy_item and execute_item_action all reach the item
    /// through it.
    /// </summary>
    public static ObscuredInt[] s_itemList = new ObscuredInt[]
    {
        ItemInfoLoader.ITEM_ID.ADD_GOLD,
        ItemInfoLoader.ITEM_ID.BIG_BOMB,
        ItemInfoLoader.ITEM_ID.SUPER_BOMB,
        ItemInfoLoader.ITEM_ID.SMALL_BOMB,
        ItemInfoLoader.ITEM_ID.FREEZE
    };

    /// <summary>
    /// Index into s_itemList of the item whose touch mode is armed, or -1 when none is;
    /// cancel_item_action and finish_use_item set it back to -1.
    /// </summary>
    [HideInInspector] public int m_idxCurSelectedItem = -1;
    /// <summary>
    /// Half the design-space screen height in world units. It is 360 until Awake replaces it, and
    /// it keeps site popups inside the top and bottom edges.
    /// </summary>
    int m_halfHeight = 360;
    /// <summary>
    /// Optional extra hit test in handle_touch; when it is set, touches outside its valid area are
    /// dropped.
    /// </summary>
    [HideInInspector] public Collider2DRaycastFilter m_collider;

    bool m_bSaveBtnEnabled = false;
    public bool is_save_btn_enabled
    {
        get { return m_bSaveBtnEnabled; }
    }

    public Agent m_testAvatar = null;

    /// <summary>
    /// Popup opened by show_popup. hide_popup clears it, and show_popup forgets it once it is no
    /// longer active and enabled.
    /// </summary>
    PopupBase m_curPopup;
    /// <summary>
    /// Hon energy, kept between 0 and 7. It rises one step per timer cycle and is spent by
    /// on_btn_summon_hon.
    /// </summary>
    int m_honCost = 0;
    /// <summary>
    /// Pending timer before the next energy step's enter animation. Spending or refunding energy
    /// kills it so the cycle restarts from a full wait.
    /// </summary>
    Tween m_tweenHonCost;
    /// <summary>
    /// Pending 0.7 s delay between the enter animation and the actual increment.
    /// </summary>
    Tween m_tweenHonCostInc;
    /// <summary>
    /// DOTween ids from KgGameLogic.generate_tween_tag. m_tagStart covers wave countdowns and
    /// m_tagMenu covers button cooldowns and hon timers. The two active tags are killed whenever
    /// the matching hero's active cooldown restarts.
    /// </summary>
    int m_tagStart;
    int m_tagMenu;
    int m_tagActive1;
    int m_tagActive2;

    /// <summary>
    /// True while a cb_check_ads call is scheduled, so Update schedules only one at a time.
    /// </summary>
    bool m_isAdsLoading = false;

    /// <summary>
    /// Total energy spent on summons not yet placed, which on_cancel_summon_hon refunds.
    /// </summary>
    public int m_curHonCost;

    private void Awake()
    {
        Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Fixes the render width at 1280 and scales the height by the screen aspect. A 2340x1080
        // screen gives 1280 * 1080 / 2340 = 590 after integer division, so m_halfHeight is 295 and
        // the orthographic camera shows 1280x590 world units, one per design pixel.
        int newHeight = 1280 * Screen.height / Screen.width;
        Screen.SetResolution(1280, newHeight, true);
        Globals.instance().m_newHeight = newHeight;
        m_halfHeight = newHeight / 2;
        Camera.main.orthographicSize = (float)m_halfHeight;

        // The scroll root is resized to the same design size, so the map area matches the camera
        // view.
        RectTransform rt = GameObject.Find("scene/scroll").transform as RectTransform;
        rt.sizeDelta = new Vector2(1280, newHeight);

        // Fades the popup canvas's full-screen fader out over half a second, then disables its
        // Image so it no longer catches raycasts.
        Image imgfader = m_canvasPopup.transform.Find("imgFader").GetComponent<Image>();
        imgfader.DOFade(0.0f, 0.5f).OnComplete(() =>
        {
            imgfader.enabled = false;
        });
    }

    IEnumerator Start()
    {
        // Raises the drag threshold to about half a centimetre. Screen.dpi / 2.54 is pixels per
        // cm, so at 400 dpi 0.5 * 400 / 2.54 gives 78 pixels; if dpi reports 0, the Max keeps the
        // default.
        int defaultValue = EventSystem.current.pixelDragThreshold;
        EventSystem.current.pixelDragThreshold = Mathf.Max(defaultValue, (int)(0.5f * Screen.dpi / 2.54f));

        // Applies the saved game speed and shows its index as a label such as X2.
        KgGameLogic.instance().set_game_speed(Globals.instance().gameSpeed);
        m_game_speed.text = string.Format("X{0}", KgGameLogic.get_speed_index());

        // Polls once per frame until KgGameLogic has finished its Awake, because the slot count,
        // boundary and level data used below come from it.
        while (true)
        {
            if (m_logic.m_bAwakeFinished)
                break;

            yield return null;
        }

        // Four tween groups, which set_update_speed retimes together and OnDestroy kills together.
        m_tagStart = KgGameLogic.generate_tween_tag();
        m_tagMenu = KgGameLogic.generate_tween_tag();
        m_tagActive1 = KgGameLogic.generate_tween_tag();
        m_tagActive2 = KgGameLogic.generate_tween_tag();

        // Each hon slot receives the unlocked slot count and its own index, and the energy meter
        // starts empty.
        for (int i = 0; i < m_honSlot.Length; ++i)
        {
            HonSlot slot = m_honSlot[i];
            slot.init(m_logic.m_honSoltCount, i);
        }
        m_honCost = 0;
        m_sliderHonCost.value = 0.0f;
        m_txtHonCost.text = "0";

        if (null != m_stageTitle)
        {
            m_stageTitle.transform.parent.gameObject.SetActive(false);
        }

        // The inventory height follows the map boundary minus 60, and the gem counter sits 24
        // units above the boundary's height.
        m_inventory.set_size(0, m_logic.m_boundary.GetComponent<RectTransform>().rect.height - 60);
        m_inventory.transform.Find("Image_GemBG").localPosition = new Vector3(0, m_logic.m_boundary.GetComponent<RectTransform>().rect.height + 24);
        m_curGems.text = Globals.instance().curGems.ToString("n0");
        refresh_item_ui();

        refresh_ui();

        // Starts the one-time per-level notices after the UI is ready.
        StartCoroutine(co_processEvent());
    }

    private void Update()
    {
        // Every touch this frame goes through handle_touch, which ignores touches that land on UI.
        foreach (var touch in Input.touches)
        {
            handle_touch(new _TouchEvent(touch.fingerId, new Vector3(touch.position.x, touch.position.y, 0), touch.phase));
        }

		// Back/Escape undoes the topmost thing, in this order. An interstitial ad is closed first.
		// Nothing happens while the win or lose popup is up. After that it closes any popup, then
		// the tutorial, pending hon summons, an armed touch mode and an open item book, and only
		// when none of these apply does it open the pause popup.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if(GoogleAdMob.instance().showInterstitial)
			{
				GoogleAdMob.instance().DestoryInterstitial();
			}
			else if(PopupManager.instance().curPopup == m_popupWin
				 || PopupManager.instance().curPopup == m_popupLose)
				;
			else if(PopupManager.instance().is_show_popup())
				PopupManager.instance().on_close_one_popup();
			else if (TutorialProc.instance().m_isTurorial)
				TutorialProc.instance().hide();
			else if (m_logic.m_selectedHon.Count > 0)
				on_cancel_summon_hon();
			else if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
				m_logic.on_touch_cancel();
			else if (m_inventory.gameObject.activeSelf)
				StartCoroutine(co_close_itembook());
			else
				show_popup("popupPause", true);
		}

		// Keeps an interstitial request pending. When none is requested, a check is scheduled 3 s
		// later, or 30 s later after an ad error, and m_isAdsLoading blocks another check until
		// that one runs.
		if (!m_isAdsLoading && !GoogleAdMob.instance().HasRequestInterstitial)
		{
			m_isAdsLoading = true;
			if (GoogleAdMob.instance().HasError)
				Invoke("cb_check_ads", 30.0f);
			else
				Invoke("cb_check_ads", 3.0f);
		}
	}

	/// <summary>
	/// Clears the flag first so Update can schedule again, then requests an ad only if none is
	/// requested and none is on screen.
	/// </summary>
	void cb_check_ads()
	{
		m_isAdsLoading = false;

		if(!GoogleAdMob.instance().HasRequestInterstitial && !GoogleAdMob.instance().showInterstitial)
			GoogleAdMob.instance().RequestInterstitial();
	}

    /// <summary>
    /// Kills every tween in the four groups so no completion callback runs against this destroyed
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        DOTween.Kill(m_tagStart);
        DOTween.Kill(m_tagMenu);
        DOTween.Kill(m_tagActive1);
        DOTween.Kill(m_tagActive2);
    }

    /// <summary>
    /// Unity calls this on both pause and resume. The flag is not read, so the pause popup opens
    /// either way unless the win or lose popup is the current one.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (PopupManager.instance().curPopup != m_popupWin   && 
            PopupManager.instance().curPopup != m_popupLose)
        {
            show_popup("popupPause", true);
            return;
        }
    }

    void on_popup_closed_ok()
    {
        if (PopupOkCancel.instance().getName() == "popupTowerLevelNoti")
        {

        }
    }

	/// <summary>
	/// Disarms every pending selection: the logic's touch mode, the reinforcement and thunderbolt
	/// buttons where the level enables them, both heroes' move and active modes, and the selected
	/// item. Buttons that start a new mode call this first so only one mode stays armed.
	/// </summary>
	public void clear_selected()
	{
		if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
			m_logic.on_touch_cancel();

		if (!m_logic.m_curLevelData.disableSummon)
			on_socket1_x();

		if (!m_logic.m_curLevelData.disableThunder)
			on_socket2_x();

		on_hero_move_cancel();
		on_hero_active_cancel();
		on_hero2_move_cancel();
        on_hero2_active_cancel();

        release_seleted_item();
	}

    /// <summary>
    /// Shows each level's notice once, because the PlayerPrefs flag is set after the notice is
    /// shown and replays skip it. Nothing happens unless Globals m_mode is empty.
    /// </summary>
    IEnumerator co_processEvent()
    {
        if (Globals.instance().m_mode != ObscuredString.Empty)
            yield break;
        switch (Globals.instance().m_level)
        {
            case 1:
                if (PlayerPrefs.GetInt("noti_towerlevel_1", 0) == 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    // Level 1 waits until the tower popup has been closed, then points the
                    // build-tower tutorial step at btnSite8.
                    PopupManager.instance().on_popnadd_popup("popupTower");
                    while (PopupManager.instance().curPopup != null)
                        yield return null;

                    yield return new WaitForSeconds(0.5f);
                    Transform btnSite = m_logic.m_mapCanvas.transform.Find("btnSites/btnSite8");
                    TutorialProc.instance().point(btnSite.position, TutorialProc.STEP.BUILD_TOWER, true, true);
                    PlayerPrefs.SetInt("noti_towerlevel_1", 1);
                }
                break;
            case 2:
                if (PlayerPrefs.GetInt("noti_towerlevel_2", 0) == 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    // Levels 2, 4 and 11 show a message with the number 2, 3 or 4 filled into the
                    // TowerOpened text.
                    PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 2),
                                                               gameObject, false, "popupTowerLevelNoti", null);
                    PlayerPrefs.SetInt("noti_towerlevel_2", 1);
                }
                break;
            case 4:
                if (PlayerPrefs.GetInt("noti_towerlevel_3", 0) == 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 3),
                                                               gameObject, false, "popupTowerLevelNoti", null);
                    PlayerPrefs.SetInt("noti_towerlevel_3", 1);
                }
                break;
            case 11:
                if (PlayerPrefs.GetInt("noti_towerlevel_4", 0) == 0)
                {
                    yield return new WaitForSeconds(0.5f);
                    PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 4),
                                                               gameObject, false, "popupTowerLevelNoti", null);
                    PlayerPrefs.SetInt("noti_towerlevel_4", 1);
                }
                break;
        }
    }

    /// <summary>
    /// Scrolls the map and the popup together when a site popup would leave the view. The popup
    /// reaches 152 above its position, 140 below it and 132 to each side, and the view spans
    /// -640..640 by -m_halfHeight..m_halfHeight. With m_halfHeight 295 and curPos.y 250, 250 + 152
    /// = 402 exceeds 295 by 107, so both move down 107.
    /// </summary>
    void adjust_popup_build(Component caller, Vector3 curPos)
    {
        float y = 0;
        if ((curPos.y + 152) > m_halfHeight)
            y = (curPos.y + 152) - m_halfHeight;
        else if ((curPos.y - 140) < -m_halfHeight)
            y = (curPos.y - 140) + m_halfHeight;
        float x = 0;
        if ((curPos.x + 132) > 640)
            x = (curPos.x + 132) - 640;
        else if ((curPos.x - 132) < -640)
            x = (curPos.x - 132) + 640;

        if (x != 0 || y != 0)
        {
            Vector3 pos = new Vector3(x, y);

            // PinchZoom.get_available_pos clamps the map target and can shrink pos through ref, so
            // the popup moves only as far as the map actually can.
            PinchZoom sceneRoot = KgGameLogic.instance().m_sceneRoot.GetComponent<PinchZoom>();
            Vector3 availablePos = sceneRoot.get_available_pos(sceneRoot.transform.parent.InverseTransformPoint(sceneRoot.transform.position - pos), ref pos);
            sceneRoot.transform.DOLocalMove(availablePos, 0.5f);
            // After the move, the popup is snapped to 16 above its caller so it stays on the site
            // whatever offset the map settled at. The null check covers a popup closed during the
            // tween.
            m_curPopup.transform.DOLocalMove(m_curPopup.transform.localPosition - pos, 0.5f).OnComplete(() =>
            {
                if (m_curPopup != null)
                    m_curPopup.transform.position = caller.transform.position + new Vector3(0, 16);
            });
        }
    }

    /// <summary>
    /// Routes map clicks by object name. A btnSite name opens the build or repair popup for a site,
    /// a btnT name opens the upgrade popup for a tower, and btnNone closes everything.
    /// </summary>
    public void menu_callback(Component caller)
    {
        if (Globals.instance().m_level == 1)
            TutorialProc.instance().hide();

        if (caller.name.IndexOf("btnSite") == 0)
        {
            SoundPool.instance().play_sound("ui_memu_click2");
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            string name = caller.name;
            // Strips the 7-character prefix btnSite, so btnSite8 becomes 8 and s_openedSite is
            // read at idx - 1 = 7.
            name = name.Remove(0, 7);
            int idx = int.Parse(name);
            // Opened sites get the build popup and unopened ones get the repair popup.
            if (PopupTowerRepair.s_openedSite[idx - 1])
            {
                Transform popup = show_popup("popupSite_build", true, enableMove:true);
                popup.position = caller.transform.position + new Vector3(0, 16);
                m_popupTowerBuild.init(caller.gameObject, idx);
            }
            else
            {
                Transform popup = show_popup("popupSite_repair", true, enableMove: true);
                popup.position = caller.transform.position + new Vector3(0, 16);
                m_popupTowerRepair.init(caller.gameObject, idx);
            }
            // adjust_popup_build reads m_curPopup, which show_popup has just set.
            adjust_popup_build(caller, m_curPopup.transform.position);
        }
        else if (caller.name.IndexOf("btnT") == 0)
        {
            SoundPool.instance().play_sound("ui_memu_click2");
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            Transform popup = show_popup("popupSite_upgrade", true, enableMove: true);
            popup.position = caller.transform.position + new Vector3(0, 16);
            // The tower object is the button's grandparent. It is stored as m_curTower and its
            // imgArea is shown; on_btn_close_all and hide_popup hide it again later.
            GameObject systemTower = caller.transform.parent.parent.gameObject;
            m_popupTowerUpgrade.init(systemTower.GetComponent<Agent>());
            m_logic.m_curTower = systemTower;
            systemTower.transform.Find("imgArea").gameObject.SetActive(true);
            adjust_popup_build(caller, m_curPopup.transform.position);
        }
        else if (caller.name == "btnNone")
        {
            on_btn_close_all();
        }
    }

    /// <summary>
    /// Hides the current tower's imgArea, clears m_curTower, closes all popups and drops any armed
    /// touch mode.
    /// </summary>
    public void on_btn_close_all()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        if(null != m_logic.m_curTower)
            m_logic.m_curTower.transform.Find("imgArea").gameObject.SetActive(false);
        m_logic.m_curTower = null;
        PopupManager.instance().on_close_all_popup();
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            m_logic.on_touch_cancel();
    }

    /// <summary>
    /// Drops any armed mode and the tutorial, then shows the hon slot expansion tooltip placed
    /// relative to the given transform.
    /// </summary>
    public void on_btn_tooltip(Transform _pos)
    {
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            m_logic.on_touch_cancel();

        TutorialProc.instance().hide();

        PopupManager.instance().on_add_popup("popupTooltip");
        PopupTooltip popup = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
        if (popup)
            popup.set_key(LocalTextLoader.instance().get_string("expand_hon_slot"), _pos.position, new Vector3(0, 150), false);
    }

    /// <summary>
    /// Reloads the play scene after clearing all tweens and reinitialising DOTween with errors-only
    /// logging.
    /// </summary>
    public void on_debug_btn_reload()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        DOTween.Clear(true);
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        LoadScene.instance().on_play_scene();
    }

    /// <summary>
    /// Advances the wave index and adds 100000 gold; nothing is spawned here.
    /// </summary>
    public void on_debug_btn_force_call_next_wave()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        m_logic.m_idCurWave += 1;
        m_logic.update_gold(100000);
    }

    /// <summary>
    /// Opens popupMonInfo for monBoss1, closing other popups first, without dragging and with the X
    /// button shown.
    /// </summary>
    public void on_debug_btn_reset_gold()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        Transform popup = KgGameLogic.instance().m_scenePlay.show_popup("popupMonInfo", true, false, true);
        if (null != popup)
        {
            PopupOneMonInfo info = popup.GetComponent<PopupOneMonInfo>();
            info.set_key("monBoss1");
        }
    }

    public void on_btn_game_pause()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        show_popup("popupPause", true);
    }

    /// <summary>
    /// Hides the tutorial and disarms selections, then lets the logic cycle the speed and shows the
    /// new index.
    /// </summary>
    public void on_btn_play_speed()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        TutorialProc.instance().hide();
        clear_selected();

        m_logic.on_btn_game_speed();
        m_game_speed.text = string.Format("X{0}", KgGameLogic.get_speed_index());
    }

    /// <summary>
    /// Applies the game speed to all four tween groups so countdowns and cooldowns keep pace with
    /// gameplay.
    /// </summary>
    public void set_update_speed(float speed)
    {
        Helper.tween_time_scale(m_tagStart, speed);
        Helper.tween_time_scale(m_tagMenu, speed);
        Helper.tween_time_scale(m_tagActive1, speed);
        Helper.tween_time_scale(m_tagActive2, speed);
    }

    /// <summary>
    /// Shows the start buttons for every path the wave attacks. Path ids are 1-based, so id 1 uses
    /// m_listStart[0], and ids past the list are skipped. On the first wave the overlay is cleared
    /// and the button waits for a tap. Later waves cover the button fully and empty the overlay
    /// linearly, starting the wave on their own when it reaches 0.
    /// </summary>
    public void show_next_wave_prog(_StageWave _wave, bool _isFirst = false)
    {
        for (int i = 0; i < _wave.listPathAttacks.Count; ++i)
        {
            int pathId = _wave.listPathAttacks[i].id - 1;
            if (m_logic.m_listStart.Count <= pathId)
                continue;
            Transform tr = m_logic.m_listStart[pathId].transform;
            tr.gameObject.SetActive(true);
            tr.GetComponent<UnityEngine.UI.Button>().interactable = true;
            Image imgDisabled = tr.transform.Find("imgDisabled").GetComponent<Image>();
            if (_isFirst)
            {
                imgDisabled.enabled = false;
                imgDisabled.fillAmount = 0.0f;
            }
            else
            {
                imgDisabled.enabled = true;
                imgDisabled.fillAmount = 1.0f;
                imgDisabled.DOKill();
                if (Globals.instance().m_mode == ObscuredString.Empty)
                {
                    // The time scale matches the current game speed, and set_update_speed retimes
                    // the tween later through m_tagStart.
                    imgDisabled.DOFillAmount(0.0f, NEXT_WAVE_PROG_TIME).SetId(m_tagStart).SetEase(Ease.Linear)
                        .OnComplete(() =>
                        {
                            on_btn_start_wave();
                        }).timeScale = KgGameLogic.get_game_speed();
                    imgDisabled.color = new Color(0, 0, 0, 1);
                }
                else
                {
                    imgDisabled.DOFillAmount(0.0f, NEXT_WAVE_PROG_TIME_INFINITY).SetId(m_tagStart).SetEase(Ease.Linear)
                        .OnComplete(() =>
                        {
                            on_btn_start_wave();
                        }).timeScale = KgGameLogic.get_game_speed();
                    imgDisabled.color = new Color(0, 0, 0, 1);
                }
            }
        }
    }

    /// <summary>
    /// Starts the current wave, whether from a button press or from the countdown. It reads the
    /// remaining overlay fill, hides the wave's start buttons, opens the portals, pays the
    /// early-call bonus and sends start_wave to this object's components.
    /// </summary>
    public void on_btn_start_wave(bool _isClick = false)
    {
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            m_logic.on_touch_cancel();
        // Wave index 0 plays a different sound from later waves.
        if(0 == m_logic.m_idCurWave)
            SoundPool.instance().play_sound("ingame_effect_1");
        else
            SoundPool.instance().play_sound("ingame_stage_start_1");

        TutorialProc.instance().hide();
        float fillAmount = 0.0f;

        if (m_logic.m_curLevelData.listWaves.Count > m_logic.m_idCurWave)
        {
            _StageWave wave = m_logic.m_curLevelData.listWaves[m_logic.m_idCurWave];
            for (int i = 0; i < wave.listPathAttacks.Count; ++i)
            {
                int pathId = wave.listPathAttacks[i].id - 1;
                if (m_logic.m_listStart.Count <= pathId)
                    continue;
                Transform tr = m_logic.m_listStart[pathId].transform;
                tr.GetComponent<UnityEngine.UI.Button>().interactable = false;
                Image imgDisabled = tr.transform.Find("imgDisabled").GetComponent<Image>();
                // fillAmount ends as the fill of the last listed path. When the countdown itself
                // started the wave, the fill is 0 and no bonus is paid.
                fillAmount = imgDisabled.fillAmount;
                imgDisabled.DOKill();
                imgDisabled.enabled = false;
                tr.gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < m_logic.m_listPortal.Count; ++i)
        {
            Transform tr = m_logic.m_listStart[i].transform;
            tr.GetComponent<UnityEngine.UI.Button>().interactable = false;
            tr.gameObject.SetActive(false);
            m_logic.m_listPortal[i].SetActive(true);
            Animator an = m_logic.m_listPortal[i].GetComponent<Animator>();
            an.SetTrigger("Open");
        }
        // Bonus = remaining fill * gold per second * countdown length. With 0.25 left of 20 s that
        // is 0.25 * 3 * 20 = 15 gold; the cast truncates, so 0.01 * 60 = 0.6 pays nothing.
        ObscuredInt add_gold = 0;
        if (Globals.instance().m_mode == ObscuredString.Empty)
            add_gold = (int)(fillAmount * INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC * NEXT_WAVE_PROG_TIME);
        else
            add_gold = (int)(fillAmount * INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC * NEXT_WAVE_PROG_TIME_INFINITY);
        if ((int)add_gold > 0)
            StartCoroutine(m_logic.co_add_gold_from_world(add_gold, m_logic.m_listStart[0].transform.position));

        // SendMessage reaches every component on this GameObject that has a start_wave method.
        gameObject.SendMessage("start_wave");
    }

    /// <summary>
    /// Toggles the reinforcement summon. If its X is showing, the press disarms it. Otherwise the
    /// press clears other modes, starts the tutorial hint, arms EWAIT_SUMMON_MERCENARY, stops the
    /// button's tweens and resets its scale.
    /// </summary>
    public void on_btn_socket1()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        if (m_btnSlot1X.gameObject.activeSelf)
        {
            on_btn_socket1_x();
        }
        else
        {
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            TutorialProc.instance().hide();
            StartCoroutine(co_trigger_touch_tutorial(1));
            clear_selected();
            SoundPool.instance().play_sound("ingame_effect_skill_2-1");
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY);
            m_btnSlot1.DOKill();
            m_btnSlot1.localScale = Vector3.one;
            m_btnSlot1X.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// If the logic has moved on to another mode, that mode is cancelled; if it is still waiting
    /// for the summon, it is simply reset to none.
    /// </summary>
    void on_btn_socket1_x()
    {
        if (false == m_btnSlot1X.gameObject.activeSelf)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY)
            m_logic.on_touch_cancel();
        else
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        on_socket1_x();
    }

    /// <summary>
    /// Hides the X. When the X was showing, the button is first restored through cb_enable_socket1,
    /// because arming it did not start a cooldown.
    /// </summary>
    public void on_socket1_x()
    {
        if (m_btnSlot1X.gameObject.activeSelf)
            cb_enable_socket1();
        m_btnSlot1X.gameObject.SetActive(false);
    }

    /// <summary>
    /// After 0.35 s, points the tutorial at the first monster in MonProc.s_listMonster. Socket 1
    /// uses the reinforcement step, and socket 2 uses the mass archer step, which is finished 0.5 s
    /// later. Nothing happens for a non-empty m_mode or when no monster exists.
    /// </summary>
    public IEnumerator co_trigger_touch_tutorial(int nSocket)
    {
        if (Globals.instance().m_mode != ObscuredString.Empty)
            yield break;

        yield return new WaitForSeconds(0.35f);
        if (MonProc.s_listMonster.Count > 0)
        {
            if (nSocket == 1)
            {
                TutorialProc.instance().point(MonProc.s_listMonster[0].transform.position, TutorialProc.STEP.PLACE_REINFORCE, true, true);
            }
            else if (nSocket == 2)
            {
                TutorialProc.instance().point(MonProc.s_listMonster[0].transform.position, TutorialProc.STEP.ATTACK_MASS_ARCHER, true, true);
                yield return new WaitForSeconds(0.5f);
                TutorialProc.instance().fin();
            }
        }
    }

    /// <summary>
    /// Same toggle as on_btn_socket1 for the thunderbolt, which also shows ThunderBolt_Icon while
    /// armed.
    /// </summary>
    public void on_btn_socket2()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        if (m_btnSlot2X.gameObject.activeSelf)
        {
            on_btn_socket2_x();
        }
        else
        {
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            TutorialProc.instance().hide();
            StartCoroutine(co_trigger_touch_tutorial(2));
            clear_selected();
            SoundPool.instance().play_sound("ingame_effect_skill_3-1");
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT);
            m_btnSlot2.DOKill();
            m_btnSlot2.localScale = Vector3.one;
            m_btnSlot2X.gameObject.SetActive(true);
            m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(true);
        }
    }

    void on_btn_socket2_x()
    {
        if (false == m_btnSlot2X.gameObject.activeSelf)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT)
            m_logic.on_touch_cancel();
        else
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        on_socket2_x();
    }

    public void on_socket2_x()
    {
        if (m_btnSlot2X.gameObject.activeSelf)
            cb_enable_socket2();
        m_btnSlot2X.gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggles hero 1 move mode and does nothing without a hero. While it is armed, the hero shows
    /// its select effect and the X is visible.
    /// </summary>
    public void on_btn_hero_move()
    {
        if (null == m_logic.m_curHero)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        if (m_btnHero1X.gameObject.activeSelf)
        {
            on_btn_hero_move_cancel();
        }
        else
        {
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE);
            m_logic.m_curHero.GetComponent<HeroProc>().set_select_effect(true);
            m_btnHero1X.gameObject.SetActive(true);
        }
    }

    public void on_btn_hero_move_cancel()
    {
        if (false == m_btnHero1X.gameObject.activeSelf)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE)
            m_logic.on_touch_cancel();
        else
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        on_hero_move_cancel();
    }

    /// <summary>
    /// Hides the X and turns off the select effect. The hero check guards a hero that was destroyed
    /// or never set.
    /// </summary>
    public void on_hero_move_cancel()
    {
        m_btnHero1X.gameObject.SetActive(false);
        if (m_logic.m_curHero)
            m_logic.m_curHero.GetComponent<HeroProc>().set_select_effect(false);
    }

    /// <summary>
    /// Ignored while the cooldown overlay is above Mathf.Epsilon. Skills that need a target arm
    /// EWAIT_HERO_ACTIVE and wait for a touch; others fire at once with Vector2.zero, and only a
    /// successful cast starts the cooldown.
    /// </summary>
    public void on_btn_hero_active()
    {
        if (null == m_logic.m_curHero)
            return;

        Image imgFill = m_btnHero1.Find("imgProg").GetComponent<Image>();
        if (imgFill.fillAmount > Mathf.Epsilon)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        HeroProc hp = m_logic.m_curHero.GetComponent<HeroProc>();
        if (hp.m_unitInfo.activeTouch)
        {
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE);
            m_btnActive1X.gameObject.SetActive(true);
        }
        else
        {
            m_btnActive1X.gameObject.SetActive(false);
            if (hp.active_skill(Vector2.zero))
            {
                regen_hero_active();
            }
        }
    }

    /// <summary>
    /// The sound plays before the armed check, so it is heard even when the X is hidden.
    /// </summary>
    public void on_btn_hero_active_cancel()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        if (false == m_btnActive1X.gameObject.activeSelf)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE)
            m_logic.on_touch_cancel();
        else
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        on_hero_active_cancel();
    }

    public void on_hero_active_cancel()
    {
        m_btnActive1X.gameObject.SetActive(false);
    }


    /// <summary>
    /// Hero 2 counterpart of on_btn_hero_move, using m_btnHero2X and EWAIT_HERO2_MOVE.
    /// </summary>
    public void on_btn_hero2_move()
    {
        if (null == m_logic.m_curHero2)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        if (m_btnHero2X.gameObject.activeSelf)
        {
            on_btn_hero2_move_cancel();
        }
        else
        {
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_MOVE);
            m_logic.m_curHero2.GetComponent<HeroProc>().set_select_effect(true);
            m_btnHero2X.gameObject.SetActive(true);
        }
    }

    public void on_btn_hero2_move_cancel()
    {
        if (false == m_btnHero2X.gameObject.activeSelf)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_MOVE)
            m_logic.on_touch_cancel();
        else
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        on_hero2_move_cancel();
    }

    public void on_hero2_move_cancel()
    {
        m_btnHero2X.gameObject.SetActive(false);
        if (m_logic.m_curHero2)
            m_logic.m_curHero2.GetComponent<HeroProc>().set_select_effect(false);
    }

    /// <summary>
    /// Hero 2 counterpart of on_btn_hero_active, with the same overlay check and the
    /// EWAIT_HERO2_ACTIVE mode.
    /// </summary>
    public void on_btn_hero2_active()
    {
        if (null == m_logic.m_curHero2)
            return;

        Image imgFill = m_btnHero2.Find("imgProg").GetComponent<Image>();
        if (imgFill.fillAmount > Mathf.Epsilon)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        HeroProc hp = m_logic.m_curHero2.GetComponent<HeroProc>();
        if (hp.m_unitInfo.activeTouch)
        {
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
                m_logic.on_touch_cancel();
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE);
            m_btnActive2X.gameObject.SetActive(true);
        }
        else
        {
            m_btnActive2X.gameObject.SetActive(false);
            if (hp.active_skill(Vector2.zero))
            {
                regen_hero2_active();
            }
        }
    }

    public void on_btn_hero2_active_cancel()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        if (false == m_btnActive2X.gameObject.activeSelf)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE)
            m_logic.on_touch_cancel();
        else
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        on_hero2_active_cancel();
    }

    public void on_hero2_active_cancel()
    {
        m_btnActive2X.gameObject.SetActive(false);
    }


    /// <summary>
    /// Out-of-range indexes return at once. Otherwise any armed mode is dropped, and the slot's
    /// cost is spent only if enough energy is stored. The spent cost is added to m_curHonCost so a
    /// cancel can refund it.
    /// </summary>
    public void on_btn_summon_hon(int _index)
    {
        if (m_honSlot.Length <= _index)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            m_logic.on_touch_cancel();

        int cost = m_honSlot[_index].m_honCost;
        if (decrease_hon_cost(cost))
        {
            m_curHonCost += cost;
            m_logic.start_hon_monster(m_honSlot[_index].m_hon);
            m_honSlot[_index].on_summon();
        }
    }

    /// <summary>
    /// Refunds the pending summons, stops the logic's hon placement and clears each slot's summon
    /// state.
    /// </summary>
    public void on_cancel_summon_hon()
    {
        if (m_logic.m_selectedHon.Count == 0)
            return;

        // Refund everything spent on the pending summons. increase_hon_cost stops the bar at 7, so
        // any part of the refund past 7 is lost.
        increase_hon_cost(m_curHonCost);
        m_curHonCost = 0;
        m_logic.stop_hon_monster();
        for (int i = 0; i < m_honSlot.Length; ++i)
        {
            m_honSlot[i].on_clear_summon();
        }
    }

    /// <summary>
    /// Shows the energy bar and syncs it with m_honCost.
    /// </summary>
    public void on_btn_update_hon()
    {
        m_sliderHonCost.transform.parent.gameObject.SetActive(true);
        m_sliderHonCost.value = m_honCost;
        m_txtHonCost.text = m_honCost.ToString();
    }

    public void on_btn_open_slot()
    {
        if (m_inventory.gameObject.activeSelf)
            StartCoroutine(co_close_itembook());
        else
            StartCoroutine(co_open_itembook());
    }

    /// <summary>
    /// Plays the open animation and waits 0.125 s. It then squashes every item to zero height
    /// before showing the list and grows the items back one per frame, so they unfold in sequence.
    /// </summary>
    IEnumerator co_open_itembook()
    {
        SoundPool.instance().play_sound("ingame_effect_item_1-1");
        yield return null; // 1st frame will pause in 'Scale Animation' when accept the sound message. skip 1 frame.
        TutorialProc.instance().hide();

        m_spineItemBook.AnimationState.SetAnimation(0, "open", false);
        m_spineItemBook.AnimationState.AddAnimation(0, "idle", true, 0);

        yield return new WaitForSeconds(0.125f);

        Transform viewRoot = m_inventory.m_scrollContent.transform;
        for (int i = 0; i < viewRoot.childCount; ++i)
        {
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;
            item.transform.localScale = new Vector3(1, 0);
        }

        m_inventory.gameObject.SetActive(true);

        for (int i = 0; i < viewRoot.childCount; ++i)
        {
            yield return null;
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;
            item.transform.DOScaleY(1, 0.125f);
        }
    }

    IEnumerator co_close_itembook()
    {
        SoundPool.instance().play_sound("ingame_effect_item_1-2");
        yield return null; // 1st frame will pause in 'Scale Animation' when accept the sound message. skip 1 frame.
        m_inventory.gameObject.SetActive(false);
        m_spineItemBook.AnimationState.SetAnimation(0, "close", false);
    }

    public void close_slot()
    {
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            m_logic.on_touch_cancel();
        m_inventory.gameObject.SetActive(false);
        m_spineItemBook.AnimationState.SetAnimation(0, "close", false);
    }

    /// <summary>
    /// Closes the book once it has no entries left.
    /// </summary>
    public void check_close_slot()
    {
        Transform viewRoot = m_inventory.m_scrollContent.transform;
        if (viewRoot.childCount == 0)
            close_slot();
    }

    /// <summary>
    /// Buys one of the item shown at this entry with gems. The item info is taken by position as
    /// m_items["InGame"][itemId - 1], so that table must be ordered by ID starting at 1. If gems
    /// fall short, a ticker message shows and nothing changes. Otherwise the gems drop by the
    /// price, one item is added and saved, and the book is redrawn.
    /// </summary>
    public void on_btn_buy_item(ScrollViewItem _item)
    {
        int itemId = s_itemList[_item.m_index];
        _ItemInfo info = ItemInfoLoader.instance().m_items["InGame"][itemId - 1];
        if ((int)Globals.instance().curGems < (int)info.nSale)
        {
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("not_enough_jade"));
            return;
        }
        Globals.instance().curGems -= info.nSale;
        DataManager.instance().m_userData.add_item(itemId, "InGame", 1, 0);
        DataManager.instance().save_etc();

        m_curGems.text = Globals.instance().curGems.ToString("n0");

        KgGameLogic.instance().m_scenePlay.refresh_item_ui();
    }

    /// <summary>
    /// Starts the reinforcement cooldown: the button is locked and its overlay empties from 1 to 0,
    /// then cb_enable_socket1 unlocks it. A normal regen waits REINFORCE_DELAY. A full one waits 5
    /// s before tutorial step 4 and 0.125 s from then on. Levels with summon disabled skip it.
    /// </summary>
    public void regen_slot1(bool _full)
    {
        if (m_logic.m_curLevelData.disableSummon)
            return;

        float delay = m_logic.REINFORCE_DELAY;
        if (_full)
        {
            if (4 <= TutorialProc.instance().getCurStep())
                delay = 0.125f;
            else
                delay = 5;
        }

        m_btnSlot1.GetComponent<UnityEngine.UI.Button>().interactable = false;
        m_btnSlot1X.gameObject.SetActive(false);
        Image imgFill = m_btnSlot1.Find("imgProg").GetComponent<Image>();
        imgFill.enabled = true;
        imgFill.fillAmount = 1.0f;
        imgFill.DOFillAmount(0.0f, delay).SetEase(Ease.Linear)
            .OnComplete(
                () =>
                {
                    cb_enable_socket1();
                })
            .SetId(m_tagMenu);
    }

    /// <summary>
    /// Kills the cooldown tween, so calling this early ends the cooldown at once. It then unlocks
    /// the button, plays ON and, when m_mode is empty, points the tutorial at the button.
    /// </summary>
    void cb_enable_socket1()
    {
        Image imgFill = m_btnSlot1.Find("imgProg").GetComponent<Image>();
        imgFill.DOKill();
        imgFill.fillAmount = 0.0f;

        m_btnSlot1.GetComponent<Button>().interactable = true;
        m_btnSlot1.localScale = Vector3.one;
        m_btnSlot1.GetComponent<Animator>().SetTrigger("ON");
        if (Globals.instance().m_mode == ObscuredString.Empty)
            TutorialProc.instance().point(m_btnSlot1.position, TutorialProc.STEP.PNT_REINFORCE_BTN, alignTop: false, locked:false);
    }

    /// <summary>
    /// Cooldown = base + base * percentage + flat adjustment. With MASS_ARCHER_DELAY 60,
    /// m_meteorCooltimeP -0.1 and m_meteorCooltimeA -5, it is 60 - 6 - 5 = 49 s.
    /// </summary>
    public void regen_slot2()
    {
        if (m_logic.m_curLevelData.disableThunder)
            return;

        float delay = m_logic.MASS_ARCHER_DELAY + m_logic.MASS_ARCHER_DELAY * m_logic.m_meteorCooltimeP + m_logic.m_meteorCooltimeA;

        m_btnSlot2.GetComponent<UnityEngine.UI.Button>().interactable = false;
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(false);
        m_btnSlot2X.gameObject.SetActive(false);
        Image imgFill = m_btnSlot2.Find("imgProg").GetComponent<Image>();
        imgFill.enabled = true;
        imgFill.fillAmount = 1.0f;
        imgFill.DOFillAmount(0.0f, delay).SetEase(Ease.Linear)
            .OnComplete(
                () =>
                {
                    cb_enable_socket2();
                })
            .SetId(m_tagMenu);
    }

    void cb_enable_socket2()
    {
        Image imgFill = m_btnSlot2.Find("imgProg").GetComponent<Image>();
        imgFill.DOKill();
        imgFill.fillAmount = 0.0f;
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(false);

        m_btnSlot2.GetComponent<UnityEngine.UI.Button>().interactable = true;
        m_btnSlot2.localScale = Vector3.one;
        m_btnSlot2.GetComponent<Animator>().SetTrigger("ON");
        if (Globals.instance().m_mode == ObscuredString.Empty)
            TutorialProc.instance().point(m_btnSlot2.position, TutorialProc.STEP.PNT_MASS_ARCHER_BTN, alignTop: false, locked: false);
    }

    public void regen_summon_hon()
    {
        if (m_logic.m_curLevelData.disableHon)
            return;
    }

    void cb_enable_summon_hon()
    {
    }

    /// <summary>
    /// Starts hero 1's active cooldown unless the level disables hero 1 or firstHeroIndex is below
    /// 1. The delay is cut to whole seconds, so 12.7 becomes 12. The button root folds to zero
    /// height, and any tween under m_tagActive1 is killed.
    /// </summary>
    public void regen_hero_active()
    {
        if (m_logic.m_curLevelData.disableHero1 || Globals.instance().firstHeroIndex < 1)
            return;

        m_btnActive1X.gameObject.SetActive(false);
        m_btnActive1.GetComponent<UnityEngine.UI.Button>().interactable = false;

        float delay = (int)m_logic.m_activeTime1;

        Image imgFill = m_btnHero1.Find("imgProg").GetComponent<Image>();
        imgFill.enabled = true;
        imgFill.fillAmount = 1.0f;
        imgFill.DOFillAmount(0.0f, delay).SetEase(Ease.Linear)
            .OnComplete(
                () =>
                {
                    cb_enable_hero_active();
                })
            .SetId(m_tagMenu);

        DOTween.Kill(m_tagActive1);
        m_btnActive1Root.DOKill();
        m_btnActive1Root.DOScaleY(0, 0.25f).SetId(m_tagMenu);
    }

    /// <summary>
    /// When the fill ends, the root unfolds only for a living hero, and the button is unlocked
    /// after the unfold; a dead hero leaves it locked and folded.
    /// </summary>
    void cb_enable_hero_active()
    {
        Image imgFill = m_btnHero1.Find("imgProg").GetComponent<Image>();
        imgFill.DOKill();
        imgFill.fillAmount = 0.0f;

        if (false == m_logic.m_curHero.GetComponent<HeroProc>().is_dead())
        {
            m_btnActive1Root.DOScaleY(1, 0.25f).OnComplete(
                () =>
                {
                    cb_enable_hero_active_2();
                }).SetId(m_tagMenu);
        }
        else
        {
            m_btnActive1.GetComponent<UnityEngine.UI.Button>().interactable = false;
        }
    }

    /// <summary>
    /// Checks for death again, since the hero can die during the 0.25 s unfold.
    /// </summary>
    void cb_enable_hero_active_2()
    {
        if (false == m_logic.m_curHero.GetComponent<HeroProc>().is_dead())
        {
            m_btnActive1.GetComponent<UnityEngine.UI.Button>().interactable = true;
        }
        m_btnActive1.localScale = Vector3.one;
    }

    /// <summary>
    /// Same as regen_hero_active for hero 2, and it is also skipped on Hard difficulty.
    /// </summary>
    public void regen_hero2_active()
    {
        if (m_logic.m_curLevelData.disableHero2 || Globals.instance().secondHeroIndex < 1 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
            return;

        m_btnActive2X.gameObject.SetActive(false);
        m_btnActive2.GetComponent<UnityEngine.UI.Button>().interactable = false;

        float delay = (int)m_logic.m_activeTime2;

        Image imgFill = m_btnHero2.Find("imgProg").GetComponent<Image>();
        imgFill.enabled = true;
        imgFill.fillAmount = 1.0f;
        imgFill.DOFillAmount(0.0f, delay).SetEase(Ease.Linear)
            .OnComplete(
                () =>
                {
                    cb_enable_hero2_active();
                })
            .SetId(m_tagMenu);

        DOTween.Kill(m_tagActive2);
        m_btnActive2Root.DOKill();
        m_btnActive2Root.DOScaleY(0, 0.25f).SetId(m_tagMenu);
    }

    void cb_enable_hero2_active()
    {
        Image imgFill = m_btnHero2.Find("imgProg").GetComponent<Image>();
        imgFill.DOKill();
        imgFill.fillAmount = 0.0f;

        if (false == m_logic.m_curHero2.GetComponent<HeroProc>().is_dead())
        {
            m_btnActive2Root.DOScaleY(1, 0.25f).OnComplete(
                () =>
                {
                    cb_enable_hero2_active_2();
                }).SetId(m_tagMenu);
        }
        else
        {
            m_btnActive2.GetComponent<UnityEngine.UI.Button>().interactable = false;
        }
    }

    void cb_enable_hero2_active_2()
    {
        if (false == m_logic.m_curHero2.GetComponent<HeroProc>().is_dead())
        {
            m_btnActive2.GetComponent<UnityEngine.UI.Button>().interactable = true;
        }
        m_btnActive2.localScale = Vector3.one;
    }

    /// <summary>
    /// Starts the energy cycle unless the level disables hons. Each step waits 9.3 + 9.3 * P + A
    /// seconds, so P 0.1 and A 0 give 10.23 s. The callback goes through Invoke, which
    /// decrease_hon_cost and increase_hon_cost cancel along with the tweens.
    /// </summary>
    public void start_hon_cost()
    {
        if (m_logic.m_curLevelData.disableHon)
            return;

        float time = 9.3f;
        time += time * m_logic.m_honEnergyCooltimeP + m_logic.m_honEnergyCooltimeA;

        m_tweenHonCost = DOVirtual.DelayedCall(time, () =>
        {
            Invoke("on_increase_hon_cost", 0);
        }, false).SetId(m_tagMenu);
    }

    /// <summary>
    /// Plays the enter animation at the next empty cell, at x = -175 + (m_honCost + 1) * 39; with 2
    /// stored it appears at -58. Below 7, the increment follows 0.7 s later.
    /// </summary>
    void on_increase_hon_cost()
    {
        m_tweenHonCost = null;
        m_spineHonCost.transform.localPosition = new Vector3(-175 + (m_honCost + 1) * 39, 0);
        m_spineHonCost.AnimationState.SetAnimation(0, "enter", false);
        m_spineHonCost.AnimationState.AddAnimation(0, "idle", true, 0);

        if (m_honCost < 7)
        {
            m_tweenHonCostInc =
                DOVirtual.DelayedCall(0.7f, () =>
                {
                    Invoke("on_increase_hon_cost_inc", 0);
                }, false).SetId(m_tagMenu);
        }
        else
        {
            m_tweenHonCost = null;
        }
    }

    /// <summary>
    /// Adds one step, capped at 7, and refreshes the UI, which also schedules the next step.
    /// </summary>
    void on_increase_hon_cost_inc()
    {
        m_tweenHonCostInc = null;
        m_honCost++;
        if (m_honCost > 7)
            m_honCost = 7;
        update_hon_cost_ui();
    }

    /// <summary>
    /// Pushes m_honCost to every slot, the slider and the label. Below 7 it shows the animation and
    /// schedules the next step. At 7 it hides the animation and stops, so the cycle resumes only
    /// after energy is spent.
    /// </summary>
    void update_hon_cost_ui()
    {
        for (int i = 0; i < m_honSlot.Length; ++i)
        {
            HonSlot slot = m_honSlot[i];
            slot.update_cost(m_honCost);
        }
        m_sliderHonCost.value = m_honCost;
        m_txtHonCost.text = m_honCost.ToString();

        if (m_honCost < 7)
        {
            float time = 9.3f;
            time += time * m_logic.m_honEnergyCooltimeP + m_logic.m_honEnergyCooltimeA;

            m_spineHonCost.gameObject.SetActive(true);
            m_tweenHonCost = DOVirtual.DelayedCall(time, () =>
            {
                Invoke("on_increase_hon_cost", 0);
            }, false).SetId(m_tagMenu);
        }
        else
        {
            m_spineHonCost.gameObject.SetActive(false);
            m_tweenHonCost = null;
        }
    }

    /// <summary>
    /// Spends _cost if that much is stored; otherwise it returns false and changes nothing. Pending
    /// steps are cancelled and the animation is moved to the new level, so the timer restarts from
    /// a full wait. For example, 5 stored minus 3 leaves 2, placed at -175 + 2 * 39 = -97.
    /// </summary>
    bool decrease_hon_cost(int _cost)
    {
        if (m_honCost < _cost)
            return false;

        CancelInvoke("on_increase_hon_cost");
        CancelInvoke("on_increase_hon_cost_inc");
        if (m_tweenHonCost != null)
            m_tweenHonCost.Kill(false);
        if (m_tweenHonCostInc != null)
            m_tweenHonCostInc.Kill(false);
        m_honCost -= _cost;
        m_spineHonCost.transform.localPosition = new Vector3(-175 + m_honCost * 39, 0);
        update_hon_cost_ui();

        return true;
    }

    /// <summary>
    /// Refund path. It does nothing at 7; otherwise it adds and clamps, so 5 + 4 stops at 7, and it
    /// restarts the timer the same way decrease_hon_cost does.
    /// </summary>
    void increase_hon_cost(int _cost)
    {
        if (7 <= m_honCost)
            return;

        CancelInvoke("on_increase_hon_cost");
        CancelInvoke("on_increase_hon_cost_inc");
        if (m_tweenHonCost != null)
            m_tweenHonCost.Kill(false);
        if (m_tweenHonCostInc != null)
            m_tweenHonCostInc.Kill(false);
        m_honCost += _cost;
        if (m_honCost > 7)
            m_honCost = 7;
        m_spineHonCost.transform.localPosition = new Vector3(-175 + m_honCost * 39, 0);
        update_hon_cost_ui();
    }

    /// <summary>
    /// Passes a touch to the game only if it misses every graphic on the main canvas, every graphic
    /// on the popup canvas while that raycaster is enabled, and the m_collider filter when set. The
    /// screen point becomes a world point with z forced to 0. Began and Ended reach the logic; all
    /// other phases are ignored.
    /// </summary>
    void handle_touch(_TouchEvent touchEvent)
    {
        PointerEventData ped = new PointerEventData(null);

        ped.position = new Vector2(touchEvent.pos.x, touchEvent.pos.y);
        var raycaster = m_canvas.GetComponent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();

        raycaster.Raycast(ped, results);
        if (results.Count > 0)
        {
            return;
        }

        var raycasterPopup = m_canvasPopup.GetComponent<GraphicRaycaster>();
        if (raycasterPopup.enabled)
        {
            List<RaycastResult> results2 = new List<RaycastResult>();
            raycasterPopup.Raycast(ped, results2);
            if (results2.Count > 0)
            {
                return;
            }
        }

        if (null != m_collider && false == m_collider.IsRaycastLocationValid(ped.position, Camera.main))
        {
            return;
        }

        touchEvent.pos = Camera.main.ScreenToWorldPoint(new Vector3(ped.position.x, ped.position.y, 0));
        touchEvent.pos.z = 0;

        switch (touchEvent.touchPhase)
        {
            case TouchPhase.Began:
                m_logic.onTouchBegan(new Vector2(touchEvent.pos.x, touchEvent.pos.y));
                break;
            case TouchPhase.Moved:
                break;
            case TouchPhase.Ended:
                m_logic.onTouchEnded(new Vector2(touchEvent.pos.x, touchEvent.pos.y));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Rebuilds the item book from s_itemList and redraws every entry. When the count is unchanged,
    /// the scroll position is restored so the list does not jump.
    /// </summary>
    public void refresh_item_ui()
    {
        Vector3 prevPos = m_inventory.m_scrollContent.transform.position;
        int lastCount = m_inventory.m_noOfItems;
        m_inventory.m_noOfItems = s_itemList.Length;
        m_inventory.initialize_list();
        if (lastCount == m_inventory.m_noOfItems)
            m_inventory.m_scrollContent.transform.position = prevPos;

        // The selection state applies to all entries: RUNNING locks and greys every button, while
        // SELECTED only marks the chosen one.
        STATE state = STATE.IDLE;
        if (m_idxCurSelectedItem >= 0)
        {
            if (m_logic.m_isItemWorking)
                state = STATE.RUNNING;
            else
                state = STATE.SELECTED;
        }

        Transform viewRoot = m_inventory.m_scrollContent.transform;
        for (int i = 0; i < viewRoot.childCount; ++i)
        {
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;
            // Child order follows s_itemList, so each entry's m_index is reset to its position.
            item.m_index = i;
            bool isSelected = (i == m_idxCurSelectedItem);
            _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(s_itemList[i], "InGame");
            // Entries whose info has an id of 0 or less keep their index but are not redrawn.
            if (info.id <= 0)
                continue;

            ItemUserData ud = DataManager.instance().m_userData.get_item_user_data(s_itemList[i], "InGame");

            Button btnItem = item.transform.Find("btnItem").GetComponent<Button>();
            Image imgPic = btnItem.transform.Find("imgIcon").GetComponent<Image>();
            if (null != imgPic)
            {
                imgPic.sprite = BundleManager.instance().load_resource<Sprite>("image", info.strPicFile, "/03_Item/");
                imgPic.transform.Find("imgX").gameObject.SetActive(isSelected && state == STATE.SELECTED);
                // The chosen entry shows its X and plays a hit animation before returning to
                // idle1.
                if (isSelected && state == STATE.SELECTED)
                {
                    SkeletonGraphic sg = item.transform.Find("btnItem/spineItemBook").GetComponent<SkeletonGraphic>();
                    sg.AnimationState.SetAnimation(0, "hit", false);
                    sg.AnimationState.AddAnimation(0, "idle1", true, 0);
                }
                if (state == STATE.RUNNING)
                {
                    btnItem.interactable = false;
                    imgPic.color = Color.gray;
                }
                else
                {
                    btnItem.interactable = true;
                    imgPic.color = Color.white;
                }
            }
            GameObject buy = btnItem.transform.Find("Button_Buy").gameObject;
            // Owned items, and SMALL_BOMB always, show their count and hide the buy button; the
            // others show the buy button with the price.
            if (ud.cnt > 0 || info.id == ItemInfoLoader.ITEM_ID.SMALL_BOMB)
            {
                buy.SetActive(false);
                imgPic.transform.Find("imgNumBG/RawImage").GetComponent<RawImage>().gameObject.SetActive(false);
            }
            else
            {
                buy.SetActive(true);
                imgPic.transform.Find("imgNumBG/RawImage").GetComponent<RawImage>().gameObject.SetActive(true);
            }
            Text txtVal = imgPic.transform.Find("imgNumBG/txtVal").GetComponent<Text>();
            if (null != txtVal)
            {
                if (ud.cnt > 0 || info.id == ItemInfoLoader.ITEM_ID.SMALL_BOMB)
                    txtVal.text = string.Format("{0}", ud.cnt);
                else
                    txtVal.text = info.nSale.ToString();
            }
        }
    }

    /// <summary>
    /// Cancels the selected item and returns true, or returns false when nothing was selected.
    /// </summary>
    public bool release_seleted_item()
    {
        if (m_idxCurSelectedItem < 0)
            return false;
        cancel_item_action();
        return true;
    }

    /// <summary>
    /// A visible X on the entry means the item is already armed, so the press cancels it; otherwise
    /// all other modes are cleared and the item is armed.
    /// </summary>
    public void on_btn_use_item(ScrollViewItem _item)
    {
        if (!_item)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        if (_item.transform.Find("btnItem/imgIcon/imgX").gameObject.activeSelf)
            cancel_item_action();
        else
        {
            clear_selected();
            execute_item_action(_item);
        }
    }

    /// <summary>
    /// Clears the selection after an item has been used and redraws the book.
    /// </summary>
    void finish_use_item()
    {
        m_idxCurSelectedItem = -1;
        refresh_item_ui();
    }

    void cancel_item_action()
    {
        m_idxCurSelectedItem = -1;
        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        refresh_item_ui();
    }

    /// <summary>
    /// Arms the item only if at least one is owned. The selection index is set first, then the
    /// touch mode and start message are chosen by ID, and bomb items also start the launcher
    /// coroutine. An ID with no matching case still records the selection.
    /// </summary>
    void execute_item_action(ScrollViewItem item)
    {
        if (null == item)
            return;

        ItemUserData ud = DataManager.instance().m_userData.get_item_user_data(s_itemList[item.m_index], "InGame", false);
        if (ud == null || ud.cnt <= 0)
            return;

        m_idxCurSelectedItem = item.m_index;

        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(ud.id, "InGame");
        if (itemInfo.id <= 0)
            return;

        string strPicName = string.Empty;
        switch (itemInfo.id)
        {
            case ItemInfoLoader.ITEM_ID.ADD_GOLD:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_ADD_GOLD);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_add_gold_start"));
                break;
            case ItemInfoLoader.ITEM_ID.ADD_LIFE:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_ADD_LIFE);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_add_life_start"));
                break;
            case ItemInfoLoader.ITEM_ID.FREEZE:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_FREEZE);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_freeze_start"));
                break;
            case ItemInfoLoader.ITEM_ID.BIG_BOMB:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_BIG_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_big_bomb_start"));
                strPicName = "big_bomb_launcher";
                break;
            case ItemInfoLoader.ITEM_ID.SUPER_BOMB:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SUPER_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_super_bomb_start"));
                strPicName = "super_bomb_launcher";
                break;
            case ItemInfoLoader.ITEM_ID.MEGA_BOMB:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_MEGA_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_mega_bomb_start"));
                strPicName = "mega_bomb_launcher";
                break;
            case ItemInfoLoader.ITEM_ID.SMALL_BOMB:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SMALL_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_big_bomb_start"));
                strPicName = "small_bomb_launcher";
                break;
        }

        if (false == strPicName.Equals(string.Empty))
            StartCoroutine(co_show_item_launcher(strPicName));

        refresh_item_ui();
    }

    IEnumerator co_show_item_launcher(string strPicName)
    {
        yield break;
    }

    /// <summary>
    /// Animates a life gain. The heart pulses 10 times by +0.3 scale over 0.2 s each while the
    /// label counts up by one every 0.1 s. For 3 it shows life+1, +2 and +3, only then raises
    /// m_curGameLife by 3, and finally waits 2 s.
    /// </summary>
    public IEnumerator co_add_life_with_item(int nAddCount)
    {
        RawImage imgHeart = GameObject.Find("Canvas/Menu_Root/dlgTop/Life_Star/Raw_Icon").GetComponent<RawImage>();
        if (null == imgHeart)
            yield break;

        imgHeart.transform.DOScale(0.3f, 0.2f).SetLoops(10, LoopType.Yoyo).SetRelative(true);

        int nCnt = 0;
        Text txtValue = GameObject.Find("Canvas/Menu_Root/dlgTop/Life_Star/Text_Value").GetComponent<Text>();
        while (true)
        {
            ++nCnt;
            yield return new WaitForSeconds(0.1f);
            txtValue.text = string.Format("{0}", m_logic.m_curGameLife + nCnt);

            if (nCnt >= nAddCount)
                break;
        }
        m_logic.m_curGameLife += nAddCount;

        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// Updates the life, wave and popup text; when life is 0 or less, only the life label is
    /// updated. When m_mode is empty the wave label is clamped, so wave 11 of 10 shows 10/10. Other
    /// modes show only the current wave number.
    /// </summary>
    void refresh_ui()
    {
        if (null != m_stageLife)
            m_stageLife.text = string.Format("{0}", m_logic.m_curGameLife);

        if (m_logic.m_curGameLife <= 0)
            return;
        if (Globals.instance().m_mode == ObscuredString.Empty)
        {
            int count = Mathf.Min(m_logic.m_idCurWave, m_logic.m_waveCount);
            if (null != m_waveCount)
                m_waveCount.text = string.Format("{0}/{1}", count, m_logic.m_waveCount);
        }
        else
        {
            if (null != m_waveCount)
                m_waveCount.text = string.Format("{0}", m_logic.m_idCurWave);
        }

        // Lets the open popup refresh its own text, and popups without refresh_ui are simply
        // skipped.
        if(m_curPopup != null)
            m_curPopup.SendMessage("refresh_ui", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Opens the named child of the popup canvas and returns it, or returns null if no such child
    /// exists. Reopening the current popup returns it without animating, and with single set, other
    /// popups close first. Skill UI touch stays disabled until hide_popup. The popup grows from 0.1
    /// to full size over 0.25 s with an OutBack overshoot.
    /// </summary>
    public Transform show_popup(string popupName, bool single, bool enableMove = false, bool popupX = true)
    {
        Transform popup = m_canvasPopup.transform.Find(popupName);
        if (null == popup)
            return null;
        // A current popup that was hidden elsewhere is forgotten, so the same name can be opened
        // again.
        if (m_curPopup && !m_curPopup.isActiveAndEnabled)
            m_curPopup = null;
        if (m_curPopup == popup.GetComponent<PopupBase>())
            return popup;
        if (m_curPopup && single)
            PopupManager.instance().on_close_all_popup();
        m_logic.enable_ui_touch_for_skill(false);

        m_curPopup = popup.GetComponent<PopupBase>();
        PopupManager.instance().on_add_popup(popup.gameObject);

        popup.localScale = new Vector3(0.1f, 0.1f);
        popup.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);

        // With popupX false, the X button keeps its current visibility. enableMove lets the
        // PinchMove on the X button drag the popup; otherwise PinchMove is disabled and detached.
        if (popupX)
            m_btnPopupX.gameObject.SetActive(true);
        PinchMove pinchMove = m_btnPopupX.transform.GetComponent<PinchMove>();
        if (enableMove)
        {
            pinchMove.enabled = true;
            pinchMove.m_popup = popup;
        }
        else
        {
            pinchMove.enabled = false;
            pinchMove.m_popup = null;
        }

        return popup;
    }

    /// <summary>
    /// Forgets the current popup, hides the X and re-enables skill UI touch. On escape it also
    /// hides the tower's imgArea and cancels the armed mode, except when hero 2's active skill is
    /// waiting for a target.
    /// </summary>
    public void hide_popup(bool _esc = false)
    {
        m_curPopup = null;
        if (_esc)
        {
            if (null != m_logic.m_curTower)
                m_logic.m_curTower.transform.Find("imgArea").gameObject.SetActive(false);
            m_logic.m_curTower = null;
            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE)
                m_logic.on_touch_cancel();
        }
        m_btnPopupX.gameObject.SetActive(false);
        m_logic.enable_ui_touch_for_skill(true);
    }
}
