/*
 * Drives the lobby store popup. It fills four scroll lists from the ItemInfoLoader tables: gems
 * sold through in-app purchase, plus gold, in-game items and heroes sold for gems. It also runs
 * chest purchases, a timed free chest and a free bomb followed by an interstitial ad. Each
 * activation rebuilds the lists across several frames, resets the daily silver-chest counter kept
 * in the user data, and a second later arms an item tutorial check that Update completes.
 * Purchases check the balance in Globals, deduct it, add rewards through DataManager, save, report
 * the spend to FacebookManager and redraw the affected list. Update keeps the free chest and free
 * bomb buttons in step with SceneLobby timers unless a static flag marks that reward as in
 * progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Spine.Unity;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;

using Facebook.Unity;

/// <summary>
/// Store popup component. Most public handlers are bound to buttons or to scroll rows whose
/// ScrollViewItem.m_index points back into a loader table.
/// </summary>
public class PopupShop : PopupBase {
    private static PopupShop s_instance = null;
    /// <summary>
    /// Awake stores the most recently awakened PopupShop, so instance() returns null until the
    /// popup object has been active at least once.
    /// </summary>
    void             Awake() { s_instance = this; }
    public static PopupShop instance()  { return s_instance; }
    void             Start() 
    {
        // Gives m_selectedItemInfo a default of the first InGameShop entry; the item row click
        // handler overwrites it before each purchase.
        m_selectedItemInfo = ItemInfoLoader.instance().m_items["InGameShop"][0];
    }

    public TextMeshProUGUI m_txtFreeChestTime;
    public Button          m_btnFreeChest;
    public GameObject      m_freeChestCover;
    /// <summary>
    /// Static, so shared by every PopupShop. While true, Update stops resetting the free chest
    /// button and cover from the SceneLobby timer.
    /// </summary>
    public static bool     m_isOpenFreeChest = false;

    /// <summary>
    /// refresh_item_list re-points these three fields to the controls inside the free (nSale 0)
    /// item row, so Update drives whichever row was built last.
    /// </summary>
    public Button          m_btnFreeBomb;
    public GameObject      m_freeBombCover;
    public GameObject      m_freeBombTimeBG;
    /// <summary>
    /// Static in-progress flag for the free bomb. on_btn_free_bomb sets it; the ad coroutine clears
    /// it when it ends or fails, and OnDisable clears it as well.
    /// </summary>
    public static bool     m_isOpenFreeBomb = false;

    /// <summary>
    /// Silver chest widgets, refreshed in co_on_enable and after each silver purchase from
    /// SceneLobby.m_silverChestCount.
    /// </summary>
    public TextMeshProUGUI m_txtSilverChestLimit;
    public Button          m_btnSilverChest;
    public TextMeshProUGUI m_txtSilverChestPrice;
    public GameObject      m_silverChestCover;

    // NOTE 최초 등장시 스크롤뷰가 조금 밀린 상태에서 등장하는 현상이 있어 강제로 위치 설정
    public ScrollRect m_scrollRectChest;

    /// <summary>
    /// Each of these lists is filled by a refresh_* method, which sets m_noOfItems and calls
    /// initialize_list before it touches rows through the m_scrollContent children.
    /// </summary>
    public DynamicScrollView m_gemList;
    public DynamicScrollView m_goldList;
    public DynamicScrollView m_itemList;
    public DynamicScrollView m_heroList;

    /// <summary>
    /// Setting isOn on m_tglViewGold or m_tglViewGem is how the low-balance prompts and the go_shop
    /// helpers switch to the gold or gem tab.
    /// </summary>
    public Toggle  m_tglViewChest;
    public Toggle  m_tglViewGem;
    public Toggle  m_tglViewGold;
    /// <summary>
    /// Anchor for the tutorial pointer that Update shows when the item tutorial advances to 3.
    /// </summary>
    public Toggle  m_toggleInGame;
    /// <summary>
    /// Hero detail panel, shown by on_btn_show_hero_info and filled by update_hero and
    /// update_hero_info.
    /// </summary>
    public GameObject m_heroInfo;

    public RawImage m_rawAvatarBG;
    public SkeletonGraphic m_avatar;
    public SkeletonGraphic m_shadow;

    public Text     m_name;
    public Text     m_description;
    public TextMeshProUGUI m_hp;
    public Slider   m_sliderHP;
    public TextMeshProUGUI m_attack;
    public Slider   m_sliderAttack;
    public GameObject m_bow;
    public TextMeshProUGUI m_attackBow;
    public Slider   m_sliderBow;
    public TextMeshProUGUI m_defence;
    public Slider   m_sliderDefence;
    public TextMeshProUGUI m_magicDefence;
    public Slider   m_sliderMagicDefence;
    public TextMeshProUGUI m_mobility;
    public Slider   m_sliderMobility;

    public RawImage m_skillIcon1;
    public Text     m_skillName1;
    public Text     m_skillDesc1;
    public Text     m_skillType1;
    public Text     m_skillOpen1;

    public RawImage m_skillIcon2;
    public Text     m_skillName2;
    public Text     m_skillDesc2;
    public Text     m_skillType2;
    public Text     m_skillOpen2;

    public RawImage m_skillIcon3;
    public Text     m_skillName3;
    public Text     m_skillDesc3;
    public Text     m_skillType3;
    public Text     m_skillOpen3;

    /// <summary>
    /// Animation names of the hero shown in the panel, excluding idle, death and revive.
    /// update_hero refills it and on_btn_hero_clicked picks from it at random.
    /// </summary>
    private List<string> m_listHeroMotion = new List<string>();

    /// <summary>
    /// Silver chest gold price, indexed by how many silver chests were opened today. Indexes 0 to 2
    /// are used for purchases; index 3 is read only to label the price once the daily limit of 3 is
    /// reached. ObscuredInt comes from the anti-cheat library.
    /// </summary>
    private static ObscuredInt[] s_silverChestPrice = { 1000, 2000, 3000, 3000 };
    /// <summary>
    /// Gem prices: index 0 for the gold chest, index 1 for the ghost chest.
    /// </summary>
    private static ObscuredInt[] s_chestPrice = { 600, 1300 };

    /// <summary>
    /// Shop entry chosen by the last item row click. cb_ask_buy_item reads its price, its target
    /// item (fValue) and its quantity (fValue2).
    /// </summary>
    private _ItemInfo m_selectedItemInfo;

    /// <summary>
    /// Table index of the gem row clicked last, read by on_iap_success; -1 until a gem row is
    /// clicked.
    /// </summary>
    private int m_idxCurSelectedGem = -1;

    /// <summary>
    /// While true, Update polls the tuto_get_item pref. It is armed one second after the popup
    /// opens and disarmed when that tutorial moves on or the popup closes.
    /// </summary>
    private bool m_checkGetItem;
    
    /// <summary>
    /// Yields a frame after each list rebuild, so the popup's first frames are not spent building
    /// all four lists at once.
    /// </summary>
    IEnumerator co_on_enable() {
        TutorialProc.instance().hide();
        yield return null;
        refresh_gem_list();
        yield return null;
        refresh_gold_list();
        yield return null;

        // Passing true makes refresh_item_list scroll to the start instead of restoring the
        // previous position.
        refresh_item_list(true);
        yield return null;
        refresh_hero_list();
        yield return null;

        // 2018.7.17 언어별 표기 수정
        Transform root = transform.Find("Root/Scroll_Gem/Withdrawal");
        if (root)
        {
            // The Withdrawal node under the gem scroll is shown only when selectedLanguage equals
            // 23.
            root.gameObject.SetActive(Globals.instance().selectedLanguage == 23);
        }
        yield return null;

        // Snaps the chest scroll to its left edge on every opening.
        m_scrollRectChest.horizontalNormalizedPosition = 0.0f;

        // silverCount is stored as a string in m_seure; a missing key counts as zero opens.
        // int.Parse turns it into SceneLobby's counter.
        ObscuredString silverChestCount = "0";
        if (DataManager.instance().m_userData.m_seure.ContainsKey("silverCount"))
            silverChestCount = DataManager.instance().m_userData.m_seure["silverCount"];
        SceneLobby.instance().m_silverChestCount = int.Parse(silverChestCount);

        // Daily reset uses local time. silverTime holds the date as yyyyMMdd, and when it differs
        // from today's string the count returns to 0 and both keys are saved.
        DateTime curTime = DateTime.Now;
        string strSilverTime = string.Empty;
        if (DataManager.instance().m_userData.m_seure.ContainsKey("silverTime"))
            strSilverTime = DataManager.instance().m_userData.m_seure["silverTime"];
        if (strSilverTime != curTime.ToString("yyyyMMdd"))
        {
            DataManager.instance().m_userData.m_seure["silverTime"] = curTime.ToString("yyyyMMdd");
            DataManager.instance().m_userData.m_seure["silverCount"] = "0";
            DataManager.instance().save_etc_data3(true);
            SceneLobby.instance().m_silverChestCount = 0;
        }

        // The label shows the count against the fixed limit of 3. The button is enabled and the
        // cover hidden only below 3. The price comes from s_silverChestPrice at the current count,
        // e.g. count 1 shows 2000 with digit grouping from the current culture.
        m_txtSilverChestLimit.text = string.Format(LocalTextLoader.instance().get_string("chest_limit"),
                                                    SceneLobby.instance().m_silverChestCount, 3);
        m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
        m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
        m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");

        yield return new WaitForSeconds(1f);
        // Arms the tutorial check only for players whose tuto_get_item is below 3; a missing pref
        // reads as 0.
        m_checkGetItem = (PlayerPrefs.GetInt("tuto_get_item") < 3);
    }

    void OnEnable() 
    {        
        // Runs the whole setup again on every activation, so the lists, the daily counter and the
        // tutorial check are rebuilt each time the store opens.
        StartCoroutine(co_on_enable());
    }

    void OnDisable()
    {
        // Disarms the tutorial check so a pref change cannot trigger the pointer while the popup
        // is hidden.
        m_checkGetItem = false;
        // Closing stops co_show_ads_free_bomb; the timer gives the button back.
        m_isOpenFreeBomb = false;
    }

    void Update()
    {

        // 2018.7.29 - 무료 가챠 카운트
        if (m_btnFreeChest 
        && SceneLobby.instance().m_freeChestTime
        && !m_isOpenFreeChest) {
            // The free chest button is clickable, and its cover hidden, only when get_left_time is
            // 0 or less. The timer and button references are tested first, so nothing happens
            // while either is missing.
            m_btnFreeChest.interactable = SceneLobby.instance().m_freeChestTime.get_left_time() <= 0.0f;
            m_freeChestCover.SetActive(SceneLobby.instance().m_freeChestTime.get_left_time() > 0.0f);
        }

        if (m_btnFreeBomb
        && SceneLobby.instance().m_freeBombTime
        && !m_isOpenFreeBomb) {
            // The free bomb works the same way as the chest, and also toggles the time background
            // so the countdown shows only while waiting.
            m_btnFreeBomb.interactable = SceneLobby.instance().m_freeBombTime.get_left_time() <= 0.0f;
            m_freeBombCover.SetActive(SceneLobby.instance().m_freeBombTime.get_left_time() > 0.0f);
            m_freeBombTimeBG.SetActive(SceneLobby.instance().m_freeBombTime.get_left_time() > 0.0f);
        }

        if (m_checkGetItem)
        {
            // Pref values 1 or 2 mean the player reached the shop during the item tutorial. If
            // another popup is on top, the return leaves the check armed so it retries next frame.
            if (PlayerPrefs.GetInt("tuto_get_item") == 1 ||
                PlayerPrefs.GetInt("tuto_get_item") == 2 )
            {
                if (PopupManager.instance().curPopup != gameObject)
                    return;
                
                m_checkGetItem = false;
                // Advancing to 3 before pointing keeps the pointer from being shown again on later
                // frames.
                PlayerPrefs.SetInt("tuto_get_item", 3);
                PlayerPrefs.Save();
                TutorialProc.instance().point2(m_toggleInGame.transform.position, TutorialProc.TUTO.PNT_GO_INVENTORY, false, false);
            }    
        }
    }

    public void on_btn_store() {
        gameObject.SetActive(true);
    }
    public void on_btn_close_store() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Takes a category index: 1 hands off to Globals.on_open_chest, 2 and 3 return without doing
    /// anything, and any other value refreshes the item list and switches to the in-game view.
    /// </summary>
    public void update_ui(int index)
    {
        // 보물상자
        if (index == 1)
        {    
            Globals.instance().on_open_chest();
            return;
        }

        // 투명번데기 + 영초석
        else if (index == 2 || index == 3)
        {
            return;
        }

        refresh_item_list();
        TutorialProc.instance().hide();

        Globals.instance().on_open_ingame();

        // For pref values 1 to 3, sets the item tutorial to 4 and looks for the row whose
        // InGameShop entry has fValue equal to tuto_get_item_id. With no match, the first child
        // and index 0 are used.
        if (PlayerPrefs.GetInt("tuto_get_item") > 0 &&
            PlayerPrefs.GetInt("tuto_get_item") < 4)
        {
            m_checkGetItem = false;
            PlayerPrefs.SetInt("tuto_get_item", 4);
            PlayerPrefs.Save();

            int itemId = PlayerPrefs.GetInt("tuto_get_item_id");

            int targetIndex = 0;
            Transform tutoItem;
            Transform scrollContent = m_itemList.m_scrollContent.transform;
            tutoItem = scrollContent.GetChild(0);
            // Child i matches InGameShop entry i because refresh_item_list builds exactly one row
            // per entry, in table order.
            for ( int i = 0; i < scrollContent.childCount; ++i ) 
            {
                ScrollViewItem refItem = scrollContent.GetChild(i).GetComponent<ScrollViewItem>();
                if ( null == refItem )
                    continue;

                if (ItemInfoLoader.instance().m_items["InGameShop"][i].fValue == itemId)
                {
                    tutoItem = refItem.transform;
                    targetIndex = i;
                    break;
                }
            }
            // Converts the row index into a normalized scroll position, e.g. row 2 of 5 children
            // gives 2 / 4 = 0.5.
            StartCoroutine(co_tutorial_have_count(targetIndex / (float) (scrollContent.childCount-1), tutoItem));
        }
    }

    IEnumerator co_tutorial_have_count(float pos, Transform item)
    {
        // Scrolls first and waits half a second so the row has settled before the pointer targets
        // its Image_HaveCount child. The pointer is skipped if the row no longer exists.
        m_itemList.set_position(pos);
        yield return new WaitForSeconds(0.5f);
        if (item)
            TutorialProc.instance().point2(item.Find("Image_HaveCount").position, TutorialProc.TUTO.PNT_SHOW_INVENTORY, false, false, 3f);
    }

	/// <summary>
	/// Static entry point that needs no shop reference. It pushes popupStore through PopupManager,
	/// then selects the gold tab on whichever popup became current.
	/// </summary>
	public static void on_btn_s_go_shop_gold()
	{
		PopupManager.instance().on_popnadd_popup("popupStore");
		GameObject curPopup = PopupManager.instance().curPopup;
		if ( curPopup ) 
		{
			PopupShop ref_popup = curPopup.GetComponent<PopupShop>() ;
            ref_popup.m_tglViewGold.isOn = true;
		}
	}

	/// <summary>
	/// Same as the gold helper, but selects the gem tab.
	/// </summary>
	public static void on_btn_s_go_shop_gems()
	{
		PopupManager.instance().on_popnadd_popup("popupStore");
		GameObject curPopup = PopupManager.instance().curPopup;
		if ( curPopup ) {
			PopupShop ref_popup = curPopup.GetComponent<PopupShop>() ;
            ref_popup.m_tglViewGem.isOn = true;
		}
	}

	/// <summary>
	/// Instance versions of the two static helpers, with identical steps.
	/// </summary>
	public void on_btn_go_shop_gold()
	{
		PopupManager.instance().on_popnadd_popup("popupStore");
		GameObject curPopup = PopupManager.instance().curPopup;
		if ( curPopup ) 
		{
			PopupShop ref_popup = curPopup.GetComponent<PopupShop>() ;
            ref_popup.m_tglViewGold.isOn = true;
		}
	}
	public void on_btn_go_shop_gem()
	{
		PopupManager.instance().on_popnadd_popup("popupStore");
		GameObject curPopup = PopupManager.instance().curPopup;
		if ( curPopup ) {
			PopupShop ref_popup = curPopup.GetComponent<PopupShop>() ;
            ref_popup.m_tglViewGem.isOn = true;
		}
	}

    /// <summary>
    /// Pushes popupChestInfo on top and passes it the localized text for _key, not the key itself.
    /// </summary>
    public void on_btn_chest_info(string _key)
    {
        PopupManager.instance().on_add_popup("popupChestInfo");
        GameObject curPopup = PopupManager.instance().curPopup;
        if ( curPopup )
        {
            PopupChestInfo chestInfo = curPopup.GetComponent<PopupChestInfo>();
            chestInfo.set_key(LocalTextLoader.instance().get_string(_key));
        }
    }
    
    public void on_btn_free_chest()
    {
        // Setting the shared flag and disabling the button first keeps Update from re-enabling the
        // button while SceneLobby handles the free chest.
        m_isOpenFreeChest = true;
        m_btnFreeChest.interactable = false;
        SceneLobby.instance().on_btn_free_chest();
    }

    public void on_btn_silver_chest()
    {
        // At the daily limit of 3 the click is ignored without any message.
        if (SceneLobby.instance().m_silverChestCount >= 3)
            return;
            
        // The price is read at click time and captured by the callback, so the amount deducted
        // matches the count when the player clicked. If gold is short, the prompt's confirm action
        // switches to the gold tab.
        ObscuredInt price = s_silverChestPrice[SceneLobby.instance().m_silverChestCount];
        if (price > Globals.instance().curGold)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_gold"), gameObject, true, "moreGold", () => {
                m_tglViewGold.isOn = true;
            });
            return;
        }

        // 실버 상자 오픈

        PopupManager.instance().on_add_popup("popupOpenChest");
        PopupOpenChest popupOpenChest = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
        if ( popupOpenChest ) {
            // Chest type 1 opens the chest popup. Gold is deducted and rewards are added only
            // inside this callback, which PopupOpenChest invokes with the reward list.
            popupOpenChest.on_start(1,  (List<ItemUserData> _rewards) => {
                // 골드 깎기
                Globals.instance().curGold -= price;

                // 보상 지급
                DataManager.instance().m_userData.add_item(_rewards);

                DataManager.instance().save_etc();

                // Increments today's count, stores it as a string under silverCount and saves,
                // then redraws the widgets. After the third open the price label reads
                // s_silverChestPrice[3] and the button locks.
                SceneLobby.instance().m_silverChestCount++;
                DataManager.instance().m_userData.m_seure["silverCount"] = SceneLobby.instance().m_silverChestCount.ToString();
                DataManager.instance().save_etc_data3(true);

                FacebookManager.instance().ReportSpentGolds("buy_silver_chest", price);

                m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");
                m_txtSilverChestLimit.text = string.Format(LocalTextLoader.instance().get_string("chest_limit"), 
                                                SceneLobby.instance().m_silverChestCount, 3);
                m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
                m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
            } );
        }
    }

    /// <summary>
    /// Same flow as the silver chest, but priced in gems at s_chestPrice[0], using chest type 2,
    /// with no daily limit and no counter.
    /// </summary>
    public void on_btn_gold_chest()
    {
            if (s_chestPrice[0] > Globals.instance().curGems)
            {               
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () => {
                    m_tglViewGem.isOn = true;
                });
                return;
            }
            PopupManager.instance().on_add_popup("popupOpenChest");
            PopupOpenChest popupOpenChest = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
            if ( popupOpenChest ) {
                popupOpenChest.on_start(2, (List<ItemUserData> _rewards) => {
                    // 젬 차감
                    Globals.instance().curGems -= s_chestPrice[0];

                    // 보상 지급
                    DataManager.instance().m_userData.add_item(_rewards);

                    DataManager.instance().save_etc();

                    FacebookManager.instance().ReportSpentCredits("gold_chest", s_chestPrice[0]);
                } );
            }
    }

    /// <summary>
    /// Ghost chest: the gem flow of the gold chest, using s_chestPrice[1] and chest type 3.
    /// </summary>
    public void on_btn_ghost_chest()
    {
            if (s_chestPrice[1] > Globals.instance().curGems)
            {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () => {
                    m_tglViewGem.isOn = true;
                });
                return;
            }
            PopupManager.instance().on_add_popup("popupOpenChest");
            PopupOpenChest popupOpenChest = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
            if ( popupOpenChest ) {
                popupOpenChest.on_start(3, (List<ItemUserData> _rewards) => {
                    // 젬 차감
                    Globals.instance().curGems -= s_chestPrice[1];

                    // 보상 지급
                    DataManager.instance().m_userData.add_item(_rewards);

                    DataManager.instance().save_etc();

                    FacebookManager.instance().ReportSpentCredits("ghost_chest", s_chestPrice[1]);
                } ) ;
            }
    }

    public void on_btn_free_bomb()
    {
        // Sets the shared flag and locks the button before starting the coroutine, so Update
        // cannot re-enable the button during the reward and the ad.
        m_isOpenFreeBomb = true;
        m_btnFreeBomb.interactable = false;
        StartCoroutine(co_show_ads_free_bomb());
    }

    /// <summary>
    /// Restarts the free bomb timer through on_save, then grants one InGame item 7 and saves, all
    /// before any ad is requested, so the reward does not depend on the ad. It then waits for the
    /// popupGetItem message to close before moving on to the ad.
    /// </summary>
    IEnumerator co_show_ads_free_bomb() {
        SceneLobby.instance().m_freeBombTime.on_save();
        DataManager.instance().m_userData.add_item(new ItemUserData(7, "InGame", 1, 0));
        DataManager.instance().save_etc_data1(true);

        refresh_item_list();
        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string("InGame.name7") + "\"\n" + LocalTextLoader.instance().get_string("get_item"), gameObject, false, "popupGetItem");
        while(PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupGetItem")
        {
            yield return null;
        }

        // Requests an interstitial only if none has been requested yet, then polls every frame
        // until it reports loaded.
        if (false == GoogleAdMob.instance().HasRequestInterstitial )
        {
            GoogleAdMob.instance().RequestInterstitial(true);
        }

        while ( false == GoogleAdMob.instance().IsLoadedInterstitial )
        {
            yield return null;
            // On a load error the player sees a ticker message and the flag clears; the item
            // already granted is kept.
            if ( GoogleAdMob.instance().HasError )
            {
                TickerMessage.instance().add_text( LocalTextLoader.instance().get_string("ads_failed") );
                m_isOpenFreeBomb = false;
                yield break;
            }
        }  

        // Waits while showInterstitial stays true, i.e. until the ad closes, then releases the
        // button to the timer by clearing the flag.
        GoogleAdMob.instance().ShowInterstitial();
        while ( GoogleAdMob.instance().showInterstitial )
        {
            yield return null;
        }

        Debug.Log("co_show_ads_free_bomb :" + GoogleAdMob.instance().HasCanceled);

        m_isOpenFreeBomb = false;
    }

    /// <summary>
    /// Reads the InGameShop entry through the row's m_index and checks the gem balance against its
    /// nSale. If gems are short, the prompt switches to the gem tab.
    /// </summary>
    public void on_btn_shop_item_list(Component caller) {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if ( null == item )
            return;

        m_selectedItemInfo = ItemInfoLoader.instance().m_items["InGameShop"][item.m_index];        
        if (Globals.instance().curGems < m_selectedItemInfo.nSale)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () => {
                m_tglViewGem.isOn = true;
            });
            return;
        }
        // fValue is a 1-based index into the InGame table, e.g. fValue 3 maps to InGame[2].
        _ItemInfo info = ItemInfoLoader.instance().m_items["InGame"][(int)m_selectedItemInfo.fValue-1];

        
        SoundPool.instance().play_sound("ui_memu_click2");

        // The purchase is applied immediately, with no confirmation step. The popup that follows
        // names the item and the row's quantity.
        cb_ask_buy_item();
        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string(info.type+".name"+info.id) + "x" + item.m_count + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupItemBuy");
    }

    /// <summary>
    /// Deducts nSale gems, adds fValue2 units of the mapped InGame item, saves, and reports the
    /// spend under type_id. It then rebuilds the item list at its current scroll position. It
    /// depends on m_selectedItemInfo having been set by the click handler.
    /// </summary>
    void cb_ask_buy_item() {
        _ItemInfo info = ItemInfoLoader.instance().m_items["InGame"][(int)m_selectedItemInfo.fValue - 1 ];
        
        // 젬 차감
        Globals.instance().curGems -= m_selectedItemInfo.nSale;

        // 아이템 추가
        DataManager.instance().m_userData.add_item(info.id, info.type, (int)m_selectedItemInfo.fValue2);        
        DataManager.instance().save_etc();
        FacebookManager.instance().ReportSpentCredits( m_selectedItemInfo.type + "_" + m_selectedItemInfo.id, m_selectedItemInfo.nSale);

        // UI 업데이트
        refresh_item_list();

        // Analytics
        Analytics.CustomEvent( "BuyItem", new Dictionary<string, object>
        {
            { "name", m_selectedItemInfo.strName }
        } );
    }

    public void on_btn_shop_gold_list(Component caller) {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if ( null == item )
            return;

        int index = item.m_index;
        _ItemInfo _item = ItemInfoLoader.instance().m_items["Gold"][index];
        // Rows whose entry id is 0 or below are ignored.
        if ( _item.id <= 0 )
            return;
        
        if (Globals.instance().curGems < _item.nSale)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () => {
                m_tglViewGem.isOn = true;
            });
            return;
        }

        Analytics.CustomEvent( "BuyGold", new Dictionary<string, object>
        {
            { "amount", _item.fValue+_item.fValue2 }
        } );

        ObscuredInt cost = _item.nSale;
        // Gold granted is the base fValue plus the bonus fValue2, e.g. 1000 + 200 = 1200 gold for
        // nSale gems. The analytics event logs the same sum.
        ObscuredInt incGold = (int)(_item.fValue + _item.fValue2);

        // 젬 차감
        Globals.instance().curGems -= cost;

        // 골드 증가
        Globals.instance().curGold += incGold;

        FacebookManager.instance().ReportSpentCredits(_item.type + "_" + _item.id, _item.nSale);
        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string(_item.type+".name"+_item.id) + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGoldBuy");
    }

    /// <summary>
    /// Stores the row's table index, then starts the in-app purchase unless the entry id is 0.
    /// </summary>
    public void on_btn_shop_gem_list(Component caller) {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if ( null == item )
            return;

        m_idxCurSelectedGem = item.m_index;
        
        _ItemInfo _item = ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem];
        if ( _item.id == 0 )
            return;

        on_iap_success();
    }

    /// <summary>
    /// Starts a consumable store purchase for the entry's pid through IapManager. Entries without a
    /// pid do nothing, and no gems are credited in this method.
    /// </summary>
    void on_iap_success() {
        _ItemInfo _item = ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem];

        if (_item.dicStat.ContainsKey("pid")) IapManager.instance().BuyConsumable(_item.dicStat["pid"]);
    }



    public void on_btn_shop_hero_list(Component caller) {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if ( null == item )
            return;

        int index = item.m_index;
        _ItemInfo shopItem = ItemInfoLoader.instance().m_items["HeroShop"][index];
        // The HeroShop entry's fValue is a 1-based index into the Hero table. The hero granted
        // later is heroTable + 1, which is that same value.
        int heroTable = (int)shopItem.fValue - 1;
        _ItemInfo _item = ItemInfoLoader.instance().m_items["Hero"][heroTable];
        
        if ( _item.id == 0 )
            return;

        if (Globals.instance().curGems < shopItem.nSale)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () => {
                m_tglViewGem.isOn = true;
            });
            return;
        }

            // Two BuyHero events bracket the purchase: the first logs the gem balance before the
            // deduction, the last logs it after.
            Analytics.CustomEvent( "BuyHero", new Dictionary<string, object>
            {
                { "begin", _item.id},
                { "gems", Globals.instance().curGems}
            });

            ObscuredInt cost = (int)shopItem.fValue;

            // 젬 차감
            Globals.instance().curGems -= shopItem.nSale;

            // 캐릭터 지급
            DataManager.instance().m_userData.add_item(new ItemUserData(heroTable + 1, "Hero", 1, 0));        
            DataManager.instance().save_etc();

            FacebookManager.instance().ReportSpentCredits(_item.type + "_" + _item.id, shopItem.nSale);

            Analytics.CustomEvent( "BuyHero", new Dictionary<string, object>
            {
                { "buy", _item.id}
            });

            // Rebuilding the hero list hides the Buy node on the row just bought.
            refresh_hero_list();
            PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string("hero"+_item.id+".name") + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupHeroBuy");

            Analytics.CustomEvent( "BuyHero", new Dictionary<string, object>
            {
                { "end", _item.id},
                { "gems", Globals.instance().curGems}
            });
    }

    /// <summary>
    /// refresh_hero_list renames each row GameObject to the hero id, so the name parses back into
    /// the index used for asset and text keys.
    /// </summary>
    public void on_btn_show_hero_info(GameObject _hero) {
        int index = int.Parse(_hero.name);

        on_show_child(m_heroInfo);

        update_hero(index);
        update_hero_info(index);
    }

    /// <summary>
    /// Plays one random motion once, then queues idle to loop after it on track 0. Random.Range
    /// with int arguments excludes the upper bound.
    /// </summary>
    public void on_btn_hero_clicked() {
        int randi = UnityEngine.Random.Range(0, m_listHeroMotion.Count);
        m_avatar.AnimationState.SetAnimation(0, m_listHeroMotion[randi], false);
        m_avatar.AnimationState.AddAnimation(0, "idle", true, 0f);
        
    }

    /// <summary>
    /// Builds one row per entry whose isOpen is true: openCount counts entries with isOpen false
    /// and is subtracted from the total.
    /// </summary>
    void refresh_gem_list( int _position = 0) {
        if ( null == m_gemList )
            return;

        int openCount = 0;
        for (int i = 0 ; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++) {
            if ( false == ItemInfoLoader.instance().m_items["Gem"][i].isOpen ) {
                openCount++;
            }
        }
        // Rows are filled consecutively while m_index keeps the table index. For example, entries
        // [open, closed, open] produce rows 0 and 1 with m_index 0 and 2.
        m_gemList.m_noOfItems = ItemInfoLoader.instance().m_items["Gem"].Count - openCount;
        m_gemList.initialize_list(true);

        int idxOpen = -1;
        Transform scrollContent = m_gemList.m_scrollContent.transform;
        for ( int i = 0 ; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++ ) {
            _ItemInfo _item = ItemInfoLoader.instance().m_items["Gem"][i];
            if ( false == _item.isOpen )
                continue;
            ++idxOpen;
            ScrollViewItem refItem = scrollContent.GetChild(idxOpen).GetComponent<ScrollViewItem>();

            if ( null == refItem )
                continue;

            refItem.m_index = i;
            RawImage rawImage = refItem.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
            if ( null != rawImage)
            {
                rawImage.texture = BundleManager.instance().load_resource<Texture>("image", _item.strPicFile, "/03_Item/");
                rawImage.SetNativeSize();
            }

            TextMeshProUGUI tmpName = refItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.text = LocalTextLoader.instance().get_string(_item.type + ".name" + _item.id);
            }

            Text textDesc = refItem.transform.Find("Text_Desc").GetComponent<Text>();
            if ( null != textDesc)
            {
                // With a bonus (fValue2 > 0), the description uses the Gem3 format with the total,
                // the base amount and highlighted bonus text; otherwise it uses Gem1 with the base
                // only. For example, fValue 100 and fValue2 20 give a total of 120.
                if ((float)_item.fValue2 > 0.0f)
                {
                    string emphasis = "<color=#00E1FF>" + string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), _item.fValue2) + "</color>";
                    textDesc.text = string.Format(LocalTextLoader.instance().get_string("Gem3"), (float)_item.fValue + (float)_item.fValue2, _item.fValue, emphasis, string.Empty);
                }
                else
                {
                    textDesc.text = string.Format(LocalTextLoader.instance().get_string("Gem1"), _item.fValue);
                }
            }

            Transform bonus = refItem.transform.Find("Raw_Bonus");
            if (bonus )
            {
                if ((float)_item.fValue2 > 0.0f)
                {
                    bonus.gameObject.SetActive(true);
                    TextMeshProUGUI tmpValue = bonus.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tmpValue.text = string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), _item.fValue2);
                    RawImage eff = bonus.Find("Raw_Eff").GetComponent<RawImage>();
                    // The row is reused on every refresh: its fade loop is started afresh.
                    eff.DOKill();
                    eff.DOFade(0f, 0.375f).SetLoops(-1, LoopType.Yoyo);
                }
                else {
                    bonus.gameObject.SetActive(false);
                }
            }

            Transform sale = refItem.transform.Find("Raw_Sale");
            if (sale )
            {
                // The sale badge appears when nSale differs from nPrice, and the rate is truncated
                // to an int. For example, nSale 750 against nPrice 1000 gives (1 - 0.75) * 100 =
                // 25.
                if (_item.nSale != _item.nPrice)
                {
                    sale.gameObject.SetActive(true);
                    
                    float saleRate = (1f - (float)_item.nSale/(float)_item.nPrice) * 100f;

                    TextMeshProUGUI tmpValue = sale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tmpValue.text = string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)saleRate);
                }
                else {
                    sale.gameObject.SetActive(false);
                }
            }

            Transform buy = refItem.transform.Find("Buy");
            Transform buyF = refItem.transform.Find("Buy_F");

            // Gem rows always show Buy_F and hide Buy.
            buy.gameObject.SetActive(false);
            buyF.gameObject.SetActive(true);

            tmpName = buyF.Find("Button_Buy/TMP_Buy").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.text = LocalTextLoader.instance().get_string("ui_buy");
            }

            tmpName = refItem.transform.Find("Image_PriceBG/Text").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                // The price label shows the store's localized price for the pid, and is left
                // unchanged when IapManager returns no product.
                Product localProduct = IapManager.instance().GetProductInfo(_item.dicStat["pid"]);
                
                if (localProduct != null)
                {
                    tmpName.text = localProduct.metadata.localizedPriceString;
                }
            }

        }
        m_gemList.go_position(_position, 0.5f);
    }

    /// <summary>
    /// Uses the same open-only row mapping and the same bonus and sale badges as the gem list, with
    /// the Gold1 and Gold2 formats.
    /// </summary>
    void refresh_gold_list( int _position = 0) {
        if ( null == m_goldList )
            return;

        int openCount = 0;
        for (int i = 0 ; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++) {
            if ( false == ItemInfoLoader.instance().m_items["Gold"][i].isOpen ) {
                openCount++;
            }
        }
        m_goldList.m_noOfItems = ItemInfoLoader.instance().m_items["Gold"].Count - openCount;
        m_goldList.initialize_list(true);

        int idxOpen = -1;
        Transform scrollContent = m_goldList.m_scrollContent.transform;
        for ( int i = 0 ; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++ ) {
            _ItemInfo _item = ItemInfoLoader.instance().m_items["Gold"][i];

            if ( false == _item.isOpen )
                continue;

            ++idxOpen;
            ScrollViewItem refItem = scrollContent.GetChild(idxOpen).GetComponent<ScrollViewItem>();

            if ( null == refItem )
                continue;

            refItem.m_index = i;
            RawImage rawImage = refItem.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
            if ( null != rawImage)
            {
                rawImage.texture = BundleManager.instance().load_resource<Texture>("image", _item.strPicFile, "/03_Item/");
                rawImage.SetNativeSize();
            }

            TextMeshProUGUI tmpName = refItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.text = LocalTextLoader.instance().get_string(_item.type + ".name" + _item.id);
            }

            Text textDesc = refItem.transform.Find("Text_Desc").GetComponent<Text>();
            if ( null != textDesc)
            {
                if ((float)_item.fValue2 > 0.0f)
                {
                    string emphasis = "<color=#00E1FF>" + string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), _item.fValue2) + "</color>";
                    textDesc.text = string.Format(LocalTextLoader.instance().get_string("Gold2"), (float)_item.fValue + (float)_item.fValue2, _item.fValue, emphasis, string.Empty);
                }
                else
                {
                    textDesc.text = string.Format(LocalTextLoader.instance().get_string("Gold1"), _item.fValue);
                }
            }

            Transform bonus = refItem.transform.Find("Raw_Bonus");
            if (bonus )
            {
                if ((float)_item.fValue2 > 0.0f)
                {
                    bonus.gameObject.SetActive(true);
                    TextMeshProUGUI tmpValue = bonus.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tmpValue.text = string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), _item.fValue2);
                    RawImage eff = bonus.Find("Raw_Eff").GetComponent<RawImage>();
                    eff.DOKill();
                    eff.DOFade(0f, 0.375f).SetLoops(-1, LoopType.Yoyo);
                }
                else {
                    bonus.gameObject.SetActive(false);
                }
            }

            Transform sale = refItem.transform.Find("Raw_Sale");
            if (sale )
            {
                if (_item.nSale != _item.nPrice)
                {
                    sale.gameObject.SetActive(true);
                    
                    float saleRate = (1f - (float)_item.nSale/(float)_item.nPrice) * 100f;

                    TextMeshProUGUI tmpValue = sale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tmpValue.text = string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)saleRate);
                }
                else {
                    sale.gameObject.SetActive(false);
                }
            }

            tmpName = refItem.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                // The price is shown in gems as nSale, or as the free label when nSale is 0.
                if ( _item.nSale == 0 ) {
                    tmpName.text = LocalTextLoader.instance().get_string("ui_get_free");
                } else {
                    tmpName.text = string.Format("{0}", _item.nSale);
                }                   
            }
        }                
        m_goldList.go_position(_position, 0.5f);
    }

    /// <summary>
    /// One row is made per InGameShop entry, so row i is entry i. Entries whose InGame item is not
    /// open are skipped, and their rows stay as initialize_list left them.
    /// </summary>
    void refresh_item_list( bool _first = false ) {
        if ( null == m_itemList )
            return;
        
        // The position is read before initialize_list so that a later refresh can restore it.
        float curPosition = m_itemList.get_position();
        m_itemList.m_noOfItems = ItemInfoLoader.instance().m_items["InGameShop"].Count;
        m_itemList.initialize_list(true);

        Transform scrollContent = m_itemList.m_scrollContent.transform;
        for ( int i = 0 ; i < ItemInfoLoader.instance().m_items["InGameShop"].Count; i++ ) {
            _ItemInfo shopItem = ItemInfoLoader.instance().m_items["InGameShop"][i];
            // Same 1-based mapping from fValue to the InGame table as the click handler.
            int inGameItem = (int)shopItem.fValue - 1;
            _ItemInfo _item = ItemInfoLoader.instance().m_items["InGame"][inGameItem];
            if ( false == _item.isOpen )
                continue;

            ScrollViewItem refItem = scrollContent.GetChild(i).GetComponent<ScrollViewItem>();            
            if ( null == refItem )
                continue;

            refItem.m_index = i;
            // m_count holds the quantity sold (fValue2). It feeds the name suffix and the count
            // badge, and the badge's RawImage shows only when the quantity is 5.
            refItem.m_count = (int)shopItem.fValue2;
            RawImage rawImage = refItem.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
            if ( null != rawImage)
            {
                rawImage.texture = BundleManager.instance().load_resource<Texture>("image", shopItem.strPicFile, "/03_Item/");
                rawImage.SetNativeSize();
            }

            TextMeshProUGUI tmpName = refItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.text = LocalTextLoader.instance().get_string(_item.type + ".name" + _item.id) + "x" + refItem.m_count;
            }

            Text textDesc = refItem.transform.Find("Text_Desc").GetComponent<Text>();
            if ( null != textDesc)
            {
                textDesc.text = LocalTextLoader.instance().get_string(_item.type + _item.id);
            }

            // count
            Text textCount = refItem.transform.Find("Image_Count/Text_Count").GetComponent<Text>();
            if ( null != textCount)
            {
                textCount.text = "x" + refItem.m_count;
            }
            refItem.transform.Find("Image_Count/RawImage").gameObject.SetActive(refItem.m_count == 5);

            // have
            Text textHaveCount = refItem.transform.Find("Image_HaveCount/Text_Count").GetComponent<Text>();
            if ( null != textHaveCount)
            {
                // Owned count comes from the user's InGame item data and shows 0 when none is
                // found.
                ItemUserData _item_have = DataManager.instance().m_userData.find_item( _item.id, "InGame", false);
                if ( null != _item_have )
                {
                    textHaveCount.text =  string.Format(LocalTextLoader.instance().get_string("ui_have_count"), _item_have.cnt);
                }
                else 
                {
                    textHaveCount.text =  string.Format(LocalTextLoader.instance().get_string("ui_have_count"), 0);
                }
            }

            Transform buyFree = refItem.transform.Find("Buy_Free");
            if ( buyFree ) {
                buyFree.gameObject.SetActive(shopItem.nSale == 0);

                // A free entry shows Buy_Free and rebinds m_btnFreeBomb, m_freeBombCover and
                // m_freeBombTimeBG to this row. Cover and time visibility are set from the timer
                // right away. set_text hands the row's TMP_Time to the timer, and the text is
                // filled once here.
                if (shopItem.nSale == 0)
                {
                    Button button = buyFree.Find("Button_Buy").GetComponent<Button>();
                    if ( button ) m_btnFreeBomb = button;
                    bool bCover = SceneLobby.instance().m_freeBombTime.get_left_time() > 0.0f;

                    Transform covertFreeBomb = refItem.transform.Find("Image_Cover");
                    if (covertFreeBomb)
                    {
                        m_freeBombCover = covertFreeBomb.gameObject;
                        covertFreeBomb.gameObject.SetActive(bCover);
                    }

                    Transform timeBg = refItem.transform.Find("Image_TimeBG");
                    if (timeBg)
                    {
                        m_freeBombTimeBG = timeBg.gameObject;
                        timeBg.gameObject.SetActive(bCover);

                        TextMeshProUGUI timeBgUITMP = timeBg.Find("TMP_Time").GetComponent<TextMeshProUGUI>();

                        if (timeBgUITMP)
                        {
                            SceneLobby.instance().m_freeBombTime.set_text( timeBgUITMP );

                            timeBgUITMP.text = SceneLobby.instance().m_freeBombTime.left_time_string();
                        }
                    }
                }
            }

            Transform buy = refItem.transform.Find("Buy");
            if ( buy ) {
                // Paid rows show Buy and the price background; free rows hide both.
                buy.gameObject.SetActive(shopItem.nSale != 0);
            }

            tmpName = refItem.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.transform.parent.gameObject.SetActive(shopItem.nSale != 0);
                tmpName.text = string.Format("{0}", shopItem.nSale);                                
            }
        }
        // The first build scrolls to the start; later refreshes, such as after a purchase, restore
        // the position read earlier.
        if ( _first ) 
        {
            m_itemList.go_position(0, 0.5f);
        }
        else 
        {
            m_itemList.set_position(curPosition);
        }
    }

    /// <summary>
    /// One row per HeroShop entry. Rows whose Hero entry has id 0 are skipped.
    /// </summary>
    void refresh_hero_list( int _position = 0) {
        if ( null == m_heroList )
            return;

        m_heroList.m_noOfItems = ItemInfoLoader.instance().m_items["HeroShop"].Count;
        m_heroList.initialize_list(true);

        Transform scrollContent = m_heroList.m_scrollContent.transform;
        for ( int i = 0 ; i < ItemInfoLoader.instance().m_items["HeroShop"].Count; i++ ) {
            _ItemInfo shopItem = ItemInfoLoader.instance().m_items["HeroShop"][i];
            int tableIndex = (int)shopItem.fValue - 1;
            _ItemInfo _item = ItemInfoLoader.instance().m_items["Hero"][tableIndex];
            if ( _item.id == 0 )
                continue;

            ScrollViewItem refItem = scrollContent.GetChild(i).GetComponent<ScrollViewItem>();            
            if ( null == refItem )
                continue;

            refItem.m_index = i;
            // Naming the row after the hero id is what on_btn_show_hero_info parses.
            refItem.name = _item.id.ToString();

            // img
            string heroKey = string.Format("H{0:D2}", _item.id);

            SkeletonGraphic avatar = refItem.transform.Find("Image_ItemBG/spineHero").GetComponent<SkeletonGraphic>();

            // The spine asset key is H followed by the id padded to two digits, e.g. id 7 gives
            // H07. Initialize(true) rebuilds the graphic for the new asset.
            avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", heroKey, "/Warrior/");
            avatar.Initialize(true);

            TextMeshProUGUI tmpName = refItem.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.text = LocalTextLoader.instance().get_string("hero"+_item.id+".name");
            }

            Text textDesc = refItem.transform.Find("Text_Desc").GetComponent<Text>();
            if ( null != textDesc)
            {
                textDesc.text = LocalTextLoader.instance().get_string("hero"+_item.id+".type");
            }

            tmpName = refItem.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
            if ( null != tmpName)
            {
                tmpName.text = string.Format("{0}", shopItem.nSale);
            }

            GameObject buy = refItem.transform.Find("Buy").gameObject;
            // Buy shows only when DataManager has no unit data for this hero, i.e. the hero is not
            // owned.
            UnitUserData unitUserData = DataManager.instance().get_unit_user_data( _item.id, "Hero", false );
            buy.SetActive(unitUserData == null);
        }                
        m_heroList.go_position(_position, 0.5f);
    }

    void update_hero(int heroIndex) {
        string key = "hero" + heroIndex;

        // The background loads HeroBG_<index> and is hidden when no texture is found.
        m_rawAvatarBG.texture = BundleManager.instance().load_resource<Texture>("image", "HeroBG_" + heroIndex, "/Picture/");
        m_rawAvatarBG.gameObject.SetActive(m_rawAvatarBG.texture != null);

        string heroKey = string.Format("H{0:D2}", heroIndex);
			
        m_avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", heroKey, "/Warrior/");
        m_avatar.Initialize(true);

		// 모드에 맞춰서 애니매이션 등록(spine SkeletonAnimation 클래스에서 제공하는 GUI는 skeletonDataAsset 변경시 reset 되기 때문에 코드로 동적으로 변경)
		Spine.ExposedList<Spine.Animation> templist = m_avatar.SkeletonData.Animations;
        m_listHeroMotion.Clear();
		for ( int i = 0; i < templist.Count; i++)
		{
			Spine.Animation ani = templist.Items[i] ;
            // Only animations other than idle, death and revive go into the random motion list;
            // idle is queued separately after each random motion.
            if ( ani.Name != "idle"
                && ani.Name != "death"
                && ani.Name != "revive")
            {
                m_listHeroMotion.Add(ani.Name);
            }
        }
        
        m_name.text = LocalTextLoader.instance().get_string(key + ".name");
        m_description.text = LocalTextLoader.instance().get_string(key + ".desc");
    }

    /// <summary>
    /// Fills the stat panel from FighterInfoLoader's hero&lt;index&gt; entry. Each stat reads index
    /// 0 of its array, and each slider is scaled against a fixed ceiling: HP over 2000, average
    /// attack over 200, mobility over 100.
    /// </summary>
    void update_hero_info(int heroIndex) {

        string key = "hero" + heroIndex;

        _Fighter fighter = FighterInfoLoader.instance().get_data(key);
        _UnitStat stat = fighter.stat;

        // Growth is applied to the local stat with argument 0 before any value is read.
        fighter.add_growth_data(ref stat, 0);
        int index = 0;
        if (index >= stat.fHp.Length)
            index = stat.fHp.Length - 1;
        int hp = (int)stat.fHp[index];
        m_hp.text = hp.ToString();
        m_sliderHP.value = (float)hp / (float)2000;

        // 공격력

        if ( null != stat.fMapMax) {
            // In this branch the attack range comes from fMap and fMapMax. The text shows the fMap
            // value first and the fMapMax value second.
            index = 0;
            if (index >= stat.fMap.Length)
                index = stat.fMap.Length - 1;

            int damageMin = (int)stat.fMapMax[index];
            int damageMax = (int)stat.fMap[index];
            m_attack.text = damageMax.ToString() + "~" + damageMin.ToString();
            m_sliderAttack.value = (float)(damageMax + damageMin) * 0.5f / (float)200;
        } else {
            index = 0;
            if (index >= stat.fAp.Length)
                index = stat.fAp.Length - 1;

            // Without fMapMax, fAp and fApMax are used in the same way. For example, fAp 40 and
            // fApMax 60 read "40~60" and set the slider to (40 + 60) * 0.5 / 200 = 0.25.
            int damageMin = (int)stat.fApMax[index];
            int damageMax = (int)stat.fAp[index];
            m_attack.text = damageMax.ToString() + "~" + damageMin.ToString();
            m_sliderAttack.value = (float)(damageMax + damageMin) * 0.5f / (float)200;
        }

        // The bow row shows only when there is a second skill that uses weapon Arrow and has a
        // func for its bullet.
        if (fighter.info.arrSkills.Length > 1)
        {
            if (fighter.info.arrSkills[1].weapon == "Arrow"
                 && fighter.info.arrSkills[1].funcs.ContainsKey(fighter.info.arrSkills[1].bullet))
            {
                _FuncParam func = fighter.info.arrSkills[1].funcs[fighter.info.arrSkills[1].bullet];
                int addPower = 0;
                if (fighter.info.arrSkills[1].growth.ContainsKey("ap"))
                {
                    // range ends at 0 whenever the ap growth table has at least one entry, so its
                    // first value is added.
                    int range = fighter.info.arrSkills[1].growth["ap"].Length - 1;
                    if (range > 0)
                    {
                        range = 0;
                    }
                    addPower = (int)fighter.info.arrSkills[1].growth["ap"][range];
                }

                // The minimum comes from aap when present, otherwise from ap; the maximum comes
                // from ap_max. Each has addPower added. For example, aap 30, ap_max 50 and
                // addPower 5 give "35~55" and a slider value of 45 / 200 = 0.225.
                int damageMin = 0;
                if (func.param.ContainsKey("aap"))
                {
                    damageMin = int.Parse(func.param["aap"][0]) + addPower;
                }
                else
                {
                    damageMin = int.Parse(func.param["ap"][0]) + addPower;
                }

                int damageMax = int.Parse(func.param["ap_max"][0]) + addPower;
                m_attackBow.text = damageMin.ToString() + "~" + damageMax.ToString();
                m_sliderBow.value = (float)(damageMin + damageMax) * 0.5f / (float)200;
                m_bow.SetActive(true);
            }
            else
            {
                m_bow.SetActive(false);
            }
        }
        else
        {
            m_bow.SetActive(false);
        }
        // 방어력
        index = 0;
        if (index >= stat.fDp.Length)
            index = stat.fDp.Length - 1;

        // The defence rating becomes a percentage reduction, 100 - 10000 / (100 + fDp), truncated.
        // For example, fDp 100 gives 50% and fDp 0 gives 0%; the slider shows that percentage over
        // 100.
        int defence = (int)(100f - 10000f / (100f + stat.fDp[index]));
        m_defence.text = defence + "%";
        m_sliderDefence.value = (float)defence / 100;

        index = 0;
        if (index >= stat.fMdp.Length)
            index = stat.fMdp.Length - 1;

        // Magic defence uses the same formula on fMdp.
        defence = (int)(100f - 10000f / (100f + stat.fMdp[index]));
        m_magicDefence.text = defence + "%";
        m_sliderMagicDefence.value = (float)defence / 100;

        index = 0;
        if (index >= stat.fSpeed.Length)
            index = stat.fSpeed.Length - 1;

        // Mobility is shown as the raw speed, and its slider is the speed over 100.
        int mobility = (int)stat.fSpeed[index];
        m_mobility.text = mobility.ToString();
        m_sliderMobility.value = (float)mobility / 100;


        // img
        m_skillIcon1.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + key + "_1", "/03_Skill/");
        // Skill texts and icons use hero<index> keys with suffixes 1 to 3. For example, the first
        // icon of hero 3 loads icon_skill_hero3_1.
        m_skillName1.text = LocalTextLoader.instance().get_string(key + ".skill1");
        m_skillType1.text = LocalTextLoader.instance().get_string(key + ".skill1_type");
        m_skillDesc1.text = LocalTextLoader.instance().get_string(key + ".skill1_detail");

        m_skillIcon2.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + key + "_2", "/03_Skill/");
        m_skillName2.text = LocalTextLoader.instance().get_string(key + ".skill2");
        m_skillType2.text = LocalTextLoader.instance().get_string(key + ".skill2_type");
        m_skillDesc2.text = LocalTextLoader.instance().get_string(key + ".skill2_detail");

        m_skillIcon3.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + key + "_3", "/03_Skill/");
        m_skillName3.text = LocalTextLoader.instance().get_string(key + ".skill3");
        m_skillType3.text = LocalTextLoader.instance().get_string(key + ".skill3_type");
        m_skillDesc3.text = LocalTextLoader.instance().get_string(key + ".skill3_detail");        
    }
}
