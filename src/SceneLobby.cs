/*
 * Runs the lobby scene. Awake scales the canvases to the screen's aspect ratio and fixes the
 * render height at 720. The Start coroutine binds the currency labels into Globals, restores
 * purchases, shows the rating and update popups one after the other, then grants stage-unlocked
 * mercenaries once. update_ui refreshes the infinity button, trophy and free-chest timers, and
 * starts co_update_ui, which uses server time to flag first-week and daily rewards. Update spawns
 * click effects, routes the Escape key, enables the free-chest button and schedules ad requests
 * through Invoke, guarded by two flags. The button handlers open chests, popups and Google Play
 * Games services.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using DG.Tweening;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

using System.Security.Cryptography;

using Spine.Unity;

using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using Facebook.Unity;

public class SceneLobby : MonoBehaviour
{// Singleton
    /// <summary>
    /// Returns null until Awake has run and after OnDestroy.
    /// </summary>
    public static SceneLobby instance() { return s_instance; }
    private static SceneLobby s_instance = null;

    public TextMeshProUGUI m_txtCurGem;
    public TextMeshProUGUI m_txtCurGold;
    public TextMeshProUGUI m_txtCurStar;
    public Text m_txtCurTrophy;
    public Button m_btnTrophy;
    public SkeletonGraphic m_spineTrophy;

    public RectTransform m_canvasMap;

    public MenuMission m_menuMission;
    public PopupManager m_popupManager;
    public PopupMapSelect m_popupMapSelect;
    public PopupInfinity m_popupInfinity;
    public PopupStarRating m_popupStarRating;
    public PopupQuit m_popupQuit;

    public Canvas[] m_canvasAreaRoots;
    public Transform m_menuOption;
    public Transform m_menuUpgrade;
    public Transform m_menuHeroRoom;
    public Transform m_menuBook;
    public Transform m_menuQuest;
    public Transform m_menuShop;
    public Transform m_menuFreeChest;

    public Button m_btnInfinity;
    public Button m_btnInfinityTooltip;
    public GameObject m_infinityEffect;
    public Button m_btnFreeChest;
    public TextMeshProUGUI m_txtFreeChestTime;
    public TextMeshProUGUI m_txtFreeChestTime2;
    public GameObject m_cover;

    [HideInInspector]
    public int m_screenNH = 720;
    [HideInInspector]
    public EventPeriodTime m_freeChestTime = null;
    [HideInInspector]
    public EventPeriodTime m_freeBombTime = null;
    [HideInInspector]
    public ObscuredInt m_silverChestCount;

    [HideInInspector]
    public int m_screenMode;

    bool m_skipRequestRewardVideo = false;
    bool m_isAdsLoading = false;

    void Awake()
    {
        s_instance = this;

        Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Integer math gives the screen height scaled to a 1280-unit width. At 1920x1080 this is
        // 720, so MatchWidthOrHeight and mode 1 are used. At 2400x1080 it is 576, which is below
        // 720, so the wider screen gets Expand and mode 0.
        int _newScreenHeight = 1280 * Screen.height / Screen.width;
        m_screenNH = _newScreenHeight;
        if (_newScreenHeight < 720)
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            m_screenMode = 0;
        }
        else
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            m_screenMode = 1;
        }

        // Keeps the aspect ratio at a height of 720. For example, 720*2400/1080 = 1600 gives
        // 1600x720, and the map canvas is sized to match.
        int _newScreenWidth = 720 * Screen.width / Screen.height;
        Screen.SetResolution(_newScreenWidth, 720, true);

        m_canvasMap.sizeDelta = new Vector2((float)_newScreenWidth, 720.0f);

        DataManager dataManager = DataManager.instance();

        FacebookManager fbManager = FacebookManager.instance();
    }

    IEnumerator Start()
    {
        GoogleAdMob admobManager = GoogleAdMob.instance();

        int dragThreshold = EventSystem.current.pixelDragThreshold;
        // Half a centimetre in pixels (dpi/2.54 per cm). At 320 dpi that is 62 pixels, and the
        // larger of this and the existing threshold is kept. When Screen.dpi reports 0, the
        // existing value stays.
        EventSystem.current.pixelDragThreshold = Mathf.Max(dragThreshold, (int)(0.5f * Screen.dpi / 2.54f));

        Globals.instance().m_txtCurGem = m_txtCurGem;
        Globals.instance().m_txtCurGold = m_txtCurGold;
        Globals.instance().m_txtCurStar = m_txtCurStar;
        Globals.instance().m_txtCurTrophy = m_txtCurTrophy;

        m_txtCurGem.text = Globals.instance().curGems.ToString("n0");
        m_txtCurGold.text = Globals.instance().curGold.ToString("n0");
        m_txtCurStar.text = Globals.instance().curStar.ToString("n0");

        Transform leftBottom = GameObject.Find("Canvas/LeftBottom").transform;
        leftBottom.localPosition += new Vector3(-38.0f, 0.0f);

        // Waits one frame before starting the purchase-related calls.
        yield return null;

        IapManager.instance();
        ItemInfoLoader.instance().set_iap_info();
        IapManager.instance().RestorePurchases();

        // The Android menu image is always shown and the iOS one hidden.
        leftBottom.Find("Image_MenuAndroid").gameObject.SetActive(true);
        leftBottom.Find("Image_MenuIOS").gameObject.SetActive(false);

        yield return new WaitForSeconds(0.25f);

        update_ui();

        yield return new WaitForSeconds(0.25f);

        m_popupStarRating.check_rating();
        // Each check may open a popup. Waiting until none is current keeps the rating popup and
        // the update popup from appearing together.
        while (PopupManager.instance().curPopup) { yield return null; }

        PopupUpdateApp.instance().check_update(null);
        while (PopupManager.instance().curPopup) { yield return null; }

        // The flag is set before the grants, so they run only while m_firstLobby is 0. Clearing
        // stages 10, 20 and 30 with at least one star gives mercenaries 2, 3 and 4, but only if
        // missing or at level 0.
        if (Globals.instance().m_firstLobby == 0)
        {
            Globals.instance().m_firstLobby = 1;
            if (Globals.instance().get_clear_state_star(10) > 0)
            {
                UnitUserData curUnitUserData = DataManager.instance().get_unit_user_data(2, "Mercenary", false);
                if (curUnitUserData == null || (int)curUnitUserData.gLv == 0)
                {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(2, "Mercenary", 0, 1));
                }
            }
            if (Globals.instance().get_clear_state_star(20) > 0)
            {
                UnitUserData curUnitUserData = DataManager.instance().get_unit_user_data(3, "Mercenary", false);
                if (curUnitUserData == null || (int)curUnitUserData.gLv == 0)
                {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(3, "Mercenary", 0, 1));
                }
            }
            if (Globals.instance().get_clear_state_star(30) > 0)
            {
                UnitUserData curUnitUserData = DataManager.instance().get_unit_user_data(4, "Mercenary", false);
                if (curUnitUserData == null || (int)curUnitUserData.gLv == 0)
                {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(4, "Mercenary", 0, 1));
                }
            }

            DataManager.instance().save_etc();
        }
    }

    public void update_ui(bool _reset = false)
    {
        if (_reset)
        {
            m_menuMission.init_mission();
            // Chapters cover five levels each. For example, level 12 gives 12/5 + 1 = chapter 3.
            m_menuMission.on_go_chapter((int)Globals.instance().m_level / 5 + 1);
        }

        // Infinity mode unlocks once stage 10 has at least one star. Otherwise the button is
        // greyed and its tooltip button shown.
        if (Globals.instance().get_clear_state_star(10) > 0)
        {
            m_btnInfinity.GetComponent<Image>().color = Color.white;
            m_btnInfinity.transform.Find("TMP_Title").GetComponent<TextMeshProUGUI>().color = new Color(1.0f, 0.945f, 21.0f / 32.0f);
            m_btnInfinityTooltip.gameObject.SetActive(false);
            m_infinityEffect.SetActive(true);
        }
        else
        {
            m_btnInfinity.GetComponent<Image>().color = Color.gray;
            m_btnInfinity.transform.Find("TMP_Title").GetComponent<TextMeshProUGUI>().color = new Color(3.0f / 4.0f, 3.0f / 4.0f, 3.0f / 4.0f);
            m_btnInfinityTooltip.gameObject.SetActive(true);
            m_infinityEffect.SetActive(false);
        }
               
        refresh_world_map();

        update_trophy();

        // Both timers are instantiated once and reused, but they are re-initialised with 600
        // seconds on every call.
        if(m_freeChestTime == null)
        {
            m_freeChestTime = BundleManager.instance().instantiate_resource<EventPeriodTime>("common", "eventTime", "/Prefabs/");
        }
        m_freeChestTime.init(600.0f, "FreeBox", m_txtFreeChestTime);
        m_freeChestTime.set_text2(m_txtFreeChestTime2);

        if (m_freeBombTime == null)
        {
            m_freeBombTime = BundleManager.instance().instantiate_resource<EventPeriodTime>("common", "eventTime", "/Prefabs/");
        }
        m_freeBombTime.init(600.0f, "FreeBomb", null);

        // Each call starts fresh coroutines, so repeated calls run several at once.
        StartCoroutine(co_check_chest());

        StartCoroutine(co_update_ui());
    }

    IEnumerator co_update_ui()
    {
        UnityWebRequest request = UnityWebRequest.Get("http://www.gameserver.example/gettime.php");
        yield return request.Send();

        string serverTime = string.Empty;
        if (request.isError)
        {
            Debug.Log(request.error);
            // On a network error the device's UTC time is used, in the same format as the server
            // reply.
            serverTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }
        else
        {
            serverTime = request.downloadHandler.text;
        }
        request.Dispose();

        System.DateTime curTime = System.DateTime.UtcNow;
        // TryParse overwrites curTime even when it fails, so it is reset to UtcNow.
        if (!System.DateTime.TryParse(serverTime, out curTime))
        {
            curTime = System.DateTime.UtcNow;
        }
        // The date as a yyyyMMdd integer, so a later day always compares greater.
        ObscuredInt curTimeS = int.Parse(curTime.ToString("yyyyMMdd"));

        ObscuredInt first7DaysTimeS = DataManager.instance().m_baseData.first7Time;
        // Flags the first-week reward when the stored day is earlier than today and fewer than 7
        // have been counted.
        if (first7DaysTimeS < curTimeS && DataManager.instance().m_baseData.first7 < 7)
        {
            Globals.instance().on_add_first7();
        }

        System.DateTime nextTime = curTime.AddDays(1.0f);
        ObscuredInt nextTimeS = int.Parse(nextTime.ToString("yyyyMMdd"));

        string dailyTime = string.Empty;
        if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_time"))
        {
            dailyTime = (string)DataManager.instance().m_userData.m_seure["daily_time"];
        }

        // On first run the daily anchor comes from base data, or from today if that is 0. It is
        // then saved so later sessions count from the same day.
        if (dailyTime == string.Empty)
        {
            if ((int)DataManager.instance().m_baseData.dailyTime == 0)
            {
                dailyTime = curTime.ToString("yyyyMMdd");
            }
            else
            {
                dailyTime = DataManager.instance().m_baseData.dailyTime.ToString();
            }

            DataManager.instance().m_userData.m_seure["daily_time"] = dailyTime;
            DataManager.instance().save_etc_data3(true);
        }

        // Needs an eight-digit yyyyMMdd string; the result is midnight of that day.
        System.DateTime m_dailyTime = new System.DateTime(
            int.Parse(dailyTime.Substring(0, 4)),
            int.Parse(dailyTime.Substring(4, 2)),
            int.Parse(dailyTime.Substring(6)));

        int m_dailyRewardCount = 0;
        // curTime carries a time of day, so truncating TotalDays gives whole elapsed days. For
        // example, 2 days 5 hours gives 2, and slots daily_reward_0 to _2 are checked. A future
        // anchor gives -1, so the loop does not run.
        System.TimeSpan diffTime = curTime - m_dailyTime;
        if (diffTime < System.TimeSpan.Zero)
        {
            m_dailyRewardCount = -1;
        }
        else
        {
            m_dailyRewardCount = (int)(diffTime.TotalDays);
        }

        // Stops at the first slot that is missing or "0" and flags one daily reward, even if
        // several are unclaimed.
        for (int i = 0; i <= m_dailyRewardCount; i++)
        {
            string strDailyReward = "0";
            if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
            {
                strDailyReward = (string)DataManager.instance().m_userData.m_seure["daily_reward_" + i];
            }

            if (strDailyReward == "0")
            {
                Globals.instance().on_add_daily();
                break;
            }
        }
    }

    IEnumerator co_check_chest()
    {
        yield return null;
    }

    void Update()
    {
        // Each active touch is forwarded in screen coordinates with its phase.
        foreach (Touch touch in Input.touches)
        {
            handle_touch(new _TouchEvent(touch.fingerId, new Vector3(touch.position.x, touch.position.y, 0), touch.phase));
        }

        // Escape first closes a showing interstitial ad, then the quit popup, then the top popup.
        // Only when none of these is open does it show the quit popup.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (GoogleAdMob.instance().showInterstitial)
            {
                GoogleAdMob.instance().DestoryInterstitial();
            }
            else if (m_popupQuit.isActiveAndEnabled)
            {
                m_popupQuit.on_close_popup();
            }
            else if (m_popupManager.is_show_popup())
            {
                m_popupManager.on_close_one_popup();
            }
            else
            {
                m_popupQuit.on_show_popup();
            }
        }

        // Skipped while PopupShop.m_isOpenFreeChest is set. The button becomes usable once the
        // timer reaches zero.
        if (m_btnFreeChest && m_freeChestTime && !PopupShop.m_isOpenFreeChest)
        {
            bool _enable = m_freeChestTime.get_left_time() <= 0.0f;
            m_btnFreeChest.interactable = _enable;
            m_btnFreeChest.GetComponent<Image>().color = _enable ? Color.white : Color.gray;

            // The flag stops Update from scheduling another request every frame before
            // cb_request_reward_vedio clears it.
            if (!m_skipRequestRewardVideo && !GoogleAdMob.instance().HasRequestRewardVideo)
            {
                m_skipRequestRewardVideo = true;
                Invoke("cb_request_reward_vedio", 0.0f);
            }
        }

        // m_isAdsLoading stays true until cb_check_ads runs. A retry waits 30 seconds after an ad
        // error and 3 seconds otherwise.
        if (!m_isAdsLoading && !GoogleAdMob.instance().HasRequestInterstitial)
        {
            m_isAdsLoading = true;

            if (GoogleAdMob.instance().HasError)
            {
                Invoke("cb_check_ads", 30.0f);
            }
            else
            {
                Invoke("cb_check_ads", 3.0f);
            }
        }
    }

    void cb_request_reward_vedio()
    {
        // Checked again at call time because the state may have changed since Update scheduled it.
        if (!GoogleAdMob.instance().HasRequestRewardVideo && !GoogleAdMob.instance().showRewardVideo)
        {
            GoogleAdMob.instance().RequestRewardBasedVideo();
        }

        m_skipRequestRewardVideo = false;
    }

    void cb_check_ads()
    {
        if (!GoogleAdMob.instance().HasRequestInterstitial && !GoogleAdMob.instance().showInterstitial)
        {
            GoogleAdMob.instance().RequestInterstitial();
        }

        m_isAdsLoading = false;
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    public void on_show_map_select_last()
    {
        // Closes the current top popup, loads the map-select popup for the given map, and pushes
        // it onto the popup stack.
        PopupManager.instance().on_close_one_popup(false);
        m_popupMapSelect.on_btn_show(Globals.instance().get_last_map_id());
        PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
    }

    public void on_show_map_selected(int _mapId)
    {
        PopupManager.instance().on_close_one_popup(false);
        m_popupMapSelect.on_btn_show(_mapId);
        PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
    }

    void on_popup_closed_ok()
    {
        // Quits only when the confirmed popup is the quit question.
        if (PopupOkCancel.instance().getName() == "popupAskQuit")
        {
            Application.Quit();
        }
    }

    void OnAuthenticateHandler(bool result, string errorMessage)
    {
        if (result)
        {
            Debug.Log("pgs logined~");

            LeaderboardScoreData myBestScore = new LeaderboardScoreData("LEADERBOARD_ID_PLACEHOLDER");
            // On sign-in, the player's stored leaderboard score is copied into the infinity high
            // score.
            Globals.instance().m_infinityHighScore = myBestScore.PlayerScore.value;
        }
        else
        {
            Debug.Log("pgs login failed! : " + errorMessage);
        }
    }

    public void on_btn_gpgs()
    {
        if (Social.Active.localUser.authenticated)
        {
            return;
        }

        // Returns early if already signed in. Otherwise it configures Play Games with saved games
        // enabled and makes it the active Social platform before authenticating.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        Social.localUser.Authenticate(OnAuthenticateHandler);
    }

    public void on_btn_google_achievement()
    {
        Social.ShowAchievementsUI();
    }

    public void on_btn_google_leaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void on_btn_more_game()
    {
        m_popupManager.on_show_popup_single("popupMoreGame");
    }

    public void on_btn_game_quit()
    {
        m_popupQuit.on_show_popup();
    }

    public void on_btn_infinity_mode()
    {
        m_popupInfinity.on_btn_show("infinity");
        PopupManager.instance().on_add_popup(m_popupInfinity.gameObject);
    }

    public void on_btn_trophy_chest()
    {
        m_popupManager.on_show_popup_single("popupOpenChest");

        int nGrade = -1;
        // Grade 4 for the first three opens (count 0 to 2), grade 5 for counts 3 to 5, and grade 6
        // after that.
        if (Globals.instance().curTrophyOpenCount < 3)
        {
            nGrade = 4;
        }
        else if (Globals.instance().curTrophyOpenCount < 6)
        {
            nGrade = 5;
        }
        else
        {
            nGrade = 6;
        }

        m_popupManager.curPopup.GetComponent<PopupOpenChest>().on_start(nGrade, (_rewards) =>
        {
            // Runs when the chest popup reports its rewards. Items are added and saved, then five
            // trophies are spent, the open count goes up and the trophy UI refreshes.
            DataManager.instance().m_userData.add_item(_rewards);
            DataManager.instance().save_etc();


            Globals.instance().curTrophy -= 5;
            ++Globals.instance().curTrophyOpenCount;

            update_trophy();
        });
    }

    public void on_btn_free_chest()
    {
        // The cover blocks further input until the chest flow ends.
        m_cover.SetActive(true);
        m_btnFreeChest.interactable = false;

        string strFreeChest = "0";
        if (DataManager.instance().m_userData.m_seure.ContainsKey("FreeChest"))
        {
            strFreeChest = (string)DataManager.instance().m_userData.m_seure["FreeChest"];
        }
        int nFreeChestCount = int.Parse(strFreeChest);
        // A stored "0", or no entry, sends the player through a reward video first. Any other
        // value opens a grade-0 chest directly.
        if(nFreeChestCount == 0)
        {
            StartCoroutine(co_show_reward_video_free_chest());
        }
        else
        {
            PopupManager.instance().on_add_popup("popupOpenChest");
            PopupOpenChest curPopup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
            if (curPopup)
            {
                curPopup.on_start(0, null);
            }
        }
    }

    IEnumerator co_show_reward_video_free_chest()
    {
        if (!GoogleAdMob.instance().HasRequestRewardVideo)
        {
            GoogleAdMob.instance().RequestRewardBasedVideo();
        }

        // Polls every frame until the video loads. A load error clears the cover, shows the
        // "ads_failed" message and ends without opening a chest.
        while (!GoogleAdMob.instance().IsLoadedRewardVideo)
        {
            yield return null;

            if (GoogleAdMob.instance().HasErrorRewardVideo)
            {
                m_cover.SetActive(false);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
                PopupShop.m_isOpenFreeChest = false;
                yield break;
            }
        }

        GoogleAdMob.instance().ShowRewardBasedVideo();

        // Waits until the video is no longer showing before checking whether a reward was earned.
        while (GoogleAdMob.instance().showRewardVideo)
        {
            yield return null;
        }

        m_cover.SetActive(false);
        // A finished video stores "1" and opens the grade-0 chest. Otherwise "0" is stored, and
        // both outcomes are saved.
        if (GoogleAdMob.instance().enableReward)
        {
            DataManager.instance().m_userData.m_seure["FreeChest"] = "1";
            DataManager.instance().save_etc_data3(true);

            PopupManager.instance().on_add_popup("popupOpenChest");
            PopupOpenChest curPopup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
            if (curPopup)
            {
                curPopup.on_start(0, null);
            }
        }
        else
        {
            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3(true);
        }

        // Cleared on every exit path so Update resumes managing the free-chest button.
        PopupShop.m_isOpenFreeChest = false;
        yield return null;
    }

    public void on_btn_tooltip_open_infinity(Transform _pos)
    {
        PopupManager.instance().on_add_popup("popupTooltip");
        PopupTooltip curPopup = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
        if (curPopup)
        {
            curPopup.set_key(LocalTextLoader.instance().get_string("open_infinity"), _pos.position, new Vector3(0.0f, 180.0f), true);
        }
    }

    public void on_btn_test()
    {
    }

    public void update_trophy()
    {
        // Shown as "N/5". Below five, the animation is cleared and the button disabled; at five or
        // more, the idle animation loops.
        m_txtCurTrophy.text = Globals.instance().curTrophy + "/5";

        if (Globals.instance().curTrophy < 5)
        {
            m_spineTrophy.AnimationState.ClearTrack(0);
            m_spineTrophy.Skeleton.SetToSetupPose();
            m_btnTrophy.interactable = false;
        }
        else
        {
            m_spineTrophy.AnimationState.SetAnimation(0, "idle", true);
            m_btnTrophy.interactable = true;
        }
    }

    void refresh_world_map()
    {
    }

    void handle_touch(_TouchEvent touchEvent)
    {
        // Converts at depth 1000 and then flattens z, so effects sit on the z=0 plane.
        touchEvent.pos = Camera.main.ScreenToWorldPoint(new Vector3(touchEvent.pos.x, touchEvent.pos.y, 1000.0f));
        touchEvent.pos.z = 0.0f;

        switch (touchEvent.touchPhase)
        {
            case TouchPhase.Began:
                // Each new touch takes a click effect from the pool at the touch point and hands
                // it back after 1 second.
                GameObject go = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
                go.transform.position = touchEvent.pos;
                go.SetActive(true);
                PrefabPool.instance().return_to_pool("EFF_Click", go, 1.0f);
                break;
            case TouchPhase.Stationary:
                break;
            case TouchPhase.Moved:
                break;
            case TouchPhase.Ended:
                break;
            default:
                break;
        }
    }
}
