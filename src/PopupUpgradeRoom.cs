/*
 * Runs an upgrade screen with two tabs, towers and units, each showing upgrade menus built from
 * loaded upgrade tables plus a detail panel for the one selected skill. Start picks the tower tab,
 * waits a frame, then fills the material counters and menus. Selecting a skill refreshes the
 * detail panel, which shows the next level's cost and decides whether the upgrade button is
 * enabled. Pressing upgrade checks and spends gems or gold, plus either a material item (skill id
 * 0) or stars, then records the new level through DataManager, saves and forces update_ui, which
 * rebuilds the menus one frame later. m_selectedSkill is shared by every method, and a remembered
 * selection per tab lets a tab switch restore its last choice.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every public field below is a scene reference that the methods dereference directly, so each one
/// needs to be assigned in the prefab.
/// </summary>
public class PopupUpgradeRoom : PopupBase {
    /// <summary>
    /// Chooses which tab the selection and refresh methods act on. It is read by OnEnable,
    /// on_btn_select_skill and co_update_ui, and update_ui compares it with m_isPrevTower.
    /// </summary>
    public bool m_isTower { get; set; }
    /// <summary>
    /// The star, gold and gem labels are animated from the old to the new balance by
    /// Helper.tween_number after an upgrade spends them.
    /// </summary>
    public TMPro.TextMeshProUGUI m_textStar;
    public TMPro.TextMeshProUGUI m_textGold;
    public TMPro.TextMeshProUGUI m_textGems;

    /// <summary>
    /// Keys into UpgradeInfoLoader's tower table, paired by index with m_upgradeTowers, so it needs
    /// at least as many entries as that array.
    /// </summary>
    public string[] m_towers;
    public MenuUpgradeUnit[] m_upgradeTowers;
    /// <summary>
    /// Keys into UpgradeInfoLoader's unit table, paired by index with m_upgradeUnits in the same
    /// way.
    /// </summary>
    public string[] m_units;
    public MenuUpgradeUnit[] m_upgradeUnits;

    public TMPro.TextMeshProUGUI m_towerSkillName;
    public RawImage m_towerSkillIcon;
    public GameObject m_towerSkillBGEff;
    /// <summary>
    /// Spine effect that plays its "play" animation once, without looping, after a tower upgrade
    /// succeeds.
    /// </summary>
    public SkeletonGraphic m_towerUpgradeEff;
    public TMPro.TextMeshProUGUI m_towerSkillDesc;
    public TMPro.TextMeshProUGUI m_towerSkillBuff;
    /// <summary>
    /// First cost row: it shows either the required material item or the gate stone count, with the
    /// amount in m_towerSkillCash.
    /// </summary>
    public GameObject m_towerCash;
    public RawImage m_towerCashIcon;
    public TMPro.TextMeshProUGUI m_towerSkillCash;
    /// <summary>
    /// Second cost row: it shows the gem price when the level has cash, and the gold price
    /// otherwise.
    /// </summary>
    public GameObject m_towerGold;
    public RawImage m_towerGoldIcon;
    public TMPro.TextMeshProUGUI m_towerSkillGold;
    public Button m_towerUpgrade;
    /// <summary>
    /// Shown in place of both cost rows when the level gate blocks the next upgrade.
    /// </summary>
    public GameObject m_towerUpgradeLimit;
    public Button m_towerHowToGetCash;

    public TMPro.TextMeshProUGUI m_unitSkillName;
    public RawImage m_unitSkillIcon;
    public GameObject m_unitSkillBGEff;
    public SkeletonGraphic m_unitUpgradeEff;
    public TMPro.TextMeshProUGUI m_unitSkillDesc;
    public TMPro.TextMeshProUGUI m_unitSkillBuff;
    public GameObject m_unitCash;
    public RawImage m_unitCashIcon;
    public TMPro.TextMeshProUGUI m_unitSkillCash;
    public GameObject m_unitGold;
    public RawImage m_unitGoldIcon;
    public TMPro.TextMeshProUGUI m_unitSkillGold;
    public Button m_unitUpgrade;
    public GameObject m_unitUpgradeLimit;
    public Button m_unitHowToGetCash;
    public GameObject m_unitBody;

    /// <summary>
    /// Four counters showing how many of material ids 1 to 4 the player owns. They are refreshed by
    /// init_ui and by both update_ui overloads.
    /// </summary>
    public Button m_btnNeedItem;
    public RawImage m_needItemIcon;
    public TMPro.TextMeshProUGUI m_needItemCount;
    public Button m_btnNeedItem2;
    public RawImage m_needItem2Icon;
    public TMPro.TextMeshProUGUI m_needItem2Count;
    public Button m_btnNeedItem3;
    public RawImage m_needItem3Icon;
    public TMPro.TextMeshProUGUI m_needItem3Count;
    public Button m_btnNeedItem4;
    public RawImage m_needItem4Icon;
    public TMPro.TextMeshProUGUI m_needItem4Count;

    /// <summary>
    /// The skill whose details are currently shown and which the upgrade buttons act on.
    /// </summary>
    private MenuUpgradeSkill m_selectedSkill;
    /// <summary>
    /// Last skill chosen on each tab, so co_update_ui can restore it after a tab change or an
    /// upgrade.
    /// </summary>
    private MenuUpgradeSkill m_selectedTowerSkill;
    private MenuUpgradeSkill m_selectedUnitSkill;

    /// <summary>
    /// Each entry of s_expPerLevel is the running total of s_expGapPerLevel: 100, then 100+200=300,
    /// 300+300=600, 600+500=1100, and so on up to 8900 after all nine gaps.
    /// </summary>
    protected static int[] s_expGapPerLevel = { 100, 200, 300, 500, 800, 1000, 1500, 2000, 2500 };
    protected static int[] s_expPerLevel = { 100, 300, 600, 1100, 1900, 2900, 4400, 6400, 8900 };

    /// <summary>
    /// Starts true to match the tower tab that Start selects, so an unforced update_ui on the tower
    /// tab skips the rebuild.
    /// </summary>
    private bool m_isPrevTower = true;

    void Awake() {

    }

    /// <summary>
    /// Runs as a coroutine. Waiting one frame after setting the tower tab lets other objects finish
    /// their own setup before init_ui reads loaders and user data.
    /// </summary>
    private IEnumerator Start() {
        // some logic should be called only once at first time.
        m_isTower = true;
        yield return null;

        init_ui();
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so on the first enable m_selectedSkill is still null and
    /// nothing refreshes. On later re-enables, the current tab's panel is refreshed to show
    /// balances that may have changed.
    /// </summary>
    public void OnEnable() {
        if (m_selectedSkill) {
            if (m_isTower) {
                update_tower_skill_info();
            } else {
                update_unit_skill_info();
            }
        }
    }

    public void OnDisable() {

    }

    /// <summary>
    /// Loads the icon and owned count for materials 1 to 4, passing true as the third argument of
    /// find_item, and then builds both tabs.
    /// </summary>
    public void init_ui() {
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(1, "Material");
        m_needItemIcon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        ItemUserData userItem = DataManager.instance().m_userData.find_item(1, "Material", true);
        m_needItemCount.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(2, "Material");
        m_needItem2Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(2, "Material", true);
        m_needItem2Count.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(3, "Material");
        m_needItem3Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(3, "Material", true);
        m_needItem3Count.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(4, "Material");
        m_needItem4Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(4, "Material", true);
        m_needItem4Count.text = userItem.cnt.ToString();

        // Both init calls run while m_isTower is true, so each on_btn_select_skill stores its
        // skill in m_selectedTowerSkill and refreshes the tower panel. init_tower runs last, so
        // its first skill ends up selected, and m_selectedUnitSkill stays null until co_update_ui
        // falls back to the first unit skill.
        init_unit();
        init_tower();
    }

    private void init_tower() {
        for (int i = 0; i < m_upgradeTowers.Length; i++) {
            m_upgradeTowers[i].init_info(UpgradeInfoLoader.instance().m_upgradeTower[m_towers[i]]);
        }

        // Selects the first skill of the first tower menu, which needs at least one menu holding
        // at least one skill.
        on_btn_select_skill(m_upgradeTowers[0].m_upgradeSkills[0]);
    }

    private void init_unit() {
        for (int i = 0; i < m_upgradeUnits.Length; i++) {
            m_upgradeUnits[i].init_info(UpgradeInfoLoader.instance().m_upgradeUnit[m_units[i]]);
        }

        on_btn_select_skill(m_upgradeUnits[0].m_upgradeSkills[0]);
    }

    /// <summary>
    /// Spends resources for the selected skill's next tower level. Any check that fails returns
    /// before the level is recorded, and the shop prompt is shown only when gems or gold are short.
    /// </summary>
    public void on_btn_tower_upgrade() {
        if (m_selectedSkill == null) {
            return;
        }

        bool canUpgrade = false;
        // The current level indexes levels directly, so levels must have more than curLevel
        // entries. update_tower_skill_info disables the button at max level so this holds.
        int curLevel = m_selectedSkill.m_level;

        _UpgradeLevel needInfo = m_selectedSkill.m_upgradeSkill.levels[curLevel];
        // A positive cash makes this a gem purchase and money is ignored; otherwise it is a gold
        // purchase. Example: cash 0 with money 500 and 300 gold opens the "moreGold" prompt and
        // charges nothing.
        if (needInfo.cash > 0) {
            if (needInfo.cash > Globals.instance().curGems) {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade")
                    , this.gameObject, true, "moreGem", () => PopupShop.on_btn_s_go_shop_gems());

                return;
            }
        } else if (needInfo.money > Globals.instance().curGold) {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_gold")
                , this.gameObject, true, "moreGold", () => PopupShop.on_btn_s_go_shop_gold());

            return;
        }

        // Skill id 0 is paid with a material item instead of stars.
        if (m_selectedSkill.m_upgradeSkill.id == 0) {
            bool itemCheck = true;
            if (needInfo.needItems.Count > 0) {
                // Only the first entry of needItems is checked and consumed.
                var needItem = needInfo.needItems[0];
                ItemUserData userItem = DataManager.instance().m_userData.find_item(needItem.id, needItem.type, false);

                if (userItem.cnt < needItem.amount) {
                    itemCheck = false;
                } else {
                    // The item is removed here, before any currency is taken. The gem or gold
                    // balance was already confirmed above, so the charge below cannot fail.
                    DataManager.instance().m_userData.delete_item(userItem, (int)needItem.amount);
                }
            }

            // Without the item nothing is charged or granted.
            canUpgrade = itemCheck;
            if (!canUpgrade) {
                return;
            }

            if (needInfo.cash > 0) {
                int prevGems = Globals.instance().curGems;
                Globals.instance().curGems -= needInfo.cash;
                // The report key joins the prefix, skill type, id and the level being left.
                // Example: type T, id 0 and level 2 give "upgrade_tower_T_0_2".
                FacebookManager.instance().ReportSpentCredits("upgrade_tower_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.cash);
                Helper.tween_number(m_textGems, prevGems, Globals.instance().curGems);
            } else {
                int prevGold = Globals.instance().curGold;
                Globals.instance().curGold -= needInfo.money;
                FacebookManager.instance().ReportSpentGolds("upgrade_tower_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.money);
                Helper.tween_number(m_textGold, prevGold, Globals.instance().curGold);
            }
        } else {
            // Too few stars: nothing is charged or granted.
            canUpgrade = needInfo.gateStone <= Globals.instance().curStar;
            if (!canUpgrade) {
                return;
            }

            int prevStar = Globals.instance().curStar;
            // Stars are taken first, then gems or gold, and the star label is animated last.
            Globals.instance().curStar -= needInfo.gateStone;

            if (needInfo.cash > 0) {
                int prevGems = Globals.instance().curGems;
                Globals.instance().curGems -= needInfo.cash;
                FacebookManager.instance().ReportSpentCredits("upgrade_tower_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.cash);
                Helper.tween_number(m_textGems, prevGems, Globals.instance().curGems);
            } else {
                int prevGold = Globals.instance().curGold;
                Globals.instance().curGold -= needInfo.money;
                FacebookManager.instance().ReportSpentGolds("upgrade_tower_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.money);
                Helper.tween_number(m_textGold, prevGold, Globals.instance().curGold);
            }

            Helper.tween_number(m_textStar, prevStar, Globals.instance().curStar);
        }

        // Stores curLevel + 1 as the new level for this skill id and type. Example: upgrading from
        // level 2 records 3.
        DataManager.instance().add_upgrade_user_data(m_selectedSkill.m_upgradeSkill.id, m_selectedSkill.m_type
            , curLevel + 1);

        // Persists the new level and spent balances immediately.
        DataManager.instance().save_etc_data6(true);

        // Only reached once canUpgrade was set true, so the effect plays on each completed
        // upgrade.
        if (canUpgrade) {
            m_towerUpgradeEff.AnimationState.SetAnimation(0, "play", false);
        }

        // Calls the two-argument overload with force true, so the menus rebuild even though the
        // tab did not change, and canUpgrade turns the panel's background effect on.
        update_ui(true, canUpgrade);
    }

    /// <summary>
    /// Unit counterpart of on_btn_tower_upgrade, with the same checks and spending order. It uses
    /// the "upgrade_unit_" report prefix and the unit effect.
    /// </summary>
    public void on_btn_unit_upgrade() {
        if (m_selectedSkill == null) {
            return;
        }

        bool canUpgrade = false;
        int curLevel = m_selectedSkill.m_level;

        _UpgradeLevel needInfo = m_selectedSkill.m_upgradeSkill.levels[curLevel];
        if (needInfo.cash > 0) {
            if (needInfo.cash > Globals.instance().curGems) {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade")
                    , this.gameObject, true, "moreGem", () => PopupShop.on_btn_s_go_shop_gems());

                return;
            }
        } else if (needInfo.money > Globals.instance().curGold) {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_gold")
                , this.gameObject, true, "moreGold", () => PopupShop.on_btn_s_go_shop_gold());

            return;
        }

        // Same split as the tower path: skill id 0 consumes the first material item, while other
        // ids consume stars.
        if (m_selectedSkill.m_upgradeSkill.id == 0) {
            bool itemCheck = true;
            if (needInfo.needItems.Count > 0) {
                var needItem = needInfo.needItems[0];
                ItemUserData userItem = DataManager.instance().m_userData.find_item(needItem.id, needItem.type, false);

                if (userItem.cnt < needItem.amount) {
                    itemCheck = false;
                } else {
                    DataManager.instance().m_userData.delete_item(userItem, (int)needItem.amount);
                }
            }

            canUpgrade = itemCheck;
            if (!canUpgrade) {
                return;
            }

            if (needInfo.cash > 0) {
                int prevGems = Globals.instance().curGems;
                Globals.instance().curGems -= needInfo.cash;
                FacebookManager.instance().ReportSpentCredits("upgrade_unit_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.cash);
                Helper.tween_number(m_textGems, prevGems, Globals.instance().curGems);
            } else {
                int prevGold = Globals.instance().curGold;
                Globals.instance().curGold -= needInfo.money;
                FacebookManager.instance().ReportSpentGolds("upgrade_unit_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.money);
                Helper.tween_number(m_textGold, prevGold, Globals.instance().curGold);
            }
        } else {
            // Non-zero ids must have at least gateStone stars, otherwise nothing is spent.
            canUpgrade = needInfo.gateStone <= Globals.instance().curStar;
            if (!canUpgrade) {
                return;
            }

            int prevStar = Globals.instance().curStar;
            Globals.instance().curStar -= needInfo.gateStone;

            if (needInfo.cash > 0) {
                int prevGems = Globals.instance().curGems;
                Globals.instance().curGems -= needInfo.cash;
                FacebookManager.instance().ReportSpentCredits("upgrade_unit_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.cash);
                Helper.tween_number(m_textGems, prevGems, Globals.instance().curGems);
            } else {
                int prevGold = Globals.instance().curGold;
                Globals.instance().curGold -= needInfo.money;
                FacebookManager.instance().ReportSpentGolds("upgrade_unit_" + m_selectedSkill.m_type + "_" + m_selectedSkill.m_upgradeSkill.id + "_" + curLevel, needInfo.money);
                Helper.tween_number(m_textGold, prevGold, Globals.instance().curGold);
            }

            Helper.tween_number(m_textStar, prevStar, Globals.instance().curStar);
        }

        // Records the next level, then saves it, in the same way as the tower handler.
        DataManager.instance().add_upgrade_user_data(m_selectedSkill.m_upgradeSkill.id, m_selectedSkill.m_type
            , curLevel + 1);

        DataManager.instance().save_etc_data6(true);

        if (canUpgrade) {
            m_unitUpgradeEff.AnimationState.SetAnimation(0, "play", false);
        }

        update_ui(true, canUpgrade);
    }

    /// <summary>
    /// Hides any tutorial step, opens the tooltip popup through PopupManager and reads it back from
    /// curPopup. The "how_to_get_cash" text is placed at the given transform, offset 150 units on
    /// the y axis.
    /// </summary>
    public void on_btn_tooltip_how_to_get(Transform _pos) {
        TutorialProc.instance().hide();

        PopupManager.instance().on_add_popup("popupTooltip");
        var popupTooltip = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
        if (popupTooltip) {
            popupTooltip.set_key(LocalTextLoader.instance().get_string("how_to_get_cash"), _pos.position,
                new Vector3(0, 150f));
        }
    }

    public void on_btn_select_type(Toggle _toggle) {

    }

    /// <summary>
    /// Unhighlights the previous skill before replacing it, so only one skill shows as selected.
    /// The choice is also stored for the active tab, so later refreshes restore it.
    /// </summary>
    public void on_btn_select_skill(MenuUpgradeSkill _upgradeSkill) {
        if (m_selectedSkill) {
            m_selectedSkill.on_unselected();
        }

        m_selectedSkill = _upgradeSkill;

        if (m_isTower) {
            m_selectedTowerSkill = _upgradeSkill;
            update_tower_skill_info();
        } else {
            m_selectedUnitSkill = _upgradeSkill;
            update_unit_skill_info();
        }

        m_selectedSkill.on_selected();
    }

    /// <summary>
    /// Fills the tower detail panel for m_selectedSkill and sets the upgrade button state. _effOn
    /// toggles the background effect. The button turns white when enabled and gray when disabled.
    /// </summary>
    private void update_tower_skill_info(bool _effOn = false) {
        m_towerSkillBGEff.SetActive(_effOn);

        bool canUpgrade = true;
        int curLevel = m_selectedSkill.m_level;

        // Level 3 is a gate. Example: at level 3, if get_clear_state_star(30) returns 0, the cost
        // rows hide, the limit notice shows and the button is disabled.
        if (curLevel == 3)
        {
            canUpgrade = false;

            // check chapter30
            if (Globals.instance().get_clear_state_star(30) > 0)
            {
                canUpgrade = true;
            }
        }

        // Localization keys share one prefix. Example: type T and id 2 give "T_Skill2.name",
        // "T_Skill2.desc" and "T_Skill2.buff".
        string prefix = m_selectedSkill.m_type + "_Skill" + m_selectedSkill.m_upgradeSkill.id;
        m_towerSkillName.text = LocalTextLoader.instance().get_string(prefix + ".name");
        m_towerSkillDesc.text = LocalTextLoader.instance().get_string(prefix + ".desc");
        m_towerSkillIcon.texture = BundleManager.instance().load_resource<Texture>("image", m_selectedSkill.m_upgradeSkill.icon, "/03_Skill/");

        // A level exists past the current one, so its cost and buff are shown. Otherwise the skill
        // is at max level.
        if (m_selectedSkill.m_upgradeSkill.levels.Count > curLevel)
        {
            m_towerCash.SetActive(true);
            m_towerGold.SetActive(true);

            // Shows the current value small and gray, with the next value on the line below.
            string formatVal = "<size=16><color=#808080>{0}</color></size>\n{1}";

            _UpgradeLevel needInfo = m_selectedSkill.m_upgradeSkill.levels[curLevel];
            // Example: level values "10" and "15" at curLevel 1 give value1 10 and value2 15, each
            // formatted through the ".buff" text. An empty value clears the buff line.
            if (needInfo.value != string.Empty) {
                float value1 = 0;

                // At level 0 the tower panel shows 0 as the current value.
                if (curLevel > 0) {
                    value1 = float.Parse(m_selectedSkill.m_upgradeSkill.levels[curLevel - 1].value);
                }

                float value2 = float.Parse(needInfo.value);

                string desc = LocalTextLoader.instance().get_string(prefix + ".buff");
                m_towerSkillBuff.text = string.Format(formatVal, string.Format(desc, value1)
                    , string.Format(desc, value2));
            } else {
                m_towerSkillBuff.text = string.Empty;
            }

            // Skill id 0 shows the required material item in the first cost row instead of gate
            // stones.
            if (m_selectedSkill.m_upgradeSkill.id == 0) {
                bool itemCheck = true;
                if (needInfo.needItems.Count > 0) {
                    var needItem = needInfo.needItems[0];
                    _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(needItem.id, needItem.type);
                    m_towerCashIcon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");

                    // Material icons are sized 64x64, and other item types 51x60.
                    if (needItem.type == "Material") {
                        m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 64f);
                    } else {
                        m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51f, 60f);
                    }

                    m_towerSkillCash.text = needItem.amount.ToString();

                    ItemUserData userItem = DataManager.instance().m_userData.find_item(needItem.id, needItem.type, false);
                    // The button is later enabled only if the owned count covers the required
                    // amount.
                    if (userItem.cnt < needItem.amount) {
                        itemCheck = false;
                    }
                } else {
                    // With no required item, the row shows the gate stone icon with a count of 0.
                    m_towerCashIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_GateStone", "/03_Item/");
                    m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51f, 60f);
                    m_towerSkillCash.text = "0";
                }

                // When the level gate blocks the upgrade, both cost rows are hidden and the limit
                // notice replaces them.
                m_towerGold.SetActive(canUpgrade);
                m_towerCash.SetActive(canUpgrade);
                m_towerUpgradeLimit.SetActive(!canUpgrade);

                if (canUpgrade) {
                    // Same payment rule as the upgrade handlers: positive cash shows the gem icon
                    // and price and the how-to-get button, and otherwise the gold coin and money
                    // price.
                    if (needInfo.cash > 0)
                    {
                        m_towerGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Gem", "/03_Item/");
                        m_towerGoldIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 60f);
                        m_towerSkillGold.text = needInfo.cash.ToString();
                        m_towerHowToGetCash.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_towerGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_SingleCoin_02", "/03_Item/");
                        m_towerGoldIcon.SetNativeSize();
                        m_towerSkillGold.text = needInfo.money.ToString();
                        m_towerHowToGetCash.gameObject.SetActive(false);
                    }

                    // The button state here ignores the gem and gold balance. A shortage is caught
                    // when the button is pressed, and the shop prompt opens then.
                    m_towerUpgrade.interactable = itemCheck;
                }
                else
                {
                    m_towerUpgrade.interactable = false;
                }
            }
            else {
                // Other ids show the gate stone cost, and the button is enabled only when
                // gateStone is no more than the current stars.
                m_towerCashIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_GateStone", "/03_Item/");
                m_towerCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51f, 60f);
                m_towerSkillCash.text = needInfo.gateStone.ToString();

                m_towerGold.SetActive(canUpgrade);
                m_towerCash.SetActive(canUpgrade);
                m_towerUpgradeLimit.SetActive(!canUpgrade);

                if (canUpgrade) {
                    if (needInfo.cash > 0)
                    {
                        m_towerGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Gem", "/03_Item/");
                        m_towerGoldIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 60f);
                        m_towerSkillGold.text = needInfo.cash.ToString();
                        m_towerHowToGetCash.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_towerGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_SingleCoin_02", "/03_Item/");
                        m_towerGoldIcon.SetNativeSize();
                        m_towerSkillGold.text = needInfo.money.ToString();
                        m_towerHowToGetCash.gameObject.SetActive(false);
                    }

                    m_towerUpgrade.interactable = needInfo.gateStone <= Globals.instance().curStar;
                } else {
                    m_towerUpgrade.interactable = false;
                }
            }
        } else {
            // Max level: every cost row and the limit notice are hidden, and the button is
            // disabled.
            m_towerCash.SetActive(false);
            m_towerGold.SetActive(false);
            m_towerUpgradeLimit.SetActive(false);

            // Shows the last level's value alone as the final buff.
            _UpgradeLevel needInfo = m_selectedSkill.m_upgradeSkill.levels[m_selectedSkill.m_upgradeSkill.levels.Count - 1];
            if (needInfo.value != string.Empty) {
                float value2 = float.Parse(needInfo.value);

                string desc = LocalTextLoader.instance().get_string(prefix + ".buff");
                m_towerSkillBuff.text = string.Format(desc, value2);
            } else {
                m_towerSkillBuff.text = string.Empty;
            }

            m_towerUpgrade.interactable = false;
        }

        // Gives the button a visual cue that matches its interactable state.
        if (m_towerUpgrade.interactable) {
            m_towerUpgrade.GetComponent<Image>().color = Color.white;
        } else {
            m_towerUpgrade.GetComponent<Image>().color = Color.gray;
        }
    }

    /// <summary>
    /// Unit counterpart of update_tower_skill_info, with the same level gate, cost rows and button
    /// rules. The one difference is the current value shown at level 0.
    /// </summary>
    private void update_unit_skill_info(bool _effOn = false) {
        m_unitSkillBGEff.SetActive(_effOn);

        bool canUpgrade = true;
        int curLevel = m_selectedSkill.m_level;

        if (curLevel == 3)
        {
            canUpgrade = false;

            // check chapter30
            if (Globals.instance().get_clear_state_star(30) > 0)
            {
                canUpgrade = true;
            }
        }

        string prefix = m_selectedSkill.m_type + "_Skill" + m_selectedSkill.m_upgradeSkill.id;
        m_unitSkillName.text = LocalTextLoader.instance().get_string(prefix + ".name");
        m_unitSkillDesc.text = LocalTextLoader.instance().get_string(prefix + ".desc");
        m_unitSkillIcon.texture = BundleManager.instance().load_resource<Texture>("image", m_selectedSkill.m_upgradeSkill.icon, "/03_Skill/");

        if (m_selectedSkill.m_upgradeSkill.levels.Count > curLevel)
        {
            m_unitCash.SetActive(true);
            m_unitGold.SetActive(true);

            string formatVal = "<size=16><color=#808080>{0}</color></size>\n{1}";

            _UpgradeLevel needInfo = m_selectedSkill.m_upgradeSkill.levels[curLevel];
            if (needInfo.value != string.Empty) {
                float value1 = 0;

                // At level 0 the unit panel takes the current value from the level's prev field
                // instead of 0.
                if (curLevel > 0) {
                    value1 = float.Parse(m_selectedSkill.m_upgradeSkill.levels[curLevel - 1].value);
                } else {
                    value1 = needInfo.prev;
                }

                float value2 = float.Parse(needInfo.value);

                string desc = LocalTextLoader.instance().get_string(prefix + ".buff");
                m_unitSkillBuff.text = string.Format(formatVal, string.Format(desc, value1)
                    , string.Format(desc, value2));
            } else {
                m_unitSkillBuff.text = string.Empty;
            }

            // Skill id 0 shows the material item cost; the other ids show gate stones, as on the
            // tower panel.
            if (m_selectedSkill.m_upgradeSkill.id == 0) {
                bool itemCheck = true;
                if (needInfo.needItems.Count > 0) {
                    var needItem = needInfo.needItems[0];
                    _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(needItem.id, needItem.type);
                    m_unitCashIcon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");

                    if (needItem.type == "Material") {
                        m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 64f);
                    } else {
                        m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51f, 60f);
                    }

                    m_unitSkillCash.text = needItem.amount.ToString();

                    ItemUserData userItem = DataManager.instance().m_userData.find_item(needItem.id, needItem.type, false);
                    if (userItem.cnt < needItem.amount) {
                        itemCheck = false;
                    }
                } else {
                    m_unitCashIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_GateStone", "/03_Item/");
                    m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51f, 60f);
                    m_unitSkillCash.text = "0";
                }

                m_unitGold.SetActive(canUpgrade);
                m_unitCash.SetActive(canUpgrade);
                m_unitUpgradeLimit.SetActive(!canUpgrade);

                if (canUpgrade) {
                    if (needInfo.cash > 0)
                    {
                        m_unitGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Gem", "/03_Item/");
                        m_unitGoldIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 60f);
                        m_unitSkillGold.text = needInfo.cash.ToString();
                        m_unitHowToGetCash.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_unitGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_SingleCoin_02", "/03_Item/");
                        m_unitGoldIcon.SetNativeSize();
                        m_unitSkillGold.text = needInfo.money.ToString();
                        m_unitHowToGetCash.gameObject.SetActive(false);
                    }

                    // As on the tower panel, only the item check decides the button state here.
                    // The gem or gold balance is checked when the button is pressed.
                    m_unitUpgrade.interactable = itemCheck;
                }
                else
                {
                    m_unitUpgrade.interactable = false;
                }
            } else {
                m_unitCashIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_GateStone", "/03_Item/");
                m_unitCashIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(51f, 60f);
                m_unitSkillCash.text = needInfo.gateStone.ToString();

                m_unitGold.SetActive(canUpgrade);
                m_unitCash.SetActive(canUpgrade);
                m_unitUpgradeLimit.SetActive(!canUpgrade);

                if (canUpgrade) {
                    if (needInfo.cash > 0)
                    {
                        m_unitGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Gem", "/03_Item/");
                        m_unitGoldIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 60f);
                        m_unitSkillGold.text = needInfo.cash.ToString();
                        m_unitHowToGetCash.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_unitGoldIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_SingleCoin_02", "/03_Item/");
                        m_unitGoldIcon.SetNativeSize();
                        m_unitSkillGold.text = needInfo.money.ToString();
                        m_unitHowToGetCash.gameObject.SetActive(false);
                    }

                    // Enabled only when the player holds at least gateStone stars.
                    m_unitUpgrade.interactable = needInfo.gateStone <= Globals.instance().curStar;
                } else {
                    m_unitUpgrade.interactable = false;
                }
            }
        } else {
            m_unitCash.SetActive(false);
            m_unitGold.SetActive(false);
            m_unitUpgradeLimit.SetActive(false);

            _UpgradeLevel needInfo = m_selectedSkill.m_upgradeSkill.levels[m_selectedSkill.m_upgradeSkill.levels.Count - 1];
            if (needInfo.value != string.Empty) {
                float value2 = float.Parse(needInfo.value);

                string desc = LocalTextLoader.instance().get_string(prefix + ".buff");
                m_unitSkillBuff.text = string.Format(desc, value2);
            } else {
                m_unitSkillBuff.text = string.Empty;
            }

            m_unitUpgrade.interactable = false;
        }

        if (m_unitUpgrade.interactable) {
            m_unitUpgrade.GetComponent<Image>().color = Color.white;
        } else {
            m_unitUpgrade.GetComponent<Image>().color = Color.gray;
        }
    }

    /// <summary>
    /// Refreshes the four material counters on every call. Material 1 is read with false as the
    /// third argument of find_item and the others with true. It then starts a rebuild with no
    /// background effect.
    /// </summary>
    public void update_ui(bool _byForce = false) {
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(1, "Material");
        m_needItemIcon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        ItemUserData userItem = DataManager.instance().m_userData.find_item(1, "Material", false);
        m_needItemCount.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(2, "Material");
        m_needItem2Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(2, "Material", true);
        m_needItem2Count.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(3, "Material");
        m_needItem3Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(3, "Material", true);
        m_needItem3Count.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(4, "Material");
        m_needItem4Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(4, "Material", true);
        m_needItem4Count.text = userItem.cnt.ToString();

        // Without force, the rebuild runs only when the tab changed since the last rebuild.
        // Example: a call from the unit tab after a tower rebuild proceeds and records the unit
        // tab.
        if (!_byForce && m_isPrevTower == m_isTower) return;
        m_isPrevTower = m_isTower;

        StartCoroutine(co_update_ui(false));
    }

    /// <summary>
    /// Same as the one-argument overload, but it passes _effOn on to the rebuild. The upgrade
    /// handlers call it after each upgrade.
    /// </summary>
    public void update_ui(bool _byForce = false, bool _effOn = false) {
        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(1, "Material");
        m_needItemIcon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        ItemUserData userItem = DataManager.instance().m_userData.find_item(1, "Material", false);
        m_needItemCount.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(2, "Material");
        m_needItem2Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(2, "Material", true);
        m_needItem2Count.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(3, "Material");
        m_needItem3Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(3, "Material", true);
        m_needItem3Count.text = userItem.cnt.ToString();

        itemInfo = ItemInfoLoader.instance().find_item_by_id(4, "Material");
        m_needItem4Icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
        userItem = DataManager.instance().m_userData.find_item(4, "Material", true);
        m_needItem4Count.text = userItem.cnt.ToString();

        if (!_byForce && m_isPrevTower == m_isTower) return;
        m_isPrevTower = m_isTower;

        StartCoroutine(co_update_ui(_effOn));
    }

    /// <summary>
    /// Rebuilds the active tab one frame after being started, refreshing each menu and then the
    /// detail panel.
    /// </summary>
    private IEnumerator co_update_ui(bool _effOn) {
        // Waits one frame so the menus refresh after the calling frame has finished its changes.
        yield return null;

        if (m_isTower) {
            for (int i = 0; i < m_upgradeTowers.Length; i++) {
                m_upgradeTowers[i].update_ui();
            }

            // Restores this tab's last selection. If none was made yet, it falls back to the first
            // skill of the first menu.
            m_selectedSkill = m_selectedTowerSkill;

            if (m_selectedSkill == null) {
                m_selectedSkill = m_upgradeTowers[0].m_upgradeSkills[0];
            }

            // Re-applies the highlight to the restored skill, because the menus were just
            // refreshed.
            m_selectedSkill.on_selected();

            update_tower_skill_info(_effOn);
        } else {
            for (int i = 0; i < m_upgradeUnits.Length; i++) {
                m_upgradeUnits[i].update_ui();
            }

            // Same restoration for the unit tab. After init_ui, m_selectedUnitSkill is still null,
            // so the first unit skill is chosen here.
            m_selectedSkill = m_selectedUnitSkill;

            if (m_selectedSkill == null) {
                m_selectedSkill = m_upgradeUnits[0].m_upgradeSkills[0];
            }

            m_selectedSkill.on_selected();

            update_unit_skill_info(_effOn);
        }
    }
}
