/*
 * Shows the entry popup for a game mode named by a string, "infinity" by default. When shown, it
 * waits for the stage info and the stage's asset bundle to load, reads the player's best wave and
 * score from the user's coupon dictionary, and then fills the hero, hon and mercenary slots and a
 * list of wave-milestone rewards. Selected units are kept in Globals (first and second hero index,
 * first mercenary index, hon indices), and each redraw copies them back into this popup's fields.
 * The claim button appears only for milestones below the recorded wave, and each claim stores a
 * "<mode>_reward_<wave>" coupon entry that marks the milestone as paid. The change-hero,
 * change-mercenary and change-hon panels write their choices into Globals through toggles and list
 * clicks, then redraw their own slot views.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;

/// <summary>
/// One milestone reward: reaching wave grants count of the item found by id and type. The fields
/// use the anti-cheat library's obscured types, which keep values masked in memory and convert
/// implicitly to and from plain int and string.
/// </summary>
public class _InfinityReward
{
    /// <summary>
    /// Wave number the milestone belongs to; it is also the suffix of the coupon key that records
    /// the claim.
    /// </summary>
    public ObscuredInt wave;
    public ObscuredInt id;
    /// <summary>
    /// Item category passed to the item loader and user data; "Cash" and "Money" rows are drawn
    /// with the currency image in update_reward_list.
    /// </summary>
    public ObscuredString type;
    public ObscuredInt count;
};

public class PopupInfinity : PopupBase
{
    /// <summary>
    /// Fixed milestone table, listed in the order shown. update_reward_list sets each row's
    /// ScrollViewItem.m_index to its position here, and on_btn_get_reward reads the entry back
    /// through that index, so reordering entries changes which reward a row pays. For example, row
    /// 1 is wave 5, 100 Cash.
    /// </summary>
    private static _InfinityReward[] s_waveReward =
    {
        new _InfinityReward() { wave = 1, id = 1, type = "Money", count = 2000 },
        new _InfinityReward() { wave = 5, id = 1, type = "Cash", count = 100 },
        new _InfinityReward() { wave = 10, id = 1, type = "Money", count = 5000 },
        new _InfinityReward() { wave = 15, id = 1, type = "Cash", count = 250 },
        new _InfinityReward() { wave = 20, id = 1, type = "Cash", count = 500 },
        new _InfinityReward() { wave = 25, id = 1, type = "Cash", count = 1000 },
        new _InfinityReward() { wave = 30, id = 5, type = "Mercenary", count = 1 },
        new _InfinityReward() { wave = 35, id = 3, type = "InGame", count = 5},
        new _InfinityReward() { wave = 40, id = 1, type = "Cash", count = 1000 },
        new _InfinityReward() { wave = 45, id = 1, type = "Cash", count = 1000 },
        new _InfinityReward() { wave = 50, id = 6, type = "Mercenary", count = 1 },
    };
    /// <summary>
    /// Main dialog body, kept hidden while co_start is loading so half-filled slots are not shown.
    /// </summary>
    public GameObject m_objMainDlg;
    public GameObject m_objBlackScreen;
    public RawImage m_imgMiniMap;
    public TextMeshProUGUI m_txtTitle;
    public TextMeshProUGUI m_txtInfo;
    public TextMeshProUGUI m_txtRecord;
    /// <summary>
    /// Reward list; its item count is set to s_waveReward.Length before every rebuild.
    /// </summary>
    public DynamicScrollView m_rewardList;

    /// <summary>
    /// Hero slots on the main dialog; index 0 and 1 mirror Globals.firstHeroIndex and
    /// secondHeroIndex, and any further slots are drawn locked.
    /// </summary>
    public Transform[] m_heroSlot;
    public Transform m_petSlot;
    public Transform m_honSlot;
    public Transform m_mercenarySlot;

    //hero
    public Transform[] m_selectHeroSlot2;
    /// <summary>
    /// Toggle group whose children are named by hero id; the names are parsed with int.Parse when
    /// the list is positioned and when a hero is picked.
    /// </summary>
    public ToggleGroup m_tgHeroList;
    public ScrollRect m_srHero;

    //mercenary
    public Transform m_mercenarySlot2;
    /// <summary>
    /// Toggle group whose children are named by mercenary id, in the same way as the hero list.
    /// </summary>
    public ToggleGroup m_tgMercenaryList;
    public ScrollRect m_srMercenary;

    //hon
    public Transform[] m_selectHonSlot2;
    /// <summary>
    /// Hon picker list; its children are bound to PopupHeroRoom.s_honList by position in
    /// refresh_hon_list.
    /// </summary>
    public DynamicScrollView m_honList;

    /// <summary>
    /// Number of usable hon slots: 1 plus every "count" stat from owned HonSlot upgrade buffs,
    /// recomputed in OnEnable. update_hon_2 caps it at 4.
    /// </summary>
    private ObscuredInt m_honSoltCount = 1;
    /// <summary>
    /// Mode key. It is the prefix for coupon keys ("&lt;mode&gt;_wave", "&lt;mode&gt;_score",
    /// "&lt;mode&gt;_reward_&lt;wave&gt;"), for localisation keys, and for the stage bundle name.
    /// </summary>
    private ObscuredString m_mode = "infinity";
    /// <summary>
    /// Best wave reached, read from the coupon entry "&lt;mode&gt;_wave"; it is 0 when that entry
    /// is missing.
    /// </summary>
    private ObscuredInt m_waveRecord = 0;
    private ObscuredInt m_score = 0;

    /// <summary>
    /// Position in PopupHeroRoom.s_honList of the highlighted hon; it is also used as a child index
    /// to clear the previous highlight.
    /// </summary>
    private int m_curHonIndex;
    /// <summary>
    /// Hon slot that the next list click assigns to, set by on_btn_select_hon_slot.
    /// </summary>
    private int m_selectHonSlotIndex;
    /// <summary>
    /// Exactly two entries after co_start: [0] first hero, [1] second hero. update_hero_slot and
    /// update_hero_2 write both indices, so they must run after co_start has filled the list.
    /// </summary>
    private List<int> m_selectedHeroIndex = new List<int>();

    /// <summary>
    /// Hero slot (0 or 1) that the next toggle pick writes to, set by on_btn_select_slot.
    /// </summary>
    private int m_selectHeroSlotIndex;
    /// <summary>
    /// Toggle of the currently picked hero. It is used to re-enable the previous pick when a locked
    /// or over-limit hero is tapped, and to swap its animation back to idle.
    /// </summary>
    private Toggle m_curHero;

    private Toggle m_curMercenary;
    private int m_selectedMercenaryIndex;

    /// <summary>
    /// Stage data loaded in co_start. Every update_*_slot method reads its disable flags, so none
    /// of them can run before co_start has assigned it.
    /// </summary>
    private _StageLevel m_stageInfo;

    /// <summary>
    /// Seeds the mercenary selection from Globals; co_start sets it again each time the popup is
    /// shown.
    /// </summary>
    private void Awake()
    {
        m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;
    }

    /// <summary>
    /// Runs when on_btn_show activates the object, before co_start. It collects every owned Hon
    /// upgrade buff by target key and derives the hon slot count. For example, if two owned levels
    /// each carry a HonSlot buff with count "1", m_honSoltCount becomes 3.
    /// </summary>
    private void OnEnable()
    {
        m_objBlackScreen.SetActive(true);

        Dictionary<string, List<_UpgradeBuff>> dicRelatedBuffs = new Dictionary<string, List<_UpgradeBuff>>();
        // Skill position i in the Hon upgrade definition is also the key used to fetch the
        // player's level for that skill.
        _UpgradeInfo pifoUpgrade = UpgradeInfoLoader.instance().m_upgradeUnit["Hon"];
        for (int i = 0; i < pifoUpgrade.skills.Count; ++i)
        {
            UpgradeUserData upgradeUserData = DataManager.instance().get_upgrade_user_data(i, "Hon");
            // Skills the player has no record for, or has not levelled, add nothing.
            if (upgradeUserData == null || upgradeUserData.lv <= 0)
            {
                continue;
            }

            _UpgradeSkill upgradeSkill = pifoUpgrade.skills[i];
            // Levels are cumulative: a skill at level 3 contributes the buffs of levels[0], [1]
            // and [2]. The bound on levels.Count stops a stored level above the defined levels
            // from reading past the list.
            for (int j = 0; j < upgradeUserData.lv && j < upgradeSkill.levels.Count; ++j)
            {
                _UpgradeLevel skillLevel = upgradeSkill.levels[j];
                for (int k = 0; k < skillLevel.buffs.Count; ++k)
                {
                    _UpgradeBuff upgradeSkillBuff = skillLevel.buffs[k];
                    // A buff can name several targets; it is added under each one.
                    for (int l = 0; l < upgradeSkillBuff.target.Length; ++l)
                    {
                        if (!dicRelatedBuffs.ContainsKey(upgradeSkillBuff.target[l]))
                        {
                            dicRelatedBuffs[upgradeSkillBuff.target[l]] = new List<_UpgradeBuff>();
                        }
                        dicRelatedBuffs[upgradeSkillBuff.target[l]].Add(upgradeSkillBuff);
                    }
                }
            }
        }

        // Reset before summing so that enabling the popup again does not stack the previous total.
        m_honSoltCount = 1;
        if (dicRelatedBuffs.ContainsKey("HonSlot"))
        {
            List<_UpgradeBuff> dpBuffs = dicRelatedBuffs["HonSlot"];
            for (int i = 0; i < dpBuffs.Count; ++i)
            {
                if (dpBuffs[i].dicStat.ContainsKey("count"))
                {
                    // Only the first string of the "count" stat is parsed and added.
                    m_honSoltCount = m_honSoltCount + int.Parse(dpBuffs[i].dicStat["count"][0]);
                }
            }
        }
    }

    private void OnDisable()
    {
        m_objBlackScreen.SetActive(false);
    }

    /// <summary>
    /// Starts the stage bundle load for the mode (for example "stage/stage_infinity"), polls
    /// m_isLoaded once per frame, and only then pulls the minimap background texture from that
    /// bundle.
    /// </summary>
    IEnumerator co_load_state_resource(string _mode)
    {
        BundleManager.instance().load_stage("stage/stage_" + _mode);
        while (!BundleManager.instance().m_isLoaded)
        {
            yield return null;
        }

        m_imgMiniMap.texture = BundleManager.instance().load_stage_resource<Texture>("Battle_BG_" + _mode);
    }
    /// <summary>
    /// Entry point for opening the popup. The object is activated before StartCoroutine because
    /// Unity cannot start a coroutine on an inactive GameObject; activating it also runs OnEnable,
    /// so the hon slot count is ready before co_start draws anything.
    /// </summary>
    public void on_btn_show(string _mode)
    {
        m_mode = _mode;
        m_objMainDlg.SetActive(false);
        gameObject.SetActive(true);

        StartCoroutine(co_start());
    }

    /// <summary>
    /// Load sequence: stage info, then stage assets, then records and texts, then slot and list
    /// redraws. The main dialog is shown again only after all data is in place.
    /// </summary>
    IEnumerator co_start()
    {
        // Waits until the loader's own coroutine has finished, so m_stage is ready on the next
        // line.
        yield return StartCoroutine(StageInfoLoader.instance().co_load(m_mode, true));
        m_stageInfo = StageInfoLoader.instance().m_stage;

        yield return StartCoroutine(co_load_state_resource(m_mode));

        m_waveRecord = 0;
        if (DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_wave"))
        {
            // Coupon values are strings; the wave record is parsed as an integer.
            m_waveRecord = int.Parse(DataManager.instance().m_userData.m_coupon[m_mode + "_wave"]);
        }

        m_score = 0;
        if (DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_score"))
        {
            m_score = int.Parse(DataManager.instance().m_userData.m_coupon[m_mode + "_score"]);
        }

        m_txtTitle.text = LocalTextLoader.instance().get_string(m_mode + "_title");
        // Info text format receives the wave record as {0} and the score as {1}; the record text
        // receives only the wave.
        m_txtInfo.text = string.Format(LocalTextLoader.instance().get_string(m_mode + "_info"), m_waveRecord, m_score);
        m_txtRecord.text = string.Format(LocalTextLoader.instance().get_string(m_mode + "_record"), m_waveRecord);

        // Clear and then Add both indices so the list always holds exactly two entries, which the
        // hero redraws index directly.
        m_selectedHeroIndex.Clear();
        m_selectedHeroIndex.Add(Globals.instance().firstHeroIndex);
        m_selectedHeroIndex.Add(Globals.instance().secondHeroIndex);
        m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;

        // One frame of delay before the dialog is shown.
        yield return null;

        m_objMainDlg.SetActive(true);

        // Each redraw is followed by a one-frame yield, so the four updates run on separate
        // frames.
        update_hero_slot();
        yield return null;
        update_hon_slot();
        yield return null;
        update_mercenary_slot();
        yield return null;
        update_reward_list();
    }

    /// <summary>
    /// Claim handler for a reward row. The caller's ScrollViewItem.m_index selects the table entry,
    /// and a non-empty coupon value for that wave means it has already been claimed, in which case
    /// nothing happens.
    /// </summary>
    public void on_btn_get_reward(Component caller)
    {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if (null == item)
        {
            return;
        }

        _InfinityReward reward = s_waveReward[item.m_index];

        ObscuredString value = string.Empty;
        if (DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_reward_" + reward.wave))
        {
            value = DataManager.instance().m_userData.m_coupon[m_mode + "_reward_" + reward.wave];
        }
        if (value == string.Empty)
        {
            // The claim marker is written and saved before the item is granted and saved.
            DataManager.instance().m_userData.m_coupon[m_mode + "_reward_" + reward.wave] = reward.wave.ToString();
            DataManager.instance().save_etc_data4(true);
            DataManager.instance().m_userData.add_item(new ItemUserData(reward.id, reward.type, reward.count, 0));
            DataManager.instance().save_etc();

            // Item info supplies the picture shown in the result popup.
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(reward.id, reward.type);

            string title = LocalTextLoader.instance().get_string("ui_reward");
            string name = LocalTextLoader.instance().get_item_name(reward.id.ToString(), reward.type);
            // Reward text format receives the wave as {0}, the item name as {1} and the count as
            // {2}.
            string description = string.Format(LocalTextLoader.instance().get_string("infinity_reward"), reward.wave, name, reward.count);
            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, description, itemInfo.strPicFile, null, false);
            FacebookManager.instance().ReportInfinityReward(reward.wave);

            // Rebuild so the claimed row turns gray, shows its check mark and disables its button.
            update_reward_list();
        }
    }

    public void on_btn_close()
    {
        m_objBlackScreen.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Passes the mode through Globals so the play scene knows which stage to run.
    /// </summary>
    public void on_btn_play_level()
    {
        Globals.instance().m_mode = m_mode;
        LoadScene.instance().on_play_scene();
    }

    /// <summary>
    /// Opens the hero change panel: redraw its two selected slots and the hero list, then position
    /// the list one frame later.
    /// </summary>
    public void on_btn_show_change_hero()
    {
        update_hero_2();
        update_hero_scroll();
        StartCoroutine(co_init_change_hero());
    }

    /// <summary>
    /// Waits one frame before positioning the list and then selecting the toggle for the hero in
    /// the active slot.
    /// </summary>
    private IEnumerator co_init_change_hero()
    {
        yield return null;

        // Scrolls so the first hero is roughly in view. For example, first hero 3 in a list of 10
        // children gives (3-1)/10 = 0.2.
        m_srHero.horizontalNormalizedPosition = (float)(Globals.instance().firstHeroIndex - 1) / m_tgHeroList.transform.childCount;

        // Checks every child except the last one. The match turns its toggle on, which the toggle
        // group uses to switch the others off.
        int heroCount = m_tgHeroList.transform.childCount - 1;
        for (int i = 0; i < heroCount; ++i)
        {
            Transform item = m_tgHeroList.transform.GetChild(i);
            int id = int.Parse(item.name);
            if (m_selectedHeroIndex[m_selectHeroSlotIndex] == id)
            {
                item.GetComponent<Toggle>().isOn = true;
                break;
            }
        }
    }

    /// <summary>
    /// Hero toggle handler. Off events are ignored; the toggle's name is the hero id.
    /// </summary>
    public void on_btn_select_hero(Toggle _toggle)
    {
        if (!_toggle.isOn)
        {
            return;
        }

        int heroId = int.Parse(_toggle.name);

        // A hero above the unlock limit cannot be picked; the previous toggle is turned back on so
        // the group keeps a valid selection.
        if (heroId > Globals.instance().m_heroLimit)
        {
            if (null != m_curHero)
            {
                m_curHero.isOn = true;
            }
            return;
        }

        // A visible "lock" child marks a hero the player cannot pick, so it is refused the same
        // way.
        Transform hero = _toggle.transform.Find("lock");
        if (hero.gameObject.activeSelf)
        {
            if (null != m_curHero)
            {
                m_curHero.isOn = true;
            }
            return;
        }

        //old
        if (m_curHero)
        {
            // The previously picked hero's animation goes back to skin "B" playing "idle"; the new
            // pick below gets skin "W" playing "play".
            Transform oldHero = m_curHero.transform.Find("spineShadow");
            if (oldHero)
            {
                SkeletonGraphic skeleton = oldHero.GetComponent<SkeletonGraphic>();
                skeleton.initialSkinName = "B";
                skeleton.Skeleton.SetToSetupPose();
                skeleton.AnimationState.SetAnimation(0, "idle", true);
            }
        }

        m_curHero = _toggle;

        Transform curHero = m_curHero.transform.Find("spineShadow");
        if (curHero)
        {
            SkeletonGraphic skeleton = curHero.GetComponent<SkeletonGraphic>();
            skeleton.initialSkinName = "W";
            skeleton.Skeleton.SetToSetupPose();
            skeleton.AnimationState.SetAnimation(0, "play", true);
        }

        // Writes the pick into the active slot. The same hero cannot sit in both slots: if the
        // other slot holds this id, it is cleared to 0 and drawn as an empty slot. For example,
        // first=2 and second=5, then picking 5 for slot 0 gives first=5, second=0.
        if (m_selectHeroSlotIndex == 0)
        {
            Globals.instance().firstHeroIndex = heroId;
            if (Globals.instance().secondHeroIndex == heroId)
            {
                Globals.instance().secondHeroIndex = 0;
            }
        }
        else
        {
            Globals.instance().secondHeroIndex = heroId;
            if (Globals.instance().firstHeroIndex == heroId)
            {
                Globals.instance().firstHeroIndex = 0;
            }
        }

        update_hero_2();
    }

    /// <summary>
    /// Sets which hero slot the next pick fills, and gives that slot a different background sprite
    /// from the others.
    /// </summary>
    public void on_btn_select_slot(int _index)
    {
        m_selectHeroSlotIndex = _index;

        for (int i = 0; i < m_selectHeroSlot2.Length; ++i)
        {
            Transform slot = m_selectHeroSlot2[i];
            Image bg = slot.GetComponent<Image>();
            if (bg != null)
            {
                if (_index != i)
                {
                    bg.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_3", "/04_UI/");
                }
                else
                {
                    bg.sprite = BundleManager.instance().load_resource<Sprite>("image", "Btn_Icon", "/02_Button/");
                }
            }
        }
    }

    /// <summary>
    /// Opens the mercenary change panel, following the same sequence as on_btn_show_change_hero.
    /// </summary>
    public void on_btn_show_change_mercenary()
    {
        update_mercenary_2();
        update_mercenary_scroll();
        StartCoroutine(co_init_change_mercenary());
    }

    private IEnumerator co_init_change_mercenary()
    {
        yield return null;

        // Scroll position uses the same (index-1)/childCount rule as the hero list.
        m_srMercenary.horizontalNormalizedPosition = (float)(Globals.instance().firstMercenaryIndex - 1) / m_tgMercenaryList.transform.childCount;

        // Checks every child except the last one, turning on the toggle whose name matches the
        // selected mercenary.
        int mercenaryCount = m_tgMercenaryList.transform.childCount - 1;
        for (int i = 0; i < mercenaryCount; ++i)
        {
            Transform item = m_tgMercenaryList.transform.GetChild(i);
            int id = int.Parse(item.name);
            if (m_selectedMercenaryIndex == id)
            {
                item.GetComponent<Toggle>().isOn = true;
                break;
            }
        }
    }

    /// <summary>
    /// Mercenary toggle handler, applying the same limit, lock and animation rules as
    /// on_btn_select_hero; there is only one mercenary slot.
    /// </summary>
    public void on_btn_select_mercenary(Toggle _toggle)
    {
        if (!_toggle.isOn)
        {
            return;
        }

        int mercenaryId = int.Parse(_toggle.name);

        if (mercenaryId > Globals.instance().m_mercenaryLimit)
        {
            if (null != m_curMercenary)
            {
                m_curMercenary.isOn = true;
            }
            return;
        }

        Transform mercenary = _toggle.transform.Find("lock");
        if (mercenary.gameObject.activeSelf)
        {
            if (null != m_curMercenary)
            {
                m_curMercenary.isOn = true;
            }
            return;
        }

        //old
        if (m_curMercenary)
        {
            Transform oldMercenary = m_curMercenary.transform.Find("spineShadow");
            if (oldMercenary)
            {
                SkeletonGraphic skeleton = oldMercenary.GetComponent<SkeletonGraphic>();
                skeleton.initialSkinName = "B";
                skeleton.Skeleton.SetToSetupPose();
                skeleton.AnimationState.SetAnimation(0, "idle", true);
            }
        }

        m_curMercenary = _toggle;

        Transform curMercenary = m_curMercenary.transform.Find("spineShadow");
        if (curMercenary)
        {
            SkeletonGraphic skeleton = curMercenary.GetComponent<SkeletonGraphic>();
            skeleton.initialSkinName = "W";
            skeleton.Skeleton.SetToSetupPose();
            skeleton.AnimationState.SetAnimation(0, "play", true);
        }

        // Both the local copy and Globals receive the id, and update_mercenary_2 then reads the
        // Globals value.
        m_selectedMercenaryIndex = mercenaryId;
        Globals.instance().firstMercenaryIndex = mercenaryId;

        update_mercenary_2();
    }

    /// <summary>
    /// Opens the hon change panel: rebuild the hon list, then redraw the hon slots.
    /// </summary>
    public void on_btn_show_change_hon()
    {
        refresh_hon_list();
        update_hon_2();
    }

    /// <summary>
    /// _index is the child position in the hon list, bound in refresh_hon_list. The highlight moves
    /// to the clicked card, but the slot is assigned only if the player owns that hon (gLv &gt; 0).
    /// </summary>
    public void on_click_hon_list(int _index)
    {
        Transform item = m_honList.m_scrollContent.transform.GetChild(_index);
        if (null == item)
        {
            return;
        }

        ScrollViewItem viewItem = item.GetComponent<ScrollViewItem>();

        // m_curHonIndex still holds the previous pick here, so its highlight is cleared before the
        // field is overwritten.
        Transform oldItem = m_honList.m_scrollContent.transform.GetChild(m_curHonIndex);
        if (oldItem)
        {
            Transform oldSelect = oldItem.Find("Image_Select");
            if (oldSelect)
            {
                oldSelect.gameObject.SetActive(false);
            }
        }

        Transform select = item.Find("Image_Select");
        if (select)
        {
            select.gameObject.SetActive(true);
        }

        // The new pick is taken from the item's m_index, which refresh_hon_list sets equal to the
        // child position.
        m_curHonIndex = viewItem.m_index;

        int id = PopupHeroRoom.s_honList[m_curHonIndex];
        UnitUserData item_data = DataManager.instance().get_unit_user_data(id, "Hon", false);
        if (item_data != null && item_data.gLv > 0)
        {
            Globals.instance().set_hon_index(m_selectHonSlotIndex, PopupHeroRoom.s_honList[m_curHonIndex]);
        }

        update_hon_2();
    }

    /// <summary>
    /// Sets the hon slot that the next list click assigns to, and highlights that slot's
    /// background.
    /// </summary>
    public void on_btn_select_hon_slot(int _index)
    {
        m_selectHonSlotIndex = _index;

        for (int i = 0; i < m_selectHonSlot2.Length; ++i)
        {
            Transform slot = m_selectHonSlot2[i];
            Image bg = slot.GetComponent<Image>();
            if (bg != null)
            {
                if (_index != i)
                {
                    bg.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBG_3", "/04_UI/");
                }
                else
                {
                    bg.sprite = BundleManager.instance().load_resource<Sprite>("image", "Btn_Icon", "/02_Button/");
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every reward row from s_waveReward; each row's child index equals its table index.
    /// The row state depends on m_waveRecord and on the coupon claim markers.
    /// </summary>
    public void update_reward_list()
    {
        m_rewardList.m_noOfItems = s_waveReward.Length;
        m_rewardList.initialize_list(true);
        Transform content = m_rewardList.m_scrollContent.transform;
        for (int i = 0; i < content.childCount; ++i)
        {
            ScrollViewItem scrollItem = content.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == scrollItem)
            {
                continue;
            }

            scrollItem.m_index = i;
            scrollItem.gameObject.SetActive(true);

            Transform item = scrollItem.transform;
            Button btnGet = item.Find("Button_Get").GetComponent<Button>();
            Transform coinImage = item.Find("Image_ItemBG/Image_Icon");
            Transform cashImage = item.Find("Image_ItemBG/Raw_Dia");
            GameObject check = item.Find("Image_ItemBG/Raw_Check").gameObject;
            check.SetActive(false);
            Text desc = item.Find("Text_Desc").GetComponent<Text>();
            TextMeshProUGUI reward = item.Find("Image_ItemBG/TMP_Reward").GetComponent<TextMeshProUGUI>();

            RawImage itemImage = null;
            _InfinityReward iteminfo = s_waveReward[i];
            _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(iteminfo.id, iteminfo.type);
            // Currency rewards use the Raw_Dia image at native size. Other rewards use the icon
            // frame, loading from /03_Item/ and falling back to /Picture/ when no texture comes
            // back.
            if (iteminfo.type == "Cash" || iteminfo.type == "Money")
            {
                cashImage.gameObject.SetActive(true);
                coinImage.gameObject.SetActive(false);
                cashImage.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", info.strPicFile, "/03_Item/");
                cashImage.GetComponent<RawImage>().SetNativeSize();
                cashImage.GetComponent<RawImage>().color = Color.white;
            }
            else
            {
                cashImage.gameObject.SetActive(false);
                coinImage.gameObject.SetActive(true);
                itemImage = coinImage.Find("Image/RawImage").GetComponent<RawImage>();
                itemImage.texture = BundleManager.instance().load_resource<Texture>("image", info.strPicFile, "/03_Item/");
                if (null == itemImage.texture)
                {
                    itemImage.texture = BundleManager.instance().load_resource<Texture>("image", info.strPicFile, "/Picture/");
                }
            }

            desc.text = string.Format(LocalTextLoader.instance().get_string(m_mode + "_achievement"), iteminfo.wave);
            reward.text = iteminfo.count.ToString();

            // The claim button is shown only for milestones strictly below the record. For
            // example, with a record of 10, waves 1 and 5 are claimable, but wave 10 is not until
            // the record passes it.
            if (iteminfo.wave < m_waveRecord)
            {
                btnGet.gameObject.SetActive(true);

                ObscuredString value = string.Empty;
                if (DataManager.instance().m_userData.m_coupon.ContainsKey(m_mode + "_reward_" + iteminfo.wave))
                {
                    value = DataManager.instance().m_userData.m_coupon[m_mode + "_reward_" + iteminfo.wave];
                }

                // Claimed rows are disabled, checked and grayed. itemImage is set only on the
                // non-currency branch, so currency rows gray the Raw_Dia image instead.
                if (value != string.Empty)
                {
                    btnGet.interactable = false;
                    check.SetActive(true);
                    if (null != itemImage)
                    {
                        itemImage.color = Color.gray;
                    }
                    else
                    {
                        cashImage.GetComponent<RawImage>().color = Color.gray;
                    }

                    // For a claimed Mercenary reward, a unit record built from the item's id and
                    // type is added and saved when the player has none or has it at level 0.
                    if (info.type == "Mercenary")
                    {
                        UnitUserData user_data = DataManager.instance().get_unit_user_data(info.id, info.type, false);
                        if (user_data == null || user_data.gLv == 0)
                        {
                            DataManager.instance().m_userData.add_unit(new UnitUserData(info.id, info.type, 0, 1));
                            DataManager.instance().save_etc();
                        }
                    }
                }
                else
                {
                    btnGet.interactable = true;
                }
            }
            else
            {
                btnGet.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Draws the main dialog's hero slots from Globals. The checks run in this order: the slot
    /// exists, the stage disables it (locked), the id is below 1 or the player has no data for it
    /// (empty question mark), otherwise the icon, level and exp are filled in.
    /// </summary>
    public void update_hero_slot()
    {
        m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
        m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;
        int i = 0;
        for (; i < m_selectedHeroIndex.Count; ++i)
        {
            if (m_heroSlot.Length <= i)
            {
                continue;
            }

            if ((i == 0 && m_stageInfo.disableHero1) || (i == 1 && m_stageInfo.disableHero2))
            {
                lock_hero(m_heroSlot[i]);
                continue;
            }

            int id = m_selectedHeroIndex[i];
            if (id < 1)
            {
                unselect_hero(m_heroSlot[i]);
                continue;
            }

            UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Hero", false);
            if (user_data == null)
            {
                unselect_hero(m_heroSlot[i]);
                continue;
            }

            Transform item = m_heroSlot[i];

            Button btn = item.GetComponent<Button>();
            btn.interactable = true;

            Transform hero_lock = item.Find("lock");
            if (hero_lock != null)
            {
                hero_lock.gameObject.SetActive(false);
            }

            RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
            if (raw_icon != null)
            {
                raw_icon.gameObject.SetActive(true);
                raw_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + id, "/Picture/");
                raw_icon.SetNativeSize();
            }

            Transform levelbg = item.Find("Image_Level");
            levelbg.gameObject.SetActive(true);
            Text level = levelbg.Find("Text").GetComponent<Text>();
            if (level != null)
            {
                // The displayed level is gLv + 1, so a stored gLv of 0 shows "Lv.1".
                level.text = "Lv." + (user_data.gLv + 1);
            }

            Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
            if (exp != null)
            {
                exp.gameObject.SetActive(true);
                // The exp bar shows progress inside the current level: (gExp -
                // s_expPerLevel[gLv-1]) / s_expGapPerLevel[gLv]. For example, with a threshold of
                // 300, a gap of 200 and gExp 400, the bar is at 0.5.
                int curLvExp = 0;
                if (user_data.gLv > 0)
                {
                    curLvExp = PopupHeroRoom.s_expPerLevel[user_data.gLv - 1];
                }
                float gExp = user_data.gExp - curLvExp;
                if (PopupHeroRoom.s_expGapPerLevel.Length > user_data.gLv)
                {
                    exp.value = gExp / PopupHeroRoom.s_expGapPerLevel[user_data.gLv];
                }
                else
                {
                    // Past the end of the gap table, the bar is drawn full.
                    exp.value = 1;
                }
            }
        }

        // Slots beyond the two hero entries are always drawn locked.
        for (; i < m_heroSlot.Length; ++i)
        {
            lock_hero(m_heroSlot[i]);
        }
    }

    /// <summary>
    /// Locked look: the lock icon is on, the icon, level and exp are hidden, and the button is
    /// disabled.
    /// </summary>
    private void lock_hero(Transform hero)
    {
        Transform hero_lock = hero.Find("lock");
        if (hero_lock != null)
        {
            hero_lock.gameObject.SetActive(true);
        }

        Transform raw_icon = hero.Find("Raw_Icon");
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(false);
        }

        Transform levelbg = hero.Find("Image_Level");
        levelbg.gameObject.SetActive(false);

        Slider exp = hero.Find("Slider_Exp").GetComponent<Slider>();
        if (exp != null)
        {
            exp.gameObject.SetActive(false);
        }

        Button btn = hero.GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }
    }

    /// <summary>
    /// Empty look: a question-mark icon and no level or exp. The button stays interactable so the
    /// player can open the picker.
    /// </summary>
    private void unselect_hero(Transform hero)
    {
        Transform hero_lock = hero.Find("lock");
        if (hero_lock != null)
        {
            hero_lock.gameObject.SetActive(false);
        }

        Transform raw_icon = hero.Find("Raw_Icon");
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(true);
            raw_icon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
            raw_icon.GetComponent<RawImage>().SetNativeSize();
        }

        Transform levelbg = hero.Find("Image_Level");
        levelbg.gameObject.SetActive(false);

        Slider exp = hero.Find("Slider_Exp").GetComponent<Slider>();
        if (exp != null)
        {
            exp.gameObject.SetActive(false);
        }

        Button btn = hero.GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = true;
        }
    }

    /// <summary>
    /// Draws the main mercenary slot. A missing id or a stage that disables summons locks the slot
    /// and its button. A missing unit record locks the look only, leaving the button's interactable
    /// state unchanged.
    /// </summary>
    public void update_mercenary_slot()
    {
        int id = Globals.instance().firstMercenaryIndex;
        if ((id < 1) || (m_stageInfo.disableSummon))
        {
            lock_mercenary(m_mercenarySlot, true);
            return;
        }

        UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Mercenary", false);
        if (user_data == null)
        {
            lock_mercenary(m_mercenarySlot);
            return;
        }

        Transform item = m_mercenarySlot;

        Transform mercenary_lock = item.Find("lock");
        if (mercenary_lock != null)
        {
            mercenary_lock.gameObject.SetActive(false);
        }

        RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(true);
            raw_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + id, "/Picture/");
        }

        Transform levelbg = item.Find("Image_Level");
        levelbg.gameObject.SetActive(true);
        Text level = levelbg.Find("Text").GetComponent<Text>();
        if (level != null)
        {
            // Unlike heroes, mercenary levels are shown as stored, without adding 1.
            level.text = "Lv." + user_data.gLv;
        }

        Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
        if (exp != null)
        {
            exp.gameObject.SetActive(true);
            // The bar is the level divided by 10; for example, level 4 gives 0.4.
            exp.value = user_data.gLv / 10f;
        }
    }

    /// <summary>
    /// Draws the pet slot for pet id 1, using the pet exp tables. With id fixed at 1, only the
    /// stage's disablePet flag selects the locked branch.
    /// </summary>
    public void update_pet_slot()
    {
        int id = 1;
        if ((id < 1) || (m_stageInfo.disablePet))
        {
            Transform disabled_lock = m_petSlot.Find("lock");
            if (disabled_lock != null)
            {
                disabled_lock.gameObject.SetActive(true);
            }

            Transform disabled_icon = m_petSlot.Find("Raw_Icon");
            if (disabled_icon != null)
            {
                disabled_icon.gameObject.SetActive(false);
            }

            Transform disabled_levelbg = m_petSlot.Find("Image_Level");
            disabled_levelbg.gameObject.SetActive(false);

            Slider disabled_exp = m_petSlot.Find("Slider_Exp").GetComponent<Slider>();
            if (disabled_exp != null)
            {
                disabled_exp.gameObject.SetActive(false);
            }
            return;
        }

        UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Pet", false);

        Transform item = m_petSlot;

        Transform pet_lock = item.Find("lock");
        if (pet_lock != null)
        {
            pet_lock.gameObject.SetActive(false);
        }

        RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(true);
            raw_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_pet" + id, "/Picture/");
        }

        Transform levelbg = item.Find("Image_Level");
        levelbg.gameObject.SetActive(true);
        Text level = levelbg.Find("Text").GetComponent<Text>();
        if (level != null)
        {
            level.text = "Lv." + user_data.gLv;
        }

        Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
        if (exp != null)
        {
            exp.gameObject.SetActive(true);
            int curLvExp = 0;
            if (user_data.gLv > 0)
            {
                curLvExp = PopupHeroRoom.s_expPerPetLevel[user_data.gLv - 1];
            }
            float gExp = user_data.gExp - curLvExp;
            if (PopupHeroRoom.s_expGapPerPetLevel.Length > user_data.gLv)
            {
                exp.value = gExp / PopupHeroRoom.s_expGapPerPetLevel[user_data.gLv];
            }
            else
            {
                exp.value = 1;
            }
        }
    }

    /// <summary>
    /// The hon slot button is interactable exactly when the stage does not disable hons. When
    /// enabled, it only shows the lock and icon objects and loads no texture.
    /// </summary>
    public void update_hon_slot()
    {
        m_honSlot.GetComponent<Button>().interactable = !m_stageInfo.disableHon;
        if (m_stageInfo.disableHon)
        {
            Transform disabled_lock = m_honSlot.Find("lock");
            if (disabled_lock != null)
            {
                disabled_lock.gameObject.SetActive(true);
            }

            Transform disabled_icon = m_honSlot.Find("Raw_Icon");
            if (disabled_icon != null)
            {
                disabled_icon.gameObject.SetActive(false);
            }
            return;
        }

        Transform item = m_honSlot;

        Transform hon_lock = item.Find("lock");
        if (hon_lock != null)
        {
            hon_lock.gameObject.SetActive(false);
        }

        RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same drawing rules as update_hero_slot, but for the change panel's slots. Filled slots do
    /// not change their button state, and slots past the two entries are locked without disabling a
    /// button.
    /// </summary>
    private void update_hero_2()
    {
        m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
        m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;
        int i = 0;
        for (; i < m_selectedHeroIndex.Count; ++i)
        {
            if (m_selectHeroSlot2.Length <= i)
            {
                continue;
            }

            if ((i == 0 && m_stageInfo.disableHero1) || (i == 1 && m_stageInfo.disableHero2))
            {
                lock_hero(m_selectHeroSlot2[i]);
                continue;
            }

            int id = m_selectedHeroIndex[i];
            if (id < 1)
            {
                unselect_hero(m_selectHeroSlot2[i]);
                continue;
            }

            UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Hero", false);
            if (user_data == null)
            {
                unselect_hero(m_selectHeroSlot2[i]);
                continue;
            }

            Transform item = m_selectHeroSlot2[i];

            Transform hero_lock = item.Find("lock");
            if (hero_lock != null)
            {
                hero_lock.gameObject.SetActive(false);
            }

            RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
            if (raw_icon != null)
            {
                raw_icon.gameObject.SetActive(true);
                raw_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + id, "/Picture/");
                raw_icon.SetNativeSize();
            }

            Transform levelbg = item.Find("Image_Level");
            levelbg.gameObject.SetActive(true);
            Text level = levelbg.Find("Text").GetComponent<Text>();
            if (level != null)
            {
                level.text = "Lv." + (user_data.gLv + 1);
            }

            Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
            if (exp != null)
            {
                exp.gameObject.SetActive(true);
                int curLvExp = 0;
                if (user_data.gLv > 0)
                {
                    curLvExp = PopupHeroRoom.s_expPerLevel[user_data.gLv - 1];
                }
                float gExp = user_data.gExp - curLvExp;
                if (PopupHeroRoom.s_expGapPerLevel.Length > user_data.gLv)
                {
                    exp.value = gExp / PopupHeroRoom.s_expGapPerLevel[user_data.gLv];
                }
                else
                {
                    exp.value = 1;
                }
            }
        }

        for (; i < m_selectHeroSlot2.Length; ++i)
        {
            Transform item = m_selectHeroSlot2[i];

            Transform hero_lock = item.Find("lock");
            if (hero_lock != null)
            {
                hero_lock.gameObject.SetActive(true);
            }

            Transform raw_icon = item.Find("Raw_Icon");
            if (raw_icon != null)
            {
                raw_icon.gameObject.SetActive(false);
            }

            Transform levelbg = item.Find("Image_Level");
            levelbg.gameObject.SetActive(false);

            Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
            if (exp != null)
            {
                exp.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Refreshes every card in the hero list; each child's name is its hero id. Owned heroes show
    /// their spine animation, level and exp, and unowned ones hide them.
    /// </summary>
    public void update_hero_scroll()
    {
        int count = m_tgHeroList.transform.childCount;
        for (int i = 0; i < count; ++i)
        {
            Transform item = m_tgHeroList.transform.GetChild(i);
            int id = int.Parse(item.name);

            UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Hero", false);
            if (user_data == null)
            {
                // For unowned heroes, the lock depends on the card's position i, not its id:
                // positions at or past m_heroLimit show the plain icon, and earlier positions show
                // the lock. For example, with a limit of 5, the card at i=5 shows the icon.
                if (Globals.instance().m_heroLimit <= i)
                {
                    item.Find("lock").gameObject.SetActive(false);
                    item.Find("Raw_Icon").gameObject.SetActive(true);
                }
                else
                {
                    item.Find("lock").gameObject.SetActive(true);
                    item.Find("Raw_Icon").gameObject.SetActive(false);
                }
                item.Find("check").gameObject.SetActive(false);
                item.Find("spineShadow").gameObject.SetActive(false);
                item.Find("spineHero").gameObject.SetActive(false);
                Text name = item.Find("Text_Name").GetComponent<Text>();
                name.gameObject.SetActive(false);

                Transform levelbg = item.Find("Image_Level");
                if (levelbg != null)
                {
                    levelbg.gameObject.SetActive(false);
                }

                Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
                if (exp != null)
                {
                    exp.gameObject.SetActive(false);
                }
            }
            else
            {
                item.Find("lock").gameObject.SetActive(false);
                item.Find("Raw_Icon").gameObject.SetActive(false);
                item.Find("spineShadow").gameObject.SetActive(true);
                item.Find("spineHero").gameObject.SetActive(true);

                Transform levelbg = item.Find("Image_Level");
                if (levelbg != null)
                {
                    levelbg.gameObject.SetActive(true);
                    Text level = levelbg.Find("Text").GetComponent<Text>();
                    if (level != null)
                    {
                        level.text = "Lv." + (user_data.gLv + 1);
                    }
                }

                Text name = item.Find("Text_Name").GetComponent<Text>();
                name.gameObject.SetActive(true);

                Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
                if (exp != null)
                {
                    exp.gameObject.SetActive(true);
                    int curLvExp = 0;
                    if (user_data.gLv > 0)
                    {
                        curLvExp = PopupHeroRoom.s_expPerLevel[user_data.gLv - 1];
                    }
                    float gExp = user_data.gExp - curLvExp;
                    if (PopupHeroRoom.s_expGapPerLevel.Length > user_data.gLv)
                    {
                        exp.value = gExp / PopupHeroRoom.s_expGapPerLevel[user_data.gLv];
                    }
                    else
                    {
                        exp.value = 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same as update_mercenary_slot, applied to the change panel's mercenary slot.
    /// </summary>
    private void update_mercenary_2()
    {
        int id = Globals.instance().firstMercenaryIndex;
        if (id < 1 || m_stageInfo.disableSummon)
        {
            lock_mercenary(m_mercenarySlot2, true);
            return;
        }

        UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Mercenary", false);
        if (user_data == null)
        {
            lock_mercenary(m_mercenarySlot2);
            return;
        }

        Transform item = m_mercenarySlot2;

        Transform mercenary_lock = item.Find("lock");
        if (mercenary_lock != null)
        {
            mercenary_lock.gameObject.SetActive(false);
        }

        RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(true);
            raw_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + id, "/Picture/");
        }

        Transform levelbg = item.Find("Image_Level");
        levelbg.gameObject.SetActive(true);
        Text level = levelbg.Find("Text").GetComponent<Text>();
        if (level != null)
        {
            level.text = "Lv." + user_data.gLv;
        }

        Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
        if (exp != null)
        {
            exp.gameObject.SetActive(true);
            exp.value = user_data.gLv / 10f;
        }
    }

    /// <summary>
    /// Hides the icon, level and exp and shows the lock. The button is disabled only when
    /// _lockButton is true; otherwise its state is left as it was.
    /// </summary>
    private void lock_mercenary(Transform mercenary, bool _lockButton = false)
    {
        Transform mercenary_lock = mercenary.Find("lock");
        if (mercenary_lock != null)
        {
            mercenary_lock.gameObject.SetActive(true);
        }

        Transform raw_icon = mercenary.Find("Raw_Icon");
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(false);
        }

        Transform levelbg = mercenary.Find("Image_Level");
        levelbg.gameObject.SetActive(false);

        Slider exp = mercenary.Find("Slider_Exp").GetComponent<Slider>();
        if (exp != null)
        {
            exp.gameObject.SetActive(false);
        }

        if (_lockButton)
        {
            Button btn = mercenary.GetComponent<Button>();
            if (btn != null)
            {
                btn.interactable = false;
            }
        }
    }

    /// <summary>
    /// Like update_hero_scroll, but a mercenary with a record at level below 1 also counts as
    /// unowned, and owned levels are shown without adding 1.
    /// </summary>
    public void update_mercenary_scroll()
    {
        int count = m_tgMercenaryList.transform.childCount;
        for (int i = 0; i < count; ++i)
        {
            Transform item = m_tgMercenaryList.transform.GetChild(i);
            int id = int.Parse(item.name);

            UnitUserData user_data = DataManager.instance().get_unit_user_data(id, "Mercenary", false);
            if (user_data == null || user_data.gLv < 1)
            {
                if (Globals.instance().m_mercenaryLimit <= i)
                {
                    item.Find("lock").gameObject.SetActive(false);
                    item.Find("Raw_Icon").gameObject.SetActive(true);
                }
                else
                {
                    item.Find("lock").gameObject.SetActive(true);
                    item.Find("Raw_Icon").gameObject.SetActive(false);
                }
                item.Find("check").gameObject.SetActive(false);
                item.Find("spineShadow").gameObject.SetActive(false);
                item.Find("spineHero").gameObject.SetActive(false);

                Transform levelbg = item.Find("Image_Level");
                if (levelbg != null)
                {
                    levelbg.gameObject.SetActive(false);
                }

                Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
                if (exp != null)
                {
                    exp.gameObject.SetActive(false);
                }
            }
            else
            {
                item.Find("lock").gameObject.SetActive(false);
                item.Find("Raw_Icon").gameObject.SetActive(false);
                item.Find("spineShadow").gameObject.SetActive(true);
                item.Find("spineHero").gameObject.SetActive(true);

                Transform levelbg = item.Find("Image_Level");
                if (levelbg != null)
                {
                    levelbg.gameObject.SetActive(true);
                    Text level = levelbg.Find("Text").GetComponent<Text>();
                    if (level != null)
                    {
                        level.text = "Lv." + user_data.gLv;
                    }
                }

                Slider exp = item.Find("Slider_Exp").GetComponent<Slider>();
                if (exp != null)
                {
                    exp.gameObject.SetActive(true);
                    exp.value = user_data.gLv / 10f;
                }
            }
        }
    }

    /// <summary>
    /// Fills up to m_honSoltCount hon slots, capped at 4, from Globals' hon indices; slots with no
    /// index or no owned hon are drawn empty. The locking loop then runs up to index 2. For
    /// example, a count of 2 fills slots 0 and 1 and locks slot 2, while a count of 3 or more locks
    /// nothing.
    /// </summary>
    private void update_hon_2()
    {
        int i = 0;
        for (; i < m_honSoltCount && i < 4; ++i)
        {
            int index = Globals.instance().get_hon_index(i);
            if (index < 1)
            {
                unselect_hon_slot(i);
                continue;
            }

            UnitUserData item_data = DataManager.instance().get_unit_user_data(index, "Hon", false);
            if (item_data == null || item_data.gLv < 1)
            {
                unselect_hon_slot(i);
                continue;
            }

            Transform item = m_selectHonSlot2[i];

            Transform hon_lock = item.Find("lock");
            if (hon_lock != null)
            {
                hon_lock.gameObject.SetActive(false);
            }

            RawImage raw_icon = item.Find("Raw_Icon").GetComponent<RawImage>();
            if (raw_icon != null)
            {
                raw_icon.gameObject.SetActive(true);
                // The hon icon is forced to 100x100 instead of its native size.
                raw_icon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_mon" + index, "/Picture/");
                raw_icon.rectTransform.sizeDelta = new Vector2(100, 100);
            }

            Transform levelbg = item.Find("Image_Level");
            levelbg.gameObject.SetActive(true);
            Text level = levelbg.Find("Text").GetComponent<Text>();
            if (level != null)
            {
                level.text = "Lv." + item_data.gLv;
            }

            Button btn = item.GetComponent<Button>();
            if (btn != null)
            {
                btn.interactable = true;
            }
        }

        for (; i < 3; ++i)
        {
            lock_hon_slot(i);
        }
    }

    /// <summary>
    /// Locked hon slot: lock shown, icon and level hidden, button disabled.
    /// </summary>
    private void lock_hon_slot(int index)
    {
        Transform item = m_selectHonSlot2[index];

        Transform hon_lock = item.Find("lock");
        if (hon_lock != null)
        {
            hon_lock.gameObject.SetActive(true);
        }

        Transform raw_icon = item.Find("Raw_Icon");
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(false);
        }

        Transform levelbg = item.Find("Image_Level");
        levelbg.gameObject.SetActive(false);

        Button btn = item.GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }
    }

    /// <summary>
    /// Empty hon slot: question-mark icon at native size, level hidden, button left clickable.
    /// </summary>
    private void unselect_hon_slot(int index)
    {
        Transform item = m_selectHonSlot2[index];

        Transform hon_lock = item.Find("lock");
        if (hon_lock != null)
        {
            hon_lock.gameObject.SetActive(false);
        }

        Transform raw_icon = item.Find("Raw_Icon");
        if (raw_icon != null)
        {
            raw_icon.gameObject.SetActive(true);
            raw_icon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
            raw_icon.GetComponent<RawImage>().SetNativeSize();
        }

        Transform levelbg = item.Find("Image_Level");
        levelbg.gameObject.SetActive(false);

        Button btn = item.GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = true;
        }
    }

    /// <summary>
    /// Rebuilds the hon list from PopupHeroRoom.s_honList, one card per entry at the same position.
    /// Each card's m_index is set before the item check, so on_click_hon_list can map any row back
    /// to its list entry.
    /// </summary>
    private void refresh_hon_list()
    {
        m_honList.m_noOfItems = PopupHeroRoom.s_honList.Length;
        m_honList.initialize_list(true);
        Transform content = m_honList.m_scrollContent.transform;
        for (int i = 0; i < content.childCount; ++i)
        {
            ScrollViewItem scrollItem = content.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == scrollItem)
            {
                continue;
            }

            int id = PopupHeroRoom.s_honList[i];
            UnitUserData item_data = DataManager.instance().get_unit_user_data(id, "Hon", true);

            scrollItem.m_index = i;
            // Entries whose item info has an id of 0 or less keep their index but get no card
            // setup or click handler.
            if (ItemInfoLoader.instance().find_item_by_id(item_data.id, "Hon").id <= 0)
            {
                continue;
            }

            Transform cardObject = scrollItem.transform.Find("Image_Card");
            if (null != cardObject)
            {
                ItemCard card = cardObject.GetComponent<ItemCard>();
                if (card)
                {
                    card.init_hon_with_name(item_data);
                }

                Button createButton = cardObject.GetComponent<Button>();
                if (null != createButton)
                {
                    // The loop value is copied into a local so each listener captures its own
                    // index. RemoveAllListeners stops handlers from stacking when a reused card is
                    // bound again.
                    int index = i;
                    createButton.onClick.RemoveAllListeners();
                    createButton.onClick.AddListener(() => { on_click_hon_list(index); });
                }
            }

            // The row's count field receives the hon's gExp value.
            scrollItem.m_count = item_data.gExp;
        }
    }
}
