/*
 * Runs a lobby popup with four tabs chosen by an integer type: hero info (1), hero growth (2), Hon
 * (3) and mercenary (4). update_ui stores the type and calls that tab's refreshers, which read
 * unit records from DataManager and the static level tables below, then fill in texts, sliders,
 * Spine avatars and scroll lists. On the growth tab, food units move one at a time between
 * m_curFoods and m_selectedFoods (at most 6 distinct ids) while the exp and gold preview updates;
 * on_btn_eat_food then applies them. Every upgrade or eat checks caps and gold, changes the unit
 * record, sets m_dirty5, calls save_etc and deducts gold. OnEnable spreads this setup over several
 * frames and then shows tutorial pointers based on PlayerPrefs flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

/// <summary>
/// Inspector-wired UI references for each tab, plus the private selection state that the handlers
/// below read and change.
/// </summary>
public class PopupHeroRoom : PopupBase
{
    //--Hero
    public static ObscuredInt[] s_expGapPerLevel = new ObscuredInt[] { 100, 200, 300, 500, 800, 1000, 1500, 2000, 2500 };
    /// <summary>
    /// Running totals of the gaps above: each entry is the previous entry plus the gap, e.g. 300 =
    /// 100+200 and 600 = 300+300. Index 8 (8900) is the exp ceiling checked by both food handlers,
    /// and reaching it gives gLv 9, which the exp bars display as "Max".
    /// </summary>
    public static ObscuredInt[] s_expPerLevel = new ObscuredInt[] { 100, 300, 600, 1100, 1900, 2900, 4400, 6400, 8900 };

    /// <summary>
    /// Same gap layout as the hero table, but for pet levels.
    /// </summary>
    public static ObscuredInt[] s_expGapPerPetLevel = new ObscuredInt[] { 150, 250, 450 };
    /// <summary>
    /// Running totals of the pet gaps: 150, 150+250 = 400, 400+450 = 850.
    /// </summary>
    public static ObscuredInt[] s_expPerPetLevel = new ObscuredInt[] { 150, 400, 850 };

    //--Honmuns
    public static ObscuredInt[] s_needCardPerHonLevel = new ObscuredInt[] { 1, 3, 6, 9, 12, 15, 18, 21, 24, 27 };
    /// <summary>
    /// Gold charged for a Hon upgrade, indexed by the current gLv. Unlocking from level 0 costs
    /// nothing.
    /// </summary>
    public static ObscuredInt[] s_needGoldPerHonLevel = new ObscuredInt[] { 0, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 5000 };
    /// <summary>
    /// Growth rate passed to add_growth_data in update_hon_info, indexed by gLv-1. A Hon at gLv 4
    /// therefore grows at 0.4.
    /// </summary>
    public static ObscuredFloat[] s_statRatePerHonLevel = new ObscuredFloat[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };
    /// <summary>
    /// Maps a list position (m_curHonIndex and the scroll child index) to the Hon id used for data
    /// lookups, the "mon{id}" text keys and the "M{id:D2}" skeleton. For example, position 3 gives
    /// id 5, which loads "M05".
    /// </summary>
    public static int[] s_honList = { 1, 2, 3, 5, 6, 7, 8, 12, 13, 14, 15, 20, 23, 24, 25 };
    
    //--Mercenary
    public static ObscuredInt[] s_needGoldPerMerLevel = new ObscuredInt[] { 0, 1500, 2000, 2500, 2500, 3000, 3000, 3500, 3500, 4000 };

    // ------------------------------------------------ hero ------------------------------------------------

    public Toggle     m_toggleHero;
    public Toggle     m_toggleMercenary;

    //--Info
    public ToggleGroup    m_selectHero;
    public GameObject     m_heroInfo;
    public GameObject     m_heroGrowup;
    public GameObject     m_heroDetail;
    public TextMeshProUGUI    m_level;
    public RawImage           m_rawAvatarBG;
    public SkeletonGraphic    m_avatar;
	public SkeletonGraphic    m_shadow;
	public Text   m_name;
    public Text   m_description;
    public Slider m_heroExp;
    public TextMeshProUGUI    m_txtHeroExp;
    public TextMeshProUGUI    m_hp;
    public Slider             m_sliderHP;
    public TextMeshProUGUI    m_attack;
    public Slider             m_sliderAttack;
    public GameObject         m_bow;
    public TextMeshProUGUI    m_attackBow;
    public Slider             m_sliderBow;
    public TextMeshProUGUI    m_defence;
    public Slider             m_sliderDefence;
    public TextMeshProUGUI    m_magicDefence;
    public Slider             m_sliderMagicDefence;
    public TextMeshProUGUI    m_mobility;
    public Slider             m_sliderMobility;
    public RawImage   m_skillIcon1;
    public Text       m_skillName1;
    public Text       m_skillDesc1;
    public Text       m_skillType1;
    public Text       m_skillOpen1;
    public RawImage   m_skillIcon2;
    public Text       m_skillName2;
    public Text       m_skillDesc2;
    public Text       m_skillType2;
    public Text       m_skillOpen2;
    public RawImage   m_skillIcon3;
    public Text       m_skillName3;
    public Text       m_skillDesc3;
    public Text       m_skillType3;
    public Text       m_skillOpen3;
    public Text       m_skillDetail;
    /// <summary>
    /// 1-based hero id, matching the numeric names of the toggles under m_selectHero.
    /// </summary>
    private int                         m_curHeroIndex = 1;
    /// <summary>
    /// Animation names of the current hero avatar other than idle, death and revive. A tap on the
    /// avatar plays one of these at random.
    /// </summary>
    private List<string>                m_listHeroMotion = new List<string>();

    //--Growth
    public Slider         m_heroExpG;
    public TextMeshProUGUI            m_txtHeroExpG;
    public Slider         m_heroExpNext;
    public TextMeshProUGUI                m_txtHeroExpNext;
    //--Food
    public DynamicScrollView               m_foodList;
    public TextMeshProUGUI         m_txtNeedGold;
    public TextMeshProUGUI         m_txtSumExp;
    public Button                 m_btnEatFoods;
    public SkeletonGraphic        m_spineEff;
    /// <summary>
    /// Fixed slots that show the selected foods. refresh_selected_food addresses indexes 0 to 5, so
    /// this array must hold at least 6 entries.
    /// </summary>
    public ScrollViewItem[] m_itemSelectedFoods;

	private Toggle m_curHero;
	/// <summary>
	/// Foods the player can still pick. Their counts go down as units are selected and up as units
	/// are returned, and the list is reloaded from user data on enable and after eating.
	/// </summary>
	private List<ItemUserData> m_curFoods;
    /// <summary>
    /// One entry per selected food id, with the number of units picked; at most 6 entries.
    /// </summary>
    private List<ItemUserData> m_selectedFoods;

	// ------------------------------------------------ pet ------------------------------------------------

    private Toggle              m_curHero2;
    private Toggle              m_curPet;
    private int                 m_curHero2Index = 1;
    private List<string>       m_listPetMotion = new List<string>();
    private List<ItemUserData>  m_selectedPetFoods;

    // ------------------------------------------------ hon ------------------------------------------------

    public RawImage           m_rawHonBG;
    public SkeletonGraphic    m_spineHon;
    public Text   m_nameHon;
    public Text   m_descriptionHon;
    public Text   m_honCost;
    public Text   m_honLevel;
    public GameObject[]   m_honStars;
    public Text   m_hpHon;
    public Text   m_attackHon;
    public GameObject     m_bowHon;
    public Text   m_attackBowHon;
    public Text   m_defenceHon;
    public Text   m_magicDefenceHon;
    public Text   m_mobilityHon;
    /// <summary>
    /// Position in s_honList, not a Hon id; it starts at 0.
    /// </summary>
    private int                     m_curHonIndex;
    private List<string>           m_listHonMotion = new List<string>();

    public DynamicScrollView m_honList;

    private Toggle                  m_curHon;
    private List<ItemUserData>      m_curHonFoods;
    private List<ItemUserData>      m_selectedHonFoods;

    public TextMeshProUGUI            m_txtHonNeedGold;
    public Button                     m_btnHonUpgrade;

    // ------------------------------------------------ mercenary ------------------------------------------------

    public SkeletonGraphic    m_mercenaryAvatar;
    public SkeletonGraphic    m_mercenaryShadow;
    public Button m_mercenarySelect;
    public Text   m_mercenarySelectText;
    public Text   m_mercenaryName;
    public Text   m_mercenaryDescription;
    public Text   m_mercenaryLevel;
    public Text   m_mercenaryHp;
    public Text   m_mercenaryAttack;
    public GameObject   m_mercenaryBow;
    public Text   m_mercenaryAttackBow;
    public Text   m_mercenaryDefence;
    public Text   m_mercenaryMagicDefence;
    public Text   m_mercenaryNumOfMan;
    public Text   m_mercenaryDuration;
    public DynamicScrollView       m_mercenaryList;
    public TextMeshProUGUI            m_txtMercenaryNeedGold;
    public Button                     m_btnMercenaryUpgrade;

    /// <summary>
    /// 1-based mercenary id. Its scroll child index is the id minus 1.
    /// </summary>
    private int m_curMercenaryIndex = 1;
    private List<string> m_listMercenaryMotion = new List<string>();

    /// <summary>
    /// Tab last passed to update_ui (1 to 4). OnEnable reopens this tab.
    /// </summary>
    private int m_type = 1;

    /// <summary>
    /// Decides whether switching heroes redraws the info panel (true) or the growth panel (false).
    /// update_ui sets it for tabs 1 and 2.
    /// </summary>
    public bool isHeroInfo { get; set; }
    public bool isPetInfo { get; set; }
    public bool isHonInfo { get; set; }

    #region Standard monobehaviour
    private void Awake()
    {
    }

    public void OnEnable()
    {
        StartCoroutine(co_on_enable());
    }

    /// <summary>
    /// Each "yield return null" moves the next step to the following frame. The hero list is
    /// refreshed first, then the food selection is reset, and then the stored tab is redrawn. After
    /// one second a tutorial flag of 1 or 2 is raised to 3 and saved, so its pointer appears only
    /// on the first opening that sees the flag. The mercenary flag is checked only when the hero
    /// flag is not pending.
    /// </summary>
    private IEnumerator co_on_enable()
    {
        yield return null;

        TutorialProc.instance().hide();

        yield return null;

        update_hero_scroll();

        yield return null;

        // Reloading foods and clearing the selection throws away any picks that were not eaten
        // before the popup was last closed.
        m_curFoods = DataManager.instance().m_userData.get_item_list("Food");
        m_selectedFoods = new List<ItemUserData>();
        m_btnEatFoods.interactable = false;
        m_txtNeedGold.text = "0";
        m_txtSumExp.text = "+Exp\n0";

        isPetInfo = false;
        m_selectedPetFoods = new List<ItemUserData>();

        yield return null;

        update_ui(m_type);

        yield return new WaitForSeconds(1.0f);

        if (PlayerPrefs.GetInt("tuto_get_hero") == 1 || PlayerPrefs.GetInt("tuto_get_hero") == 2)
        {
            PlayerPrefs.SetInt("tuto_get_hero", 3);
            PlayerPrefs.Save();

            // Turns the hero toggle on when the popup reopened on the Hon or mercenary tab, so the
            // pointer lands on a visible list.
            if (m_type != 1 && m_type != 2)
            {
                m_toggleHero.isOn = true;
            }

            // Hero toggles are named by hero id, so the id saved with the tutorial flag finds the
            // new hero directly. If it is not found, the pointer falls back to the whole toggle
            // group.
            Transform trnNewHero = m_selectHero.transform.Find(PlayerPrefs.GetInt("tuto_get_hero_id").ToString());
            if (trnNewHero)
            {
                TutorialProc.instance().point2(trnNewHero.position, TutorialProc.TUTO.PNT_SELECT_HERO);
            }
            else
            {
                TutorialProc.instance().point2(m_selectHero.transform.position, TutorialProc.TUTO.PNT_SELECT_HERO);
            }
        }
        else if (PlayerPrefs.GetInt("tuto_get_mercenary") == 1 || PlayerPrefs.GetInt("tuto_get_mercenary") == 2)
        {
            PlayerPrefs.SetInt("tuto_get_mercenary", 3);
            PlayerPrefs.Save();

            TutorialProc.instance().point2(m_toggleMercenary.transform.position, TutorialProc.TUTO.PNT_SELECT_MERCENARY);
        }
    }

    public void OnDisable()
    {
    }
    #endregion

    #region Common
    /// <summary>
    /// Toggles fire on both on and off, and only the on event is handled. The toggle name is parsed
    /// as a hero id. An id above Globals.m_heroLimit turns the previous toggle back on, undoing the
    /// choice; for example, with a limit of 3, clicking "5" brings back the last hero.
    /// </summary>
    public void on_btn_select_hero(Toggle _toggle)
    {
        if (!_toggle.isOn)
        {
            return;
        }

        //--Check limitation
        int iSelectedIndex = int.Parse(_toggle.name);
        if (Globals.instance().m_heroLimit < iSelectedIndex)
        {
            if (null != m_curHero)
            {
                m_curHero.isOn = true;
            }

            return;
        }
        //--End

        TutorialProc.instance().hide();

        m_curHero = _toggle;

        update_hero_ui(iSelectedIndex);
    }

    /// <summary>
    /// Redraws the header and the info panel for the hero already selected, without changing
    /// m_curHeroIndex.
    /// </summary>
    public void on_btn_selected_hero()
    {
        update_hero();

        update_hero_info();
    }
    #endregion

    #region Warrior
    /// <summary>
    /// The text key is "hero" followed by the current id and _key. For example, hero 2 with _key
    /// "_d" reads "hero2_d".
    /// </summary>
    public void on_btn_skill_detail(string _key)
    {
        m_heroDetail.SetActive(true);
        string strKey = "hero" + m_curHeroIndex + _key;
        m_skillDetail.text = LocalTextLoader.instance().get_string(strKey);
    }
    #endregion

    #region growth
    /// <summary>
    /// _index is both the position in m_curFoods and the scroll child index, because refresh_food
    /// binds them one to one. The gold and exp sums cover the foods already selected, not the one
    /// being clicked. The click is turned away if that gold is more than the player owns, or if
    /// that exp added to the hero's gExp goes past 8900. Otherwise one unit moves from m_curFoods
    /// into m_selectedFoods.
    /// </summary>
    public void on_click_food(int _index)
    {
        Transform trnChild = m_foodList.m_scrollContent.transform.GetChild(_index);
        if (null == trnChild)
        {
            return;
        }

        ScrollViewItem si = trnChild.GetComponent<ScrollViewItem>();
        // The count shown on the cell must match the data count. If it does not, the cell is out
        // of date and the click is ignored.
        if (si.m_count != m_curFoods[_index].cnt)
        {
            return;
        }

        ItemUserData iudFood = m_curFoods[_index];

        int iSumExp = 0;
        int iSumGold = 0;
        for (int i = 0; i < m_selectedFoods.Count; i++)
        {
            ItemUserData iudSelectedFood = m_selectedFoods[i];
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(iudSelectedFood.id, "Food");
            // Foods missing from the item table, or lacking an exp or need_gold stat, add nothing
            // to the totals.
            if (0 >= ii.id)
            {
                continue;
            }

            if (!ii.dicStat.ContainsKey("exp"))
            {
                continue;
            }

            if (!ii.dicStat.ContainsKey("need_gold"))
            {
                continue;
            }

            // Exp and gold scale with the units picked: food exp 50 with cnt 3 adds 150.
            iSumExp += int.Parse(ii.dicStat["exp"]) * (int)iudSelectedFood.cnt;
            iSumGold += int.Parse(ii.dicStat["need_gold"]) * (int)iudSelectedFood.cnt;
        }

        if ((int)Globals.instance().curGold < iSumGold)
        {
            PopupOkCancel.instance().show_msg_popup(
                LocalTextLoader.instance().get_string("need_more_gold"), 
                gameObject, true,
                "moreGold", 
                delegate()
                {
                    PopupShop.on_btn_s_go_shop_gold();
                }
            );

            return;
        }

        UnitUserData uud = DataManager.instance().get_unit_user_data(m_curHeroIndex, "Hero", false);
        float fexp = uud.gExp + iSumExp;
        // 8900 is s_expPerLevel[8], the total exp at the top level.
        if (fexp > s_expPerLevel[8])
        {
            SoundPool.instance().play_sound("ui_memu_click2");
            return;
        }

        ItemUserData iud = null;
        // Looks for an existing selection entry with the same id. Only one entry per id is ever
        // added, so at most one match is found.
        for (int i = 0; i < m_selectedFoods.Count; i++)
        {
            if (m_selectedFoods[i].id == iudFood.id)
            {
                iud = m_selectedFoods[i];
            }
        }

        // A new distinct id is refused once 6 are selected. More units of an id that is already
        // selected are still accepted.
        if (null == iud && 6 <= m_selectedFoods.Count)
        {
            PopupOkCancel.instance().show_msg_popup(
                LocalTextLoader.instance().get_string("select_food_limit"), gameObject, false,
                "select_food_limit");

            return;
        }

        if (null == iud)
        {
            iud = new ItemUserData(iudFood.id, iudFood.type, 1, 0);
            m_selectedFoods.Add(iud);
        }
        else
        {
            iud.cnt++;
        }

        m_btnEatFoods.interactable = 0 < m_selectedFoods.Count;

        // Both the shown count and the data count go down, so the guard at the top still holds on
        // the next click.
        si.m_count--;

        iudFood.cnt--;
        // Removing an empty entry shifts the later indexes down. update_hero_growth rebuilds the
        // cells and their click indexes to match.
        if (0 >= iudFood.cnt)
        {
            m_curFoods.Remove(iudFood);
        }

        update_hero_growth();
    }

    /// <summary>
    /// Does the reverse of on_click_food. _index is the slot and the position in m_selectedFoods.
    /// One unit goes back into m_curFoods, either onto an entry with the same id or as a new entry
    /// with count 1 added at the end, so a food that was fully picked comes back last in the list.
    /// </summary>
    public void on_click_selected_food(int _index)
    {
        if (_index >= this.m_itemSelectedFoods.Length)
        {
            return;
        }

        ScrollViewItem si = this.m_itemSelectedFoods[_index];
        if (si.m_count != m_selectedFoods[_index].cnt)
        {
            return;
        }

        ItemUserData iud = m_selectedFoods[_index];

        si.m_count--;
        iud.cnt--;

        if (0 >= iud.cnt)
        {
            m_selectedFoods.Remove(iud);
        }

        m_btnEatFoods.interactable = 0 < m_selectedFoods.Count;

        ItemUserData iudAdd = null;
        for (int i = 0; i < m_curFoods.Count; i++)
        {
            if (m_curFoods[i].id == iud.id)
            {
                iudAdd = m_curFoods[i];
                iudAdd.cnt++;
            }
        }

        if (null == iudAdd)
        {
            iudAdd = new ItemUserData(iud.id, iud.type, 1, 0);
            m_curFoods.Add(iudAdd);
        }

        update_hero_growth();
    }

    /// <summary>
    /// Sums exp entry by entry onto the hero's gExp. If the running total passes 8900 and is still
    /// at least 8900 after taking off one unit of the current food, the whole eat is cancelled. So
    /// only one unit may overshoot the cap. For example, gExp 8850 plus one food worth 100 gives
    /// 8950, and 8850 &lt; 8900, so it is accepted; two such units give 9050, and 8950 &gt;= 8900,
    /// so it is refused.
    /// </summary>
    public void on_btn_eat_food()
    {
        if (0 == m_selectedFoods.Count)
        {
            SoundPool.instance().play_sound("ui_memu_click2");
            return;
        }

        UnitUserData uud = DataManager.instance().get_unit_user_data(m_curHeroIndex, "Hero", false);
        float fexp = uud.gExp;
        int iSumExp = 0;
        int iSumGold = 0;
        for (int i = 0; i < m_selectedFoods.Count; i++)
        {
            ItemUserData iud = m_selectedFoods[i];
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(iud.id, "Food");
            if (0 >= ii.id)
            {
                continue;
            }

            if (!ii.dicStat.ContainsKey("exp"))
            {
                continue;
            }

            if (!ii.dicStat.ContainsKey("need_gold"))
            {
                continue;
            }

            int nTmpSumExp = int.Parse(ii.dicStat["exp"]) * (int)iud.cnt;
            fexp += nTmpSumExp;

            if (fexp> s_expPerLevel[8])
            {
                if (fexp - int.Parse(ii.dicStat["exp"]) >= s_expPerLevel[8])
                {
                    SoundPool.instance().play_sound("ui_memu_click2");
                    return;
                }
            }

            iSumExp += nTmpSumExp;
            iSumGold += int.Parse(ii.dicStat["need_gold"]) * (int)iud.cnt;
        }

        // Gold is checked only after the exp check passes. Nothing is changed on either failure.
        if ((int)Globals.instance().curGold < iSumGold)
        {
            PopupOkCancel.instance().show_msg_popup(
                LocalTextLoader.instance().get_string("need_more_gold"), 
                gameObject, true,
                "moreGold",
                delegate()
                {
                    PopupShop.on_btn_s_go_shop_gold();
                }
            );

            return;
        }

        uud.gExp += iSumExp;
        // Scans from the current level upward and sets gLv to i+1 for each total that is reached.
        // The totals rise, so the last hit is the highest level. For example, gExp 650 from gLv 2
        // hits 600 at i=2, giving gLv 3, and misses 1100.
        for (int i = uud.gLv; i < s_expPerLevel.Length; i++)
        {
            if (s_expPerLevel[i] <= uud.gExp)
            {
                uud.gLv = i + 1;
            }
        }
        // Each commit in this file sets this flag just before save_etc.
        DataManager.instance().m_userData.m_dirty5 = true;

        m_spineEff.gameObject.SetActive(true);

        // The eaten foods are removed from the inventory. m_curFoods is then reloaded from user
        // data, because the local counts were changed while picking.
        DataManager.instance().m_userData.delete_food(m_selectedFoods);
        DataManager.instance().save_etc();

        Globals.instance().curGold -= iSumGold;

        FacebookManager.instance().ReportSpentGolds("hero_eat_food", iSumGold);

        m_curFoods = DataManager.instance().m_userData.get_item_list("Food");
        m_selectedFoods.Clear();

        m_txtNeedGold.text = "0";
        m_txtSumExp.text = "+Exp\n0";

        // Redraws the growth tab (which also sets isHeroInfo false) and then the hero list, so the
        // new level shows in both.
        update_ui(2);
        update_hero_scroll();
    }

    public void on_btn_hero_clicked()
    {
        // The int overload of Random.Range excludes its upper bound, so every listed motion can be
        // picked. The motion plays once, and idle is queued to loop after it.
        int iMotionIndex = Random.Range(0, m_listHeroMotion.Count);
        m_avatar.AnimationState.SetAnimation(0, m_listHeroMotion[iMotionIndex], false);
        m_avatar.AnimationState.AddAnimation(0, "idle", true, 0);
    }
    #endregion

    #region Hon
    /// <summary>
    /// Turns off the highlight on the child at m_curHonIndex and turns it on for the clicked child.
    /// This works because refresh_hon_list sets each child's m_index to its position, which matches
    /// the s_honList position.
    /// </summary>
    public void on_click_hon_list(int _index)
    {
        Transform trnChild = m_honList.m_scrollContent.transform.GetChild(_index);
        if (null == trnChild)
        {
            return;
        }

        ScrollViewItem ci = trnChild.GetComponent<ScrollViewItem>();

        //--old select off
        Transform trnOldHon = m_honList.m_scrollContent.transform.GetChild(m_curHonIndex);
        if (trnOldHon)
        {
            Transform trnOldCheck = trnOldHon.Find("Image_Select");
            if (trnOldCheck)
            {
                trnOldCheck.gameObject.SetActive(false);
            }
        }
        //--end

        //--new select on
        Transform trnCheck = trnChild.Find("Image_Select");
        if (trnCheck)
        {
            trnCheck.gameObject.SetActive(true);
        }
        //--end

        update_hon_ui(ci.m_index);
    }

    /// <summary>
    /// Upgrades the selected Hon. It needs a valid item entry, a level below 10, enough pieces for
    /// the current level and enough gold; a failed check returns without changes, except that a
    /// gold shortage opens the shop prompt. On success it spends the pieces and the gold, raises
    /// gLv by one and refreshes the panel and list.
    /// </summary>
    public void on_btn_upgrade_hon()
    {
        //--valification of realtime updated data id.
        int iHonId = s_honList[m_curHonIndex];
        _ItemInfo honItemInfo = ItemInfoLoader.instance().find_item_by_id(iHonId, "Hon");
        if (0 >= honItemInfo.id)
        {
            return;
        }
        //--end

        UnitUserData udHon = DataManager.instance().get_unit_user_data(iHonId, "Hon", true);

        // Level 10 is the cap; the Hon tables hold 10 entries indexed by gLv.
        if (10 <= (int)udHon.gLv)
        {
            return;
        }

        // The pieces are items of type "HonPiece" that share the Hon's id.
        ItemUserData item = DataManager.instance().m_userData.find_item(iHonId, "HonPiece", true);
        int iNeedItem = (int)s_needCardPerHonLevel[(int)udHon.gLv];
        if ((int)item.cnt < iNeedItem)
        {
            return;
        }

        int iNeedGold = (int)s_needGoldPerHonLevel[(int)udHon.gLv];
        if ((int)Globals.instance().curGold < iNeedGold)
        {
            PopupOkCancel.instance().show_msg_popup(
                LocalTextLoader.instance().get_string("need_more_gold"),
                gameObject, true,
                "moreGold",
                delegate()
                {
                    PopupShop.on_btn_s_go_shop_gold();
                }
            );

            return;
        }

        // gExp adds up the pieces spent. At level 1 it is reset to 1 first, so going from 1 to 2
        // leaves gExp at 1+3 = 4. refresh_hon_list copies this value into the cell's m_count.
        if (1 == (int)udHon.gLv)
        {
            udHon.gExp = 1;
        }

        udHon.gExp += iNeedItem;
        udHon.gLv += 1;
        DataManager.instance().m_userData.m_dirty5 = true;

        DataManager.instance().m_userData.delete_item(item, iNeedItem);
        DataManager.instance().save_etc();

        Globals.instance().curGold -= iNeedGold;

        FacebookManager.instance().ReportSpentGolds("upgrade_hon", iNeedGold);

        m_txtHonNeedGold.text = "0";
        update_hon();
        update_hon_info();

        refresh_hon_list();
    }

    public void on_btn_hon_clicked()
    {
        int iMotionIndex = Random.Range(0, m_listHonMotion.Count);
        m_spineHon.AnimationState.SetAnimation(0, m_listHonMotion[iMotionIndex], false);
        m_spineHon.AnimationState.AddAnimation(0, "idle", true, 0);
    }
    #endregion

    #region Mercenary
    /// <summary>
    /// Mercenaries at level 0 cannot be upgraded here, and level 10 is the cap. The gold spent is
    /// added to gExp. After saving, a pooled level-up effect is played on the avatar and the panel
    /// is redrawn with stat-change tweens.
    /// </summary>
    public void on_btn_upgrade_mercenary()
    {
        int iIndex = m_curMercenaryIndex;
        UnitUserData udMercenary = DataManager.instance().get_unit_user_data(iIndex, "Mercenary", true);

        if (10 <= (int)udMercenary.gLv)
        {
            return;
        }

        if (0 >= (int)udMercenary.gLv)
        {
            return;
        }

        _ItemInfo merItemInfo = ItemInfoLoader.instance().find_item_by_id(udMercenary.id, "Mercenary");
        if (0 >= merItemInfo.id)
        {
            return;
        }

        int iNeedGold = (int)s_needGoldPerMerLevel[(int)udMercenary.gLv];
        if ((int)Globals.instance().curGold < iNeedGold)
        {
            PopupOkCancel.instance().show_msg_popup(
                LocalTextLoader.instance().get_string("need_more_gold"),
                gameObject, true,
                "moreGold",
                delegate()
                {
                    PopupShop.on_btn_s_go_shop_gold();
                }
            );

            return;
        }

        udMercenary.gExp += iNeedGold;
        udMercenary.gLv++;
        DataManager.instance().m_userData.m_dirty5 = true;
        DataManager.instance().save_etc();

        Globals.instance().curGold -= iNeedGold;

        FacebookManager.instance().ReportSpentGolds("upgrade_mercenary", iNeedGold);

        // The effect is parented under the avatar at local zero, so it plays on the mercenary.
        // Passing false to SetParent keeps its local position rather than its world position.
        GameObject eff = PrefabPool.instance().pop_unit("EFF_LvUP_Lobby", "prefab", "/Effect/");
        eff.transform.SetParent(m_mercenaryAvatar.transform, false);
        eff.transform.localPosition = Vector3.zero;
        eff.SetActive(true);
        PrefabPool.instance().return_to_pool("EFF_LvUP_Lobby", eff, 1.0f);

        m_txtMercenaryNeedGold.text = "0";
        update_mercenary();
        // true makes update_mercenary_info compare the stats with the previous level and pop the
        // labels that changed.
        update_mercenary_info(true);

        refresh_mercenary_list();
    }

    public void on_btn_mercenary_clicked()
    {
        int iMotionIndex = Random.Range(0, m_listMercenaryMotion.Count);
        m_mercenaryAvatar.AnimationState.SetAnimation(0, m_listMercenaryMotion[iMotionIndex], false);
        m_mercenaryAvatar.AnimationState.AddAnimation(0, "idle", true, 0);
    }

    /// <summary>
    /// Child indexes are 0-based and mercenary ids are 1-based, so the old highlight is child
    /// m_curMercenaryIndex - 1 and the new id is ci.m_index + 1. The motion list is rebuilt from
    /// the loaded avatar here because update_mercenary returns early when the same mercenary is
    /// clicked again.
    /// </summary>
    public void on_click_mercenary_list(int _index)
    {
        Transform trnChild = m_mercenaryList.m_scrollContent.transform.GetChild(_index);
        if (null == trnChild)
        {
            return;
        }

        ScrollViewItem ci = trnChild.GetComponent<ScrollViewItem>();

        //--old select off
        Transform trnOldMercenary = m_mercenaryList.m_scrollContent.transform.GetChild(m_curMercenaryIndex - 1);
        if (trnOldMercenary)
        {
            Transform trnOldCheck = trnOldMercenary.Find("Image_Card/Image_Select");
            if (trnOldCheck)
            {
                trnOldCheck.gameObject.SetActive(false);
            }
        }
        //--end

        //--new select on
        Transform trnCheck = trnChild.Find("Image_Card/Image_Select");
        if (trnCheck)
        {
            trnCheck.gameObject.SetActive(true);
        }
        //--end

        m_listMercenaryMotion.Clear();

        ExposedList<Spine.Animation> anim = m_mercenaryAvatar.SkeletonData.Animations;
        for (int i = 0; i < anim.Count; i++)
        {
            Spine.Animation it = anim.Items[i];
            if (it.Name == "idle" || it.Name == "death" || it.Name == "revive")
            {
                continue;
            }
            m_listMercenaryMotion.Add(it.Name);
        }

        update_mercenary(ci.m_index + 1);
    }
    #endregion

    #region update_ui
    /// <summary>
    /// Stores the tab and shows the hero selector (the toggle group's grandparent) only on tabs 1
    /// and 2. Both hero tabs run update_hero before their panel refresh, because update_hero hides
    /// the next-level bar that update_hero_growth may show again.
    /// </summary>
    public void update_ui(int _type)
    {
        m_type = _type;

        m_selectHero.transform.parent.parent.gameObject.SetActive(_type == 1 || _type == 2);

        //--HeroUpgrade or HeroGrowth
        if (1 == _type)
        {
            Globals.instance().on_open_hero();
            update_hero();
            isHeroInfo = true;
            update_hero_info();
        }
        else if (2 == _type)
        {
            Globals.instance().on_open_hero();
            update_hero();
            isHeroInfo = false;
            update_hero_growth();
        }
        //--End
        //--Honmuns
        else if (3 == _type)
        {
            Globals.instance().on_open_hon();
            update_hon();
            update_hon_info();
            refresh_hon_list();
        }
        //--End
        //--Mercenary
        else if (4 == _type)
        {
            TutorialProc.instance().hide();
            Globals.instance().on_open_mercenary();
            update_mercenary();
            update_mercenary_info(false);
            refresh_mercenary_list();
        }
        //--End
    }
    #endregion

    #region hero
    /// <summary>
    /// Does nothing when the hero has not changed. Otherwise it clamps the id to the hero limit,
    /// redraws the header and then redraws the info panel or the growth panel according to
    /// isHeroInfo.
    /// </summary>
    private void update_hero_ui(int _index)
    {
        if (m_curHeroIndex == _index)
        {
            return;
        }

        m_curHeroIndex = _index;

        //--Check limitation
        if (Globals.instance().m_heroLimit < m_curHeroIndex)
        {
            m_curHeroIndex = Globals.instance().m_heroLimit;
        }
        //--End

        update_hero();

        //--info
        if (isHeroInfo)
        {
            update_hero_info();
        }
        //--growth
        else
        {
            update_hero_growth();
        }
        //--End
    }

    /// <summary>
    /// Draws the hero header and returns early when the hero has no user record. The skeleton name
    /// is the id padded to two digits, e.g. hero 3 loads "H03". For gLv 0 to 8, both exp bars show
    /// the progress inside the current level; from gLv 9 onward they read "Max". The next-level
    /// preview bar is hidden here and only update_food_exp shows it again.
    /// </summary>
    private void update_hero()
    {
        int iIndex = m_curHeroIndex;
        UnitUserData udHero = DataManager.instance().get_unit_user_data(iIndex, "Hero", false);

        if (udHero == null)
        {
            return;
        }

        m_level.text = "Lv." + (udHero.gLv + 1);

        string strKey = "hero" + iIndex;

        m_rawAvatarBG.texture = BundleManager.instance().load_resource<Texture>("image", "HeroBG_" + iIndex, "/Picture/");
        m_rawAvatarBG.SetNativeSize();

        string skeletonDataName = string.Format("H{0:D2}", iIndex);
        m_avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", skeletonDataName, "/Warrior/");
        m_avatar.Initialize(true);

        m_listHeroMotion.Clear();

        ExposedList<Spine.Animation> anim = m_avatar.SkeletonData.Animations;

        for (int i = 0; i < anim.Count; i++)
        {
            Spine.Animation it = anim.Items[i];
            if (it.Name == "idle" || it.Name == "death" || it.Name == "revive")
            {
                continue;
            }
            m_listHeroMotion.Add(it.Name);
        }

        //--Set Exp
        if (s_expGapPerLevel.Length > (int)udHero.gLv)
        {
            int iRequired = 0;
            if ((int)udHero.gLv > 0)
            {
                iRequired = s_expPerLevel[(int)udHero.gLv - 1];
            }
            float fExp = udHero.gExp - iRequired;
            m_heroExp.value = fExp / s_expGapPerLevel[(int)udHero.gLv];
            // Both the percentage texts read m_heroExp.value, which holds the same fraction as
            // m_heroExpG.
            m_txtHeroExp.text = string.Format(LocalTextLoader.instance().get_string("hero_exp"), (int)(m_heroExp.value * 100));

            m_heroExpG.value = fExp / s_expGapPerLevel[(int)udHero.gLv];
            m_txtHeroExpG.text = string.Format(LocalTextLoader.instance().get_string("hero_exp"), (int)(m_heroExp.value * 100));
        }
        else
        {
            m_heroExp.value = 1.0f;
            m_txtHeroExp.text = "Max";

            m_heroExpG.value = 1.0f;
            m_txtHeroExpG.text = "Max";
        }

        m_heroExpNext.gameObject.SetActive(false);
        m_txtHeroExpNext.text = string.Empty;
        //--Set end

        m_name.text = LocalTextLoader.instance().get_string(strKey + ".name");
        m_description.text = LocalTextLoader.instance().get_string(strKey + ".desc");
    }

    /// <summary>
    /// Fills the stats and skills for the current hero. Its base stats are grown to gLv at rate
    /// 1.0, and each per-level stat array is read at gLv, clamped to its last element. The sliders
    /// scale HP by 2000, average attack by 200 and speed by 100. A non-null fMapMax switches the
    /// attack row to the magic attack arrays.
    /// </summary>
    private void update_hero_info()
    {
        int iIndex = m_curHeroIndex;
        UnitUserData udHero = DataManager.instance().get_unit_user_data(iIndex, "Hero", false);

        if(udHero == null)
        {
            return;
        }

        //--Skill
        string strKey = "hero" + iIndex;
        _Fighter ft = FighterInfoLoader.instance().get_data(strKey);

        _UnitStat us = new _UnitStat();
        us = ft.stat;
		ft.add_growth_data(ref us, (int)udHero.gLv, 1.0f);

        int iStatLevel = (int)udHero.gLv;

        if (iStatLevel >= us.fHp.Length)
        {
            iStatLevel = us.fHp.Length - 1;
        }

        int iHp = (int)us.fHp[iStatLevel];
        m_hp.text = iHp.ToString();
		m_sliderHP.value = (float)iHp / 2000.0f;

        if (us.fMapMax != null)
        {
            iStatLevel = (int)udHero.gLv;

            if (iStatLevel >= us.fMap.Length)
            {
                iStatLevel = us.fMap.Length - 1;
            }

            int iAttack = (int)us.fMap[iStatLevel];
            int iAttackMax = (int)us.fMapMax[iStatLevel];
            m_attack.text = iAttack.ToString() + "~" + iAttackMax.ToString();
            m_sliderAttack.value = (float)(iAttack + iAttackMax) * 0.5f / 200.0f;
        }
        else
        {
            iStatLevel = (int)udHero.gLv;

            if (iStatLevel >= us.fAp.Length)
            {
                iStatLevel = us.fAp.Length - 1;
            }

            int iAttack = (int)us.fAp[iStatLevel];
            int iAttackMax = (int)us.fApMax[iStatLevel];
            m_attack.text = iAttack.ToString() + "~" + iAttackMax.ToString();
            m_sliderAttack.value = (float)(iAttack + iAttackMax) * 0.5f / 200.0f;
        }

        // The bow row appears only when the second skill's weapon is "Arrow" and it has a function
        // entry for its bullet. Otherwise the row is hidden.
        if(ft.info.arrSkills.Length > 1)
        {
            if (ft.info.arrSkills[1].weapon == "Arrow" && ft.info.arrSkills[1].funcs.ContainsKey(ft.info.arrSkills[1].bullet))
            {
                _FuncParam fp = ft.info.arrSkills[1].funcs[ft.info.arrSkills[1].bullet];
                int iGrowth = 0;
                if (ft.info.arrSkills[1].growth.ContainsKey("ap"))
                {
                    // The growth index is the smaller of gLv and the last index, so high levels
                    // reuse the final growth value.
                    int iTmp = ft.info.arrSkills[1].growth["ap"].Length - 1;

                    if(iTmp > (int)udHero.gLv)
                    {
                        iTmp = (int)udHero.gLv;
                    }

                    iGrowth = (int)ft.info.arrSkills[1].growth["ap"][iTmp];
                }

                int iMinAttack = 0;
                // An "aap" parameter, if present, is used for the minimum instead of "ap"; the
                // maximum always comes from "ap_max". Each takes its first element, parsed as int,
                // plus the growth.
                if (fp.param.ContainsKey("aap"))
                {
                    iMinAttack = int.Parse(fp.param["aap"][0]) + iGrowth;
                }
                else
                {
                    iMinAttack = int.Parse(fp.param["ap"][0]) + iGrowth;
                }

                int iMaxAttack = int.Parse(fp.param["ap_max"][0]) + iGrowth;
                m_attackBow.text = iMinAttack.ToString() + "~" + iMaxAttack.ToString();
                m_sliderBow.value = (float)(iMinAttack + iMaxAttack) * 0.5f / 200.0f;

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

        iStatLevel = (int)udHero.gLv;

        if (iStatLevel >= us.fDp.Length)
        {
            iStatLevel = us.fDp.Length - 1;
        }

        // Turns a defence value into percent damage reduction, 100 - 10000/(100+dp). For example,
        // dp 25 gives 100 - 80 = 20%, and dp 100 gives 50%.
        int iDefence = (int)(100.0f - (10000.0f / (100.0f + us.fDp[iStatLevel])));
        m_defence.text = iDefence + "%";
        m_sliderDefence.value = (iDefence / 100.0f);

        iStatLevel = (int)udHero.gLv;

        if (iStatLevel >= us.fMdp.Length)
        {
            iStatLevel = us.fMdp.Length - 1;
        }

        iDefence = (int)(100.0f - (10000.0f / (100.0f + us.fMdp[iStatLevel])));
        m_magicDefence.text = iDefence + "%";
        m_sliderMagicDefence.value = (iDefence / 100.0f);

        iStatLevel = (int)udHero.gLv;

        if (iStatLevel >= us.fSpeed.Length)
        {
            iStatLevel = us.fSpeed.Length - 1;
        }

        int iSpeed = (int)us.fSpeed[iStatLevel];
        m_mobility.text = iSpeed.ToString();
        m_sliderMobility.value = (iSpeed / 100.0f);

        m_skillIcon1.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + strKey + "_1", "/03_Skill/");
        m_skillName1.text = LocalTextLoader.instance().get_string(strKey + ".skill1");
        m_skillType1.text = LocalTextLoader.instance().get_string(strKey + ".skill1_type");
        m_skillDesc1.text = LocalTextLoader.instance().get_string(strKey + ".skill1_detail");
        // Skill 1 is labelled open; skills 2 and 3 always use the not-yet-open label.
        m_skillOpen1.text = LocalTextLoader.instance().get_string("skill_open");

        m_skillIcon2.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + strKey + "_2", "/03_Skill/");
        m_skillName2.text = LocalTextLoader.instance().get_string(strKey + ".skill2");
        m_skillOpen2.text = LocalTextLoader.instance().get_string("skill_open_yet");
        m_skillType2.text = LocalTextLoader.instance().get_string(strKey + ".skill2_type");
        m_skillDesc2.text = LocalTextLoader.instance().get_string(strKey + ".skill2_detail");

        m_skillIcon3.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + strKey + "_3", "/03_Skill/");
        m_skillName3.text = LocalTextLoader.instance().get_string(strKey + ".skill3");
        m_skillOpen3.text = LocalTextLoader.instance().get_string("skill_open_yet");
        m_skillType3.text = LocalTextLoader.instance().get_string(strKey + ".skill3_type");
        m_skillDesc3.text = LocalTextLoader.instance().get_string(strKey + ".skill3_detail");
        //--End
    }
    #endregion

	#region hero_growth

    /// <summary>
    /// The exp preview runs before the lists are rebuilt; both read m_selectedFoods.
    /// </summary>
    private void update_hero_growth() {
        update_food_exp();

        //--Update food list
        refresh_food();
        refresh_selected_food();
        //--End
    }

    /// <summary>
    /// Rebuilds the food scroll with one child per m_curFoods entry, then binds child i to entry i:
    /// picture, count, sale value, grade background and click handler. The child's m_count is set
    /// to the data count, which is what on_click_food compares against.
    /// </summary>
    private void refresh_food()
    {
        m_foodList.m_noOfItems = m_curFoods.Count;
        m_foodList.initialize_list();

        Transform trnContent = m_foodList.m_scrollContent.transform;
        for (int i = 0; i < trnContent.childCount; i++)
        {
            ScrollViewItem si = trnContent.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == si)
            {
                continue;
            }

            si.m_index = i;
            ItemUserData iud = m_curFoods[i];
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(iud.id, "Food");
            if (0 >= ii.id)
            {
                continue;
            }

            //--Update item image
            Image img = si.transform.Find("imgItem").GetComponent<Image>();
            if (null != img)
            {
                img.sprite =
                    BundleManager.instance().load_resource<Sprite>("image", ii.strPicFile, "/03_Item/");
            }
            //--End

            //--Update user's number of the item
            Text txt = si.transform.Find("Count/Text").GetComponent<Text>();
            if (null != txt)
            {
                txt.text = iud.cnt.ToString();
            }

            si.m_count = (int)iud.cnt;
            //--End

            Text txtPrice = si.transform.Find("Price/Text").GetComponent<Text>();
            if (null != txtPrice)
            {
                txtPrice.text = "+" + ii.nSale;
            }

            //--Update select the item
            RawImage selector = si.transform.Find("check").GetComponent<RawImage>();
            if (null != selector)
            {
                selector.gameObject.SetActive(false);
            }

            Button btn = si.transform.Find("imgBG").GetComponent<Button>();
            if (null != btn)
            {
                // C# for loops share one variable across iterations, so the lambda captures a
                // per-iteration copy. Without it, every button would use the final value of i.
                int index = i;
                // Listeners are cleared first, so repeated rebuilds on reused cells do not stack
                // handlers.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => { on_click_food(index); });
                PlaySound ps = btn.GetComponent<PlaySound>();
                if (ps)
                {
                    btn.onClick.AddListener(() => ps.Play());
                }

                // Grades cycle by id: id 1 gives 1, 2 gives 2, 3 gives 3 and 4 gives 1 again.
                int iGrade = ((ii.id - 1) % 3) + 1;
                Image imgGrade = btn.GetComponent<Image>();
                imgGrade.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBg_" + iGrade, "/04_UI/");
            }
            //--End
        }
    }

    /// <summary>
    /// Shows the first m_selectedFoods.Count slots in selection order, with the same visuals as the
    /// food list. Slots with no entry are hidden and marked with m_index -1.
    /// </summary>
    private void refresh_selected_food()
    {
        int i = 0;
        for (; i < m_selectedFoods.Count; i++)
        {
            ScrollViewItem si = m_itemSelectedFoods[i];
            if (null == si)
            {
                continue;
            }

            si.m_index = i;

            si.gameObject.SetActive(true);

            ItemUserData iud = m_selectedFoods[i];
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(iud.id, "Food");
            if (0 >= ii.id)
            {
                continue;
            }

            //--Update item image
            Image img = si.transform.Find("imgItem").GetComponent<Image>();
            if (null != img)
            {
                img.sprite =
                    BundleManager.instance().load_resource<Sprite>("image", ii.strPicFile, "/03_Item/");
            }
            //--End

            //--Update user's number of the item
            Text txt = si.transform.Find("Count/Text").GetComponent<Text>();
            if (null != txt)
            {
                txt.text = iud.cnt.ToString();
            }

            si.m_count = (int)iud.cnt;
            //--End

            Text txtPrice = si.transform.Find("Price/Text").GetComponent<Text>();
            if (null != txtPrice)
            {
                txtPrice.text = "+" + ii.nSale;
            }

            //--Update select the item
            RawImage selector = si.transform.Find("check").GetComponent<RawImage>();
            if (null != selector)
            {
                selector.gameObject.SetActive(false);
            }

            Button btn = si.transform.Find("imgBG").GetComponent<Button>();
            if (null != btn)
            {
                int iGrade = ((ii.id - 1) % 3) + 1;
                Image imgGrade = btn.GetComponent<Image>();
                imgGrade.sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodTypeBg_" + iGrade, "/04_UI/");
            }
            //--End
        }

        // Carries on from the slot where the first loop stopped. The bound of 6 matches the
        // distinct-food limit in on_click_food.
        for (; i < 6; i++)
        {
            ScrollViewItem si = m_itemSelectedFoods[i];
            if (null == si)
            {
                continue;
            }

            si.m_index = -1;

            si.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the gold and exp the current selection would cost and give, and projects the level
    /// with the same scan that on_btn_eat_food uses. For example, gExp 250 at gLv 1 plus 400 exp
    /// gives 650, which reaches 300 and 600 and so projects gLv 3. Then (650-600)/500 = 0.1, so the
    /// text receives level 4 and 10.
    /// </summary>
    private void update_food_exp()
    {
        int iSumExp = 0;
        int iSumGold = 0;
        for (int i = 0; i < m_selectedFoods.Count; i++)
        {
            ItemUserData iud = m_selectedFoods[i];
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(iud.id, "Food");
            if (0 >= ii.id)
            {
                continue;
            }

            if (!ii.dicStat.ContainsKey("exp"))
            {
                continue;
            }

            if (!ii.dicStat.ContainsKey("need_gold"))
            {
                continue;
            }

            iSumExp += int.Parse(ii.dicStat["exp"]) * (int)iud.cnt;
            iSumGold += int.Parse(ii.dicStat["need_gold"]) * (int)iud.cnt;
        }

        m_txtNeedGold.text = iSumGold.ToString();
        m_txtSumExp.text = "+Exp\n" + iSumExp;

        //--Set Exp
        m_heroExpNext.gameObject.SetActive(iSumExp != 0);
        m_txtHeroExpNext.text = string.Empty;

        UnitUserData uud = DataManager.instance().get_unit_user_data(m_curHeroIndex, "Hero", false);
        float fexp = uud.gExp + iSumExp;
        int iLevel = uud.gLv;
        for (int i = iLevel; i < s_expPerLevel.Length; i++)
        {
            if (s_expPerLevel[i] <= fexp)
            {
                iLevel = i + 1;
            }
        }

        int iRequired = 0;
        if (iLevel > 0)
        {
            iRequired = s_expPerLevel[iLevel - 1];
        }
        fexp -= iRequired;

        if (s_expGapPerLevel.Length > iLevel)
        {
            m_heroExpNext.value = fexp / (float)s_expGapPerLevel[iLevel];
        }
        else
        {
            m_heroExpNext.value = 1.0f;
        }

        m_txtHeroExpNext.text = string.Format(LocalTextLoader.instance().get_string("hero_exp_next"), iLevel + 1, (int)(m_heroExpNext.value * 100));
        //--Set end
    }
    #endregion

    /// <summary>
    /// Walks the hero toggles from the first child up to, but not including, the last child, since
    /// ci stops below childCount-1. Each child's name is parsed as a hero id. Heroes without a
    /// record are locked; the others get their level text and exp bar. Finally the current id is
    /// clamped to the hero limit and its toggle is turned on.
    /// </summary>
    public void update_hero_scroll()
    {
        for (int i = m_selectHero.transform.childCount - 1, ci = 0; ci < i; ci++)
        {
            Transform child = m_selectHero.transform.GetChild(ci);
            int index = int.Parse(child.name);

            UnitUserData uud = DataManager.instance().get_unit_user_data(index, "Hero", false);
            if (uud == null)
            {
                lock_hero(child);

                continue;
            }

            Text txt = child.Find("Image_Level/Text").GetComponent<Text>();
            if (txt != null)
            {
                txt.text = "Lv." + (uud.gLv + 1);
            }

            Slider sld = child.Find("Slider_Exp").GetComponent<Slider>();
            if (sld != null)
            {
                int iRequired = 0;
                if (uud.gLv > 0)
                {
                    iRequired = s_expPerLevel[uud.gLv - 1];
                }
                float fExp = uud.gExp - iRequired;

                if (s_expGapPerLevel.Length > uud.gLv)
                {
                    sld.value = fExp / s_expGapPerLevel[uud.gLv];
                }
                else
                {
                    sld.value = 1.0f;
                }
                
            }
        }

        //--Check limitation
        if(Globals.instance().m_heroLimit < m_curHeroIndex)
        {
            m_curHeroIndex = Globals.instance().m_heroLimit;
        }
        //--End

        Transform selected = m_selectHero.transform.Find(m_curHeroIndex.ToString());
        if (null == selected)
        {
            return;
        }

        Toggle tog = selected.GetComponent<Toggle>();
        if (null == tog)
        {
            return;
        }

        tog.isOn = true;
    }

    /// <summary>
    /// Shows the lock image, hides the icon, level and exp bar, and turns off interaction on both
    /// the Button and the Toggle, so a locked hero cannot be picked.
    /// </summary>
    private void lock_hero(Transform hero)
    {
        Transform imgLock = hero.Find("lock");
        if (imgLock != null)
        {
            imgLock.gameObject.SetActive(true);
        }

        Transform rawIcon = hero.Find("Raw_Icon");
        if (rawIcon != null)
        {
            rawIcon.gameObject.SetActive(false);
        }

        Transform imgLevel = hero.Find("Image_Level");
        imgLevel.gameObject.SetActive(false);

        Slider sld = hero.Find("Slider_Exp").GetComponent<Slider>();
        if (sld != null)
        {
            sld.gameObject.SetActive(false);
        }

        Button btn = hero.GetComponent<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }

        Toggle tog = hero.GetComponent<Toggle>();
        if (tog != null)
        {
            tog.interactable = false;
        }
    }
    #region Hon
    /// <summary>
    /// Unlike the hero and mercenary versions, this always redraws, even when the same Hon is
    /// chosen again.
    /// </summary>
    private void update_hon_ui(int _index)
    {
        m_curHonIndex = _index;

        update_hon();
        update_hon_info();
    }

    /// <summary>
    /// Draws the Hon header. Its level is shown as stored (not +1), and its skeleton is "M" plus
    /// the two-digit id. The upgrade button is enabled at level 0 with at least 1 piece, and at
    /// levels 1 to 9 with at least the pieces listed for that level; it is off at level 10. Gold is
    /// not part of this test, so a shortage is reported by on_btn_upgrade_hon instead.
    /// </summary>
    private void update_hon()
    {
        int iIndex = s_honList[m_curHonIndex];
        UnitUserData udHon = DataManager.instance().get_unit_user_data(iIndex, "Hon", false);

        m_honLevel.text = "Lv." + udHon.gLv;

        string strKey = "mon" + iIndex;

        string skeletonDataName = string.Format("M{0:D2}", iIndex);
        m_spineHon.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", skeletonDataName, "/Monster/");
        m_spineHon.Initialize(true);

        m_listHonMotion.Clear();
        ExposedList<Spine.Animation> anim = m_spineHon.SkeletonData.Animations;
        for (int i = 0; i < anim.Count; i++)
        {
            Spine.Animation it = anim.Items[i];
            if (it.Name == "idle" || it.Name == "death" || it.Name == "revive")
            {
                continue;
            }
            m_listHonMotion.Add(it.Name);
        }

        ItemUserData iudItem = DataManager.instance().m_userData.find_item(iIndex, "HonPiece", true);
        _ItemInfo honItemInfo = ItemInfoLoader.instance().find_item_by_id(iIndex, "Hon");

        if (0 < (int)udHon.gLv)
        {
            if (10 > (int)udHon.gLv)
            {
                // For example, a Hon at level 1 needs 3 pieces to enable the button.
                m_btnHonUpgrade.interactable = (int)iudItem.cnt >= (int)s_needCardPerHonLevel[(int)udHon.gLv];
            }
            else
            {
                m_btnHonUpgrade.interactable = false;
            }
        }
        else
        {
            m_btnHonUpgrade.interactable = (int)iudItem.cnt >= 1;
        }

        m_honCost.text = honItemInfo.dicStat["cost"];

        if ((int)udHon.gLv < 10)
        {
            // The "n0" format adds group separators and no decimals, so 1500 shows as "1,500" in
            // cultures that use commas.
            m_txtHonNeedGold.text = s_needGoldPerHonLevel[(int)udHon.gLv].ToString("n0");
        }
        else
        {
            m_txtHonNeedGold.text = "0";
        }

        for (int i = 0; i < m_honStars.Length; i++)
        {
            // Lights the first grade stars: a grade of 3 shows stars 0 to 2.
            m_honStars[i].SetActive(i < honItemInfo.grade);
        }

        m_nameHon.text = LocalTextLoader.instance().get_string(strKey + ".name");
        m_descriptionHon.text = LocalTextLoader.instance().get_string(strKey + ".desc");
    }
    /// <summary>
    /// Unlike the hero panel, this starts from an empty _UnitStat, so only the growth data is
    /// shown. An owned Hon grows at level gLv-1 with rate s_statRatePerHonLevel[gLv-1], e.g. gLv 4
    /// uses level 3 at 0.4. Level 0 uses level 0 at rate 1.0. Each stat array is then read at gLv,
    /// clamped to its last element.
    /// </summary>
    private void update_hon_info()
    {
        int iIndex = s_honList[m_curHonIndex];
        UnitUserData udHon = DataManager.instance().get_unit_user_data(iIndex, "Hon", false);

        string strKey = "mon" + iIndex;
        _Fighter ft = FighterInfoLoader.instance().get_data(strKey);

        _UnitStat us = new _UnitStat();

        us = new _UnitStat();
        if ((int)udHon.gLv > 0)
        {
            ft.add_growth_data(ref us, (int)udHon.gLv - 1, s_statRatePerHonLevel[(int)(udHon.gLv) - 1]);
        }
        else
        {
            ft.add_growth_data(ref us, 0, 1.0f);
        }

        int iStatLevel = (int)udHon.gLv;

        if (iStatLevel >= us.fHp.Length)
        {
            iStatLevel = us.fHp.Length - 1;
        }

        int iHp = (int)us.fHp[iStatLevel];
        m_hpHon.text = iHp.ToString();

        if (us.fMapMax != null)
        {
            iStatLevel = (int)udHon.gLv;

            if (iStatLevel >= us.fMap.Length)
            {
                iStatLevel = us.fMap.Length - 1;
            }

            int iAttack = (int)us.fMap[iStatLevel];
            int iAttackMax = (int)us.fMapMax[iStatLevel];
            m_attackHon.text = iAttack.ToString() + "~" + iAttackMax.ToString();
        }
        else
        {
            iStatLevel = (int)udHon.gLv;

            if (iStatLevel >= us.fAp.Length)
            {
                iStatLevel = us.fAp.Length - 1;
            }

            int iAttack = (int)us.fAp[iStatLevel];
            int iAttackMax = (int)us.fApMax[iStatLevel];
            m_attackHon.text = iAttack.ToString() + "~" + iAttackMax.ToString();
        }

        if (ft.info.arrSkills.Length > 1)
        {
            // Like the hero panel, this uses the "Arrow" weapon and the same min/max and growth
            // rules.
            if (ft.info.arrSkills[1].weapon == "Arrow" && ft.info.arrSkills[1].funcs.ContainsKey(ft.info.arrSkills[1].bullet))
            {
                _FuncParam fp = ft.info.arrSkills[1].funcs[ft.info.arrSkills[1].bullet];
                int iGrowth = 0;
                if (ft.info.arrSkills[1].growth.ContainsKey("ap"))
                {
                    int iTmp = ft.info.arrSkills[1].growth["ap"].Length - 1;

                    if (iTmp > (int)udHon.gLv)
                    {
                        iTmp = (int)udHon.gLv;
                    }

                    iGrowth = (int)ft.info.arrSkills[1].growth["ap"][iTmp];
                }

                int iMinAttack = 0;
                if (fp.param.ContainsKey("aap"))
                {
                    iMinAttack = int.Parse(fp.param["aap"][0]) + iGrowth;
                }
                else
                {
                    iMinAttack = int.Parse(fp.param["ap"][0]) + iGrowth;
                }

                int iMaxAttack = int.Parse(fp.param["ap_max"][0]) + iGrowth;
                m_attackBowHon.text = iMinAttack.ToString() + "~" + iMaxAttack.ToString();

                m_bowHon.SetActive(true);
            }
            else
            {
                m_bowHon.SetActive(false);
            }
        }
        else
        {
            m_bowHon.SetActive(false);
        }

        iStatLevel = (int)udHon.gLv;

        if (iStatLevel >= us.fDp.Length)
        {
            iStatLevel = us.fDp.Length - 1;
        }

        // Uses the same reduction formula as the hero panel: dp 25 shows 20%.
        int iDefence = (int)(100.0f - (10000.0f / (100.0f + us.fDp[iStatLevel])));
        m_defenceHon.text = iDefence + "%";

        iStatLevel = (int)udHon.gLv;

        if (iStatLevel >= us.fMdp.Length)
        {
            iStatLevel = us.fMdp.Length - 1;
        }

        iDefence = (int)(100.0f - (10000.0f / (100.0f + us.fMdp[iStatLevel])));
        m_magicDefenceHon.text = iDefence + "%";

        iStatLevel = (int)udHon.gLv;

        if (iStatLevel >= us.fSpeed.Length)
        {
            iStatLevel = us.fSpeed.Length - 1;
        }

        int iSpeed = (int)us.fSpeed[iStatLevel];
        m_mobilityHon.text = iSpeed.ToString();
    }

    /// <summary>
    /// One cell for each of the 15 s_honList entries. Cell i is bound to Hon s_honList[i], and its
    /// click passes i to on_click_hon_list. m_count holds the Hon's gExp.
    /// </summary>
    private void refresh_hon_list()
    {
        m_honList.m_noOfItems = s_honList.Length;
        m_honList.initialize_list();

        Transform trnContent = m_honList.m_scrollContent.transform;
        for (int i = 0; i < trnContent.childCount; i++)
        {
            ScrollViewItem si = trnContent.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == si)
            {
                continue;
            }

            //--1. load info and user data
            int index = s_honList[i];
            si.m_index = i;

            UnitUserData uud = DataManager.instance().get_unit_user_data(index, "Hon", true);
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(uud.id, "Hon");

            if (0 >= ii.id)
            {
                continue;
            }
            //--1

            //--2.Update item card
            Transform trnCard = si.transform.Find("Image_Card");
            if (null != trnCard)
            {
                //--Init card
                ItemCard card = trnCard.GetComponent<ItemCard>();
                if (card)
                {
                    int _Lv = (int)uud.gLv;

                    card.init_hon(uud);
                }
                //--end

                //--Card select event
                Button btn = trnCard.GetComponent<Button>();
                if (null != btn)
                {
                    int iCardIndex = i;
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => { on_click_hon_list(iCardIndex); });
                }
                //--end
            }
            //--end 2

            si.m_count = (int)uud.gExp;
        }
    }
    #endregion

    #region Mercenary
    /// <summary>
    /// Does nothing when the mercenary has not changed. Otherwise it redraws the header and the
    /// stats without tweens.
    /// </summary>
    private void update_mercenary(int _index)
    {
        if (m_curMercenaryIndex == _index)
        {
            return;
        }

        m_curMercenaryIndex = _index;
        update_mercenary();
        update_mercenary_info(false);
    }

    /// <summary>
    /// Draws the mercenary header. The level is shown as stored, and the skeleton is "D" plus the
    /// two-digit id from the Warrior folder. The mercenary matching Globals.firstMercenaryIndex
    /// disables its select button and shows the "W" shadow skin looping "play"; any other shows "B"
    /// looping "idle". The upgrade button is grayed out and off at level 0 or 10.
    /// </summary>
    private void update_mercenary()
    {
        int iIndex = m_curMercenaryIndex;
        UnitUserData udMercenary = DataManager.instance().get_unit_user_data(iIndex, "Mercenary", false);

        m_mercenaryLevel.text = "Lv." + udMercenary.gLv;

        string skeletonDataName = string.Format("D{0:D2}", iIndex);
        m_mercenaryAvatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", skeletonDataName, "/Warrior/");
        m_mercenaryAvatar.Initialize(true);

        m_listMercenaryMotion.Clear();
        ExposedList<Spine.Animation> anim = m_mercenaryAvatar.SkeletonData.Animations;
        for (int i = 0; i < anim.Count; i++)
        {
            Spine.Animation it = anim.Items[i];
            if (it.Name == "idle" || it.Name == "death" || it.Name == "revive")
            {
                continue;
            }
            m_listMercenaryMotion.Add(it.Name);
        }

        int iMercenaryIndex = Globals.instance().firstMercenaryIndex;
        bool bSelected = iIndex == iMercenaryIndex;

        //--Mercenary Selection Setting
        m_mercenarySelect.enabled = !bSelected;
        if (bSelected)
        {
            m_mercenarySelectText.text = LocalTextLoader.instance().get_string("hero_selected");
            m_mercenaryShadow.initialSkinName = "W";
            m_mercenaryShadow.Skeleton.SetToSetupPose();
            m_mercenaryShadow.AnimationState.SetAnimation(0, "play", true);
        }
        else
        {
            m_mercenarySelectText.text = LocalTextLoader.instance().get_string("select_hero");
            m_mercenaryShadow.initialSkinName = "B";
            m_mercenaryShadow.Skeleton.SetToSetupPose();
            m_mercenaryShadow.AnimationState.SetAnimation(0, "idle", true);
        }
        //--End

        m_mercenaryName.text = LocalTextLoader.instance().get_string("Mercenary" + iIndex + ".name");
        m_mercenaryDescription.text = LocalTextLoader.instance().get_string("Mercenary" + iIndex + ".desc");

        if (0 >= (int)udMercenary.gLv || 10 <= (int)udMercenary.gLv)
        {
            m_txtMercenaryNeedGold.text = "0";
            m_btnMercenaryUpgrade.interactable = false;
            m_btnMercenaryUpgrade.GetComponent<Image>().color = Color.gray;
        }
        else
        {
            m_txtMercenaryNeedGold.text = s_needGoldPerMerLevel[(int)udMercenary.gLv].ToString("n0");
            m_btnMercenaryUpgrade.interactable = true;
            m_btnMercenaryUpgrade.GetComponent<Image>().color = Color.white;
        }
    }

    /// <summary>
    /// Stat level is gLv-1, raised to 0 if negative. The current stats are the base stats grown to
    /// that level. For a level-up, a second copy is grown to the level before it, and HP or attack
    /// labels whose values changed get a scale tween. HP, both defences and speed read element 0 of
    /// their arrays, while attack reads element iStatLevel, clamped.
    /// </summary>
    private void update_mercenary_info(bool _levelUp)
    {
        int iIndex = m_curMercenaryIndex;
        UnitUserData udMercenary = DataManager.instance().get_unit_user_data(iIndex, "Mercenary", false);

        int iStatLevel = (int)udMercenary.gLv - 1;
        if (0 > iStatLevel)
        {
            iStatLevel = 0;
        }

        //--Skill
        string strKey = "mer" + iIndex;
        _Fighter ft = FighterInfoLoader.instance().get_data(strKey);

        _UnitStat us = ft.stat;
        ft.add_growth_data(ref us, iStatLevel, 1.0f);

        _UnitStat usPrev = ft.stat;

        if(_levelUp)
        {
            // Called with true only after on_btn_upgrade_mercenary, which needs level 1 or more
            // and adds one, so iStatLevel-1 is at least 0.
            ft.add_growth_data(ref usPrev, iStatLevel-1, 1.0f);
        }

        int iHp = 0;

        iHp += (int)us.fHp[0];
        m_mercenaryHp.text = iHp.ToString();
        
        if (_levelUp && us.fHp[0] != usPrev.fHp[0])
        {
            Helper.tween_scale(m_mercenaryHp.transform, 2.5f, 2.0f, 0.5f, Ease.OutBack);
        }

        int iStatIndex = 0;

        if (us.fMapMax != null)
        {
            iStatIndex = iStatLevel;

            if (iStatIndex >= us.fMap.Length)
            {
                iStatIndex = us.fMap.Length - 1;
            }

            int iAttack = (int)us.fMap[iStatIndex];
            int iAttackMax = (int)us.fMapMax[iStatIndex];
            m_mercenaryAttack.text = iAttack.ToString() + "~" + iAttackMax.ToString();

            if (_levelUp && us.fMap[iStatIndex] != usPrev.fMap[iStatIndex])
        {
            Helper.tween_scale(m_mercenaryAttack.transform, 2.5f, 2.0f, 0.5f, Ease.OutBack);
        }
        }
        else
        {
            iStatIndex = iStatLevel;

            if (iStatIndex >= us.fAp.Length)
            {
                iStatIndex = us.fAp.Length - 1;
            }

            int iAttack = (int)us.fAp[iStatIndex];
            int iAttackMax = (int)us.fApMax[iStatIndex];
            m_mercenaryAttack.text = iAttack.ToString() + "~" + iAttackMax.ToString();

            if (_levelUp && us.fAp[iStatIndex] != usPrev.fAp[iStatIndex])
            {
            Helper.tween_scale(m_mercenaryAttack.transform, 2.5f, 2.0f, 0.5f, Ease.OutBack);
        }
        }

        if (ft.info.arrSkills.Length > 1)
        {
            _AgentSkill as1 = ft.info.arrSkills[1];
            // Mercenaries look for the weapon name "Bow", where heroes and Hons look for "Arrow".
            // When there is only one skill, the bow row is left as it was.
            if(as1.weapon == "Bow" && as1.funcs.ContainsKey(as1.bullet))
            {
                _FuncParam fp = as1.funcs[as1.bullet];
                int iGrowth = 0;
                if (as1.growth.ContainsKey("ap"))
                {
                    int iTmp = as1.growth["ap"].Length - 1;

                    if (iTmp > iStatLevel)
                    {
                        iTmp = iStatLevel;
                    }

                    iGrowth = (int)as1.growth["ap"][iTmp];
                }

                int iMinAttack = 0;
                if (fp.param.ContainsKey("aap"))
                {
                    iMinAttack = int.Parse(fp.param["aap"][0]) + iGrowth;
                }
                else
                {
                    iMinAttack = int.Parse(fp.param["ap"][0]) + iGrowth;
                }

                int iMaxAttack = int.Parse(fp.param["ap_max"][0]) + iGrowth;
                m_mercenaryAttackBow.text = iMinAttack.ToString() + "~" + iMaxAttack.ToString();

                m_mercenaryBow.SetActive(true);
            }
            else
            {
                m_mercenaryBow.SetActive(false);
            }
        }

        int iDefence = 0;

        iDefence += (int)(100.0f - (10000.0f / (100.0f + us.fDp[0])));
        m_mercenaryDefence.text = iDefence + "%";

        iDefence = 0;

        iDefence += (int)(100.0f - (10000.0f / (100.0f + us.fMdp[0])));
        m_mercenaryMagicDefence.text = iDefence + "%";

        int iSpeed = 0;

        iSpeed += (int)us.fSpeed[0];
        // Life time and summon count are shown exactly as the strings stored in the fighter info.
        m_mercenaryDuration.text = ft.info.dicInfo["life_time"];
        m_mercenaryNumOfMan.text = ft.info.dicInfo["summon_count"];
    }

    /// <summary>
    /// Always builds 6 cells, and cell i shows mercenary i+1. Cards are filled with init rather
    /// than init_hon, and m_count holds the mercenary's gExp, which is the total gold spent on
    /// upgrades.
    /// </summary>
    private void refresh_mercenary_list()
    {
        m_mercenaryList.m_noOfItems = 6;
        m_mercenaryList.initialize_list();

        Transform trnContent = m_mercenaryList.m_scrollContent.transform;
        for (int i = 0; i < trnContent.childCount; i++)
        {
            ScrollViewItem si = trnContent.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == si)
            {
                continue;
            }

            int mercenaryIndex = i + 1;

            //--1. load info and user data
            si.m_index = i;

            UnitUserData uud = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary", true);
            _ItemInfo ii = ItemInfoLoader.instance().find_item_by_id(uud.id, "Mercenary");

            if (0 >= ii.id)
            {
                continue;
            }
            //--1

            //--2.Update item card
            Transform trnCard = si.transform.Find("Image_Card");
            if (null != trnCard)
            {
                //--Init card
                ItemCard card = trnCard.GetComponent<ItemCard>();
                if (card)
                {
                    card.init(uud);
                }
                //--end

                //--Card select event
                Button btn = trnCard.GetComponent<Button>();
                if (null != btn)
                {
                    int iCardIndex = i;
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => { on_click_mercenary_list(iCardIndex); });
                }
                //--end
            }
            //--end 2

            si.m_count = (int)uud.gExp;
        }
    }
    #endregion

}
