/*
 * Runs one battle of the tower-defense map. A coroutine Start waits for DataManager, builds level
 * state through co_init_step1, init_slots and co_init_step2_stage in that order, folds upgrade
 * buffs into meteor, hon-energy and hon-slot numbers, spawns heroes, wires path start and end
 * buttons, then unpauses and previews the first wave. start_wave and trigger_wave schedule monster
 * spawns as DOTween delayed calls tagged m_tagCallMon; co_wave_end and check_game_end then either
 * preview the next wave or run co_finalize_game_play, which grades stars and grants rewards.
 * Bullets and skills call the finalize_* methods, which scan MonProc.s_listMonster for targets in
 * a radius. Static pause and speed state is honoured by co_wait_for_time and pushed to tweens by
 * update_game_speed, while m_touchMode routes map touches in onTouchEnded to summons, hero orders
 * and consumable items.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Spine.Unity;
using Spine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// MonoBehaviour singleton that owns the battle state. Other scripts reach it through instance(),
/// which returns the most recently awakened object until OnDestroy clears it.
/// </summary>
public class KgGameLogic : MonoBehaviour
{
    /// <summary>
    /// Tuning values stored as anti-cheat Obscured types, which keep the number encoded in memory
    /// but convert implicitly to plain float or int wherever it is read.
    /// </summary>
    public ObscuredFloat REINFORCE_DELAY = 15f;
    public ObscuredInt NUM_REINFORCE = 2;

    /// <summary>
    /// Mass archer tuning: MASS_ARCHER_TIME bounds how long co_fire_mass_archers keeps firing
    /// volleys, MASS_ARCHER_DAMAGE is each arrow's damage, and MASS_ARCHER_RADIUS is the half-width
    /// of the random scatter around the target in fire_single_archer.
    /// </summary>
    public ObscuredFloat MASS_ARCHER_DELAY = 30f;
    public ObscuredFloat MASS_ARCHER_TIME = 3f;
    public ObscuredFloat MASS_ARCHER_DAMAGE = 50f;
    public ObscuredFloat MASS_ARCHER_RADIUS = 40f;

    public int MAX_SPEED_X = 2;
    public int MAX_STAR = 5;

    /// <summary>
    /// Default blast radius for finalize_bomb and finalize_bullet when the bullet's function
    /// parameters have no "radius" entry. It is also the fixed radius and falloff base in
    /// finalize_skill.
    /// </summary>
    public ObscuredFloat BOMB_AFFECT_RADIUS = 100f;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so instance() returns null once the battle scene is
    /// gone.
    /// </summary>
    static KgGameLogic s_instance = null;
    public ScenePlay m_scenePlay = null;
    public Transform m_scene = null;
    public Transform m_sceneRoot = null;
    public Transform m_btnStart = null;

    /// <summary>
    /// Map objects the player currently has selected or controls. onTouchEnded and on_touch_cancel
    /// read m_curTower for barrack rally moves and m_curHero / m_curHero2 for hero orders.
    /// </summary>
    public GameObject m_curTower { get; set; }
    public GameObject m_curHero { get; set; }
    public GameObject m_curHero2 { get; set; }
    public GameObject m_curPet { get; set; }

    /// <summary>
    /// Running total of the nLife values of killed monsters, added in co_monster_killed.
    /// record_wave uses it as the infinity-mode score.
    /// </summary>
    [HideInInspector] public ObscuredInt m_killedLife = 0;
    /// <summary>
    /// Number of hon slots. Start resets it to 1 and adds every "count" stat from the HonSlot
    /// upgrade buffs.
    /// </summary>
    [HideInInspector] public ObscuredInt m_honSoltCount = 1;
    /// <summary>
    /// Multiplier passed to add_item for random rewards. co_finalize_game_play sets it to 0.5, 0.7
    /// or 1.0.
    /// </summary>
    [HideInInspector] public ObscuredFloat m_rewardRate = 1.0f;

    /// <summary>
    /// Maps an end-point id to the path-group indices (children of imgBG) that finish there.
    /// on_start_hon_monster picks one of these paths at random for each hon unit.
    /// </summary>
    private Dictionary<int, List<int>> m_listEndPath = new Dictionary<int, List<int>>();
    /// <summary>
    /// Hero active-skill durations, built in Start from the hero's base "active_time" plus its
    /// growth value at the hero's grade level.
    /// </summary>
    [HideInInspector] public ObscuredInt m_activeTime1 = 0;
    [HideInInspector] public ObscuredInt m_activeTime2 = 0;

    /// <summary>
    /// Every mercenary spawned by summon_warrior is appended here.
    /// </summary>
    private List<GameObject> m_listDeathAngels = new List<GameObject>();
    /// <summary>
    /// Hon monster name mapped to how many of it are queued. start_hon_monster fills it, and
    /// on_start_hon_monster or stop_hon_monster empties it.
    /// </summary>
    [HideInInspector] public Dictionary<string, int> m_selectedHon = new Dictionary<string, int>();

    public Transform m_boundary = null;
    public Image m_lifeWarning = null;
    public Image m_iceBG = null;

    public GameObject m_snowParticle = null;
    public Transform[] m_goldPath = null;
    public Transform m_iconGold = null;
    public Text m_textGold = null;
    public Transform m_finalWave = null;
    public Transform m_btnMegaBomb = null;
    public NewMonList m_newMonList = null;

    /// <summary>
    /// Stays false until start_wave runs. co_navigate_path keeps replaying its path preview only
    /// while this is false.
    /// </summary>
    public static bool s_isGameStarted = false;

    [HideInInspector] public Transform m_rootBattle = null;
    [HideInInspector] public Transform m_rootTouch = null;

    /// <summary>
    /// Level canvas loaded in co_init_step2_stage. Its RectTransform size times 1.25 becomes
    /// m_mapPixelSize, and that same 1.25 factor is applied to every path point position in this
    /// class.
    /// </summary>
    [HideInInspector] public GameObject m_mapCanvas = null;
    [HideInInspector] public Vector2 m_mapPixelSize = Vector2.zero;

    /// <summary>
    /// m_idxCurWave is the 0-based index into m_curLevelData.listWaves. m_idCurWave counts the
    /// waves started so far and is 1-based once play begins.
    /// </summary>
    [HideInInspector] public ObscuredInt m_idxCurWave = 0;
    [HideInInspector] public ObscuredInt m_idCurWave = 0;

    [HideInInspector] public ObscuredInt m_waveCount;
    [HideInInspector] public ObscuredInt m_curGameLife;
    [HideInInspector] public ObscuredInt m_cntClearStar;
    [HideInInspector] public ObscuredInt m_prevClearStar;

    /// <summary>
    /// Per-battle use counters for consumable items 1 to 7, incremented in onTouchEnded and reset
    /// in co_init_step1.
    /// </summary>
    [HideInInspector] public int m_usedItem1 = 0;
    [HideInInspector] public int m_usedItem2 = 0;
    [HideInInspector] public int m_usedItem3 = 0;
    [HideInInspector] public int m_usedItem4 = 0;
    [HideInInspector] public int m_usedItem5 = 0;
    [HideInInspector] public int m_usedItem6 = 0;
    [HideInInspector] public int m_usedItem7 = 0;

    /// <summary>
    /// Cleared whenever an item use finishes or is cancelled.
    /// </summary>
    [HideInInspector] public bool m_isItemWorking = false;

    [HideInInspector] public _StageLevel m_curLevelData = null;

    /// <summary>
    /// Meteor (thunderbolt) modifiers gathered from upgrade buffs in Start. The A fields are flat
    /// additions; the P fields are fractions, for example a percent stat of 20 gives 0.2.
    /// </summary>
    [HideInInspector] public float m_meteorDamageA = 0f;
    [HideInInspector] public float m_meteorDamageP = 0f;
    [HideInInspector] public float m_meteorRangeA = 0f;
    [HideInInspector] public float m_meteorRangeP = 0f;
    [HideInInspector] public float m_meteorCooltimeA = 0f;
    [HideInInspector] public float m_meteorCooltimeP = 0f;
    [HideInInspector] public float m_meteorStun = 0f;
    [HideInInspector] public float m_honEnergyCooltimeA = 0f;
    [HideInInspector] public float m_honEnergyCooltimeP = 0f;

    /// <summary>
    /// Reward lists filled by co_finalize_game_play for the win popup. Only one of m_firstRewards
    /// and m_defaultRewards is non-null after a win.
    /// </summary>
    [HideInInspector] public List<ItemUserData> m_firstRewards = null;
    [HideInInspector] public List<ItemUserData> m_defaultRewards = null;
    [HideInInspector] public List<ItemUserData> m_randomRewards = null;

    /// <summary>
    /// One entry per path group, indexed like the groups under imgBG. A group whose start names an
    /// earlier group appends that earlier portal and button again instead of creating new ones.
    /// </summary>
    [HideInInspector] public List<GameObject> m_listPortal = null;
    [HideInInspector] public List<FollowButton> m_listStart = null;
    /// <summary>
    /// End-point buttons shown while choosing where hon monsters enter. show_hon_path toggles them
    /// all together.
    /// </summary>
    List<FollowButton> m_listEnd = null;

    /// <summary>
    /// Upgrade buff target name mapped to every buff that applies to it, built once in Start from
    /// the player's purchased upgrade levels.
    /// </summary>
    [HideInInspector] public Dictionary<string, List<_UpgradeBuff>> m_dicUpgradeBuff = null;

    private ObscuredInt m_idStageLevel = 0;
    private ObscuredInt m_curGameGold = 0;

    /// <summary>
    /// Tag counter for DOTween ids. generate_tween_tag pre-increments it, so the first tag handed
    /// out is 1001.
    /// </summary>
    static int s_nTweenTag = 1000;

    /// <summary>
    /// Accumulated unpaused battle time in real seconds; Update does not scale it by game speed.
    /// </summary>
    static float s_curGameTime = 0.0f;
    static Color[] s_colorPath = new Color[] {
        Color.red, Color.green, Color.blue,
        Color.cyan, Color.magenta, new Color(1f, 1f, 0f),
        Color.white, Color.grey, Color.black,
    };

    [HideInInspector] public bool m_bAwakeFinished = false;

    Button[] m_arrBtnSites = null;
    Transform[] m_massArcherPoints = null;

    /// <summary>
    /// What the next map touch will do. set_touch_mode stores it, onTouchEnded acts on it, and
    /// on_touch_cancel undoes it.
    /// </summary>
    public enum E_WAIT_TOUCH
    {
        EWAIT_NONE = 0,
        EWAIT_SUMMON_MERCENARY,
        EWAIT_THUNDERBOLT,
        EWAIT_RESET_BARRACK_POS,
        EWAIT_HERO_MOVE,
        EWAIT_HERO_ACTIVE,
        EWAIT_HERO2_MOVE,
        EWAIT_HERO2_ACTIVE,
        EWAIT_ADD_GOLD,
        EWAIT_ADD_LIFE,
        EWAIT_FREEZE,
        EWAIT_BIG_BOMB,
        EWAIT_SUPER_BOMB,
        EWAIT_MEGA_BOMB,
        EWAIT_SMALL_BOMB,
        NUM,
    };
    /// <summary>
    /// DOTween id for menu and item tweens, such as the freeze timer. Game speed rescales these
    /// tweens but freezing does not stall them.
    /// </summary>
    [HideInInspector] public int m_tagMenu = 0;
    /// <summary>
    /// DOTween id for the scheduled monster spawns from trigger_wave. Pausing and freezing slow
    /// these tweens down.
    /// </summary>
    int m_tagCallMon = 0;
    /// <summary>
    /// While true, update_game_speed leaves the spawn tweens at their frozen time scale.
    /// </summary>
    bool m_isFreezing = false;
    E_WAIT_TOUCH m_touchMode;

    /// <summary>
    /// Speed step 1, 2 or 3. set_game_speed turns it into the multiplier s_curGameSpeed.
    /// </summary>
    public static int s_curGameSpeedIndex = 1;
    static float s_curGameSpeed = 1.0f;
    static bool s_isGamePaused = false;
    public static bool s_isGameOver = false;

    /// <summary>
    /// Last position of the path-preview effect, used by update_dir_path to work out its heading.
    /// </summary>
    Vector3 m_prevPos = Vector3.zero;

    public static KgGameLogic instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Returns a new id each call, so each tag can later be killed or rescaled on its own.
    /// </summary>
    public static int generate_tween_tag()
    {
        return ++s_nTweenTag;
    }
    public ObscuredInt get_stage_level()
    {
        return m_idStageLevel;
    }
    public ObscuredInt get_game_gold()
    {
        return m_curGameGold;   
    }

    void Awake()
    {
        s_instance = this;
    }

    /// <summary>
    /// Runs the whole battle setup across many frames. Raycasters stay off until the end so input
    /// cannot reach a half-built map, and the final resume() is what starts game time.
    /// </summary>
    IEnumerator Start()
    {
        Debug.Log("Start...");

        // Level numbers below 1 are clamped up to 1 before any lookup uses them.
        if (Globals.instance().m_level < 1) Globals.instance().m_level = 1;
        // For non-Story runs, the difficulty is capped by the stars already earned on this level:
        // under 3 stars falls back to Story, 3 to Challenge, and 4 to Hard. With 5 or more stars
        // the chosen difficulty is kept.
        if(Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Story)
        {
            int star_count = Globals.instance().get_clear_state_star(Globals.instance().m_level);
            if (star_count < 3) Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Story;
            else if (star_count < 4) Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Challenge;
            else if (star_count < 5) Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Hard;
        }

        while (!DataManager.instance().m_isLoaded) yield return null;

        // This point is reached only after DataManager.m_isLoaded turns true; until then the loop
        // above yields one frame per check.
        s_curGameTime = 0f;
        Globals.instance().m_isBattle = true;
        Globals.instance().m_isWinBattle = false;

        s_isGameStarted = false;

        // The order matters. co_init_step1 sets m_curLevelData and m_idStageLevel, which
        // init_slots and co_init_step2_stage read. The stage step must finish before heroes are
        // placed on its map.
        co_init_step1();
        init_slots();
        yield return StartCoroutine(co_init_step2_stage());

        // The first four keys are looked up in the tower upgrade table and the last two in the
        // unit upgrade table (the i<4 test below).
        string[] strUpgradeKey = { "Barrack", "Archer", "Cannon", "Magic", "Hon", "Meteor" };
        m_dicUpgradeBuff = new Dictionary<string, List<_UpgradeBuff>>();
        for (int i = 0; i < strUpgradeKey.Length; i++)
        {
            _UpgradeInfo upgradeInfo = (i<4 ? UpgradeInfoLoader.instance().m_upgradeTower[strUpgradeKey[i]] : UpgradeInfoLoader.instance().m_upgradeUnit[strUpgradeKey[i]]);
            for (int j = 0; j < upgradeInfo.skills.Count; j++)
            {
                UpgradeUserData userdData = DataManager.instance().get_upgrade_user_data(j, strUpgradeKey[i]);
                // A skill is skipped when the player has no saved data for it or its level is 0.
                if (userdData == null || userdData.lv <= 0) continue;
                _UpgradeSkill upgradeSKill = upgradeInfo.skills[j];
                // Levels are cumulative: a skill at lv 3 contributes the buffs of levels 0, 1 and
                // 2, capped by how many levels the skill defines.
                for(int k=0; k<userdData.lv && k<upgradeSKill.levels.Count; k++)
                {
                    _UpgradeLevel upgradeLevel = upgradeSKill.levels[k];
                    for(int m=0; m < upgradeLevel.buffs.Count;m++)
                    {
                        _UpgradeBuff buff = upgradeLevel.buffs[m];
                        for (int l = 0; l < buff.target.Length; l++)
                        {
                            // A buff with several targets is added under each target, and buffs
                            // from different skills pile into the same list, so one target can
                            // hold many entries.
                            if(!m_dicUpgradeBuff.ContainsKey(buff.target[l])) m_dicUpgradeBuff[buff.target[l]] = new List<_UpgradeBuff>();
                            m_dicUpgradeBuff[buff.target[l]].Add(buff);
                        }
                    }
                }
            }
        }

        yield return null;

        // Each buff adds only the first stat it has, in the order ap, ap_p, arx, arx_p, because of
        // the else-if chain. Percent stats are scaled by 0.01, so an ap_p of "25" adds 0.25 to
        // m_meteorDamageP.
        m_meteorDamageA = 0f; m_meteorDamageP = 0f; m_meteorRangeA = 0f; m_meteorRangeP = 0f;
        if (instance().m_dicUpgradeBuff.ContainsKey("Meteor"))
        {
            List<_UpgradeBuff> listBuff = instance().m_dicUpgradeBuff["Meteor"];
            for (int i = 0; i < listBuff.Count; i++)
            {
                if (listBuff[i].dicStat.ContainsKey("ap")) m_meteorDamageA += float.Parse(listBuff[i].dicStat["ap"][0]);
                else if (listBuff[i].dicStat.ContainsKey("ap_p")) m_meteorDamageP += float.Parse(listBuff[i].dicStat["ap_p"][0])*0.01f;
                else if (listBuff[i].dicStat.ContainsKey("arx")) m_meteorRangeA += float.Parse(listBuff[i].dicStat["arx"][0]);
                else if (listBuff[i].dicStat.ContainsKey("arx_p")) m_meteorRangeP += float.Parse(listBuff[i].dicStat["arx_p"][0])*0.01f;
            }
        }

        // Meteor cooldown modifiers are totalled the same way. A "cooltime" stat takes precedence
        // over "cooltime_p" within a single buff.
        m_meteorCooltimeA = 0f; m_meteorCooltimeP = 0f;
        if (instance().m_dicUpgradeBuff.ContainsKey("MeteorCooltime"))
        {
            List<_UpgradeBuff> listBuff = instance().m_dicUpgradeBuff["MeteorCooltime"];
            for (int i = 0; i < listBuff.Count; i++)
            {
                if (listBuff[i].dicStat.ContainsKey("cooltime")) m_meteorCooltimeA += float.Parse(listBuff[i].dicStat["cooltime"][0]);
                else if (listBuff[i].dicStat.ContainsKey("cooltime_p")) m_meteorCooltimeP += float.Parse(listBuff[i].dicStat["cooltime_p"][0])*0.01f;
            }
        }

        // Stun seconds from every MeteorTarget buff are summed. co_fire_thunderbolt stuns only
        // when the total is above 0.
        m_meteorStun = 0f;
        if (instance().m_dicUpgradeBuff.ContainsKey("MeteorTarget"))
        {
            List<_UpgradeBuff> listBuff = instance().m_dicUpgradeBuff["MeteorTarget"];
            for (int i = 0; i < listBuff.Count; i++)
            {
                if (listBuff[i].dicStat.ContainsKey("stun")) m_meteorStun += float.Parse(listBuff[i].dicStat["stun"][0]);
            }
        }

        // Hon energy cooldown modifiers follow the same flat-plus-fraction rule as the meteor
        // cooldown.
        m_honEnergyCooltimeA = 0f;
        m_honEnergyCooltimeP = 0f;
        if (instance().m_dicUpgradeBuff.ContainsKey("HonEnergy"))
        {
            List<_UpgradeBuff> listBuff = instance().m_dicUpgradeBuff["HonEnergy"];
            for (int i = 0; i < listBuff.Count; i++)
            {
                if (listBuff[i].dicStat.ContainsKey("cooltime")) m_honEnergyCooltimeA += float.Parse(listBuff[i].dicStat["cooltime"][0]);
                else if (listBuff[i].dicStat.ContainsKey("cooltime_p")) m_honEnergyCooltimeP += float.Parse(listBuff[i].dicStat["cooltime_p"][0])*0.01f;
            }
        }

        // One slot is always present; each HonSlot buff's "count" adds more. For example, two
        // buffs with count 1 give 3 slots.
        m_honSoltCount = 1;
        if (instance().m_dicUpgradeBuff.ContainsKey("HonSlot"))
        {
            List<_UpgradeBuff> listBuff = instance().m_dicUpgradeBuff["HonSlot"];
            for (int i = 0; i < listBuff.Count; i++)
            {
                if (listBuff[i].dicStat.ContainsKey("count")) m_honSoltCount += int.Parse(listBuff[i].dicStat["count"][0]);
            }
        }

        yield return null;

        // GetComponentsInChildren includes the heroPos transform itself at index 0, so index 1 is
        // the first child marker and index 2 the second.
        Transform[] heroPos = m_mapCanvas.transform.Find("heroPos").GetComponentsInChildren<Transform>();
        Vector3 posHero = Vector3.zero; 
        // Without a marker the hero starts at the map origin. The 1.25 factor matches the map
        // scaling applied in co_init_step2_stage.
        if (heroPos.Length > 1) posHero = heroPos[1].localPosition * 1.25f;
        GameObject hero = null;

        // The first hero is placed only when the level allows it and a hero is selected; index 0
        // means no hero.
        if (!m_curLevelData.disableHero1 && Globals.instance().firstHeroIndex > 0)
        {
            UnitUserData heroData = DataManager.instance().get_unit_user_data(Globals.instance().firstHeroIndex, "Hero");

            if (heroData != null)
            {
                string id = "hero" + Globals.instance().firstHeroIndex;
                // The prefab id "hero<N>" is also the key passed to FighterInfoLoader for the
                // hero's stats.
                hero = BundleManager.instance().instantiate_resource<GameObject>("avatar", id, "/Warrior/");

                hero.transform.SetParent(m_rootTouch, false);
                HeroProc comp = hero.GetComponent<HeroProc>();
                comp.init(posHero, FighterInfoLoader.instance().get_data(id), (int)heroData.gLv);
                comp.m_skeletonSelect.gameObject.SetActive(true);
                // Plays the "revive" animation once as the entrance. The select marker is shown so
                // the player can see the hero can be picked.
                comp.m_skeletonUnit.state.SetAnimation(0, "revive", false);
                comp.m_posIndex = 5;

                comp.m_btnUI = m_scenePlay.m_btnHero1.GetComponent<Button>();
                comp.m_btnActiveUI = m_scenePlay.m_btnActive1.GetComponent<Button>();

                // Pathfinding is initialised after HeroProc.init has set the start position.
                hero.GetComponent<AStar>().init();
                m_curHero = hero;

                Button btnSelect = hero.transform.Find("btnSelect").GetComponent<Button>();
                btnSelect.onClick.RemoveAllListeners();
                // Tapping the hero enters hero-move mode after 0.1 s through the scene's
                // on_btn_hero_move method.
                btnSelect.onClick.AddListener(() =>
                {
                    m_scenePlay.Invoke("on_btn_hero_move", 0.1f);
                });

                Transform t = m_scenePlay.m_btnHero1.Find("Text_Level");
                if (t) comp.m_textLevel = t.GetComponent<Text>();

                t = m_scenePlay.m_btnHero1.Find("Text_GLevel");
                // gLv is 0-based, so the label shows one more; a gLv of 0 reads "Lv.1".
                if (t) t.GetComponent<Text>().text = "Lv." + ((int)heroData.gLv + 1);

                // The active duration is the base value plus the growth table entry at the hero's
                // grade. For example, base 5 with growth[2] = 2 at gLv 2 gives 7.
                m_activeTime1 = int.Parse(comp.m_unitInfo.dicInfo["active_time"]);
                if (comp.m_data.growth.ContainsKey("active_time"))
                {
                    m_activeTime1 += (int)comp.m_data.growth["active_time"][(int)heroData.gLv];
                }

            }
            // The button icon and skill icon are loaded whenever a first hero index is set, even
            // if no unit data was found for it.
            Transform icon = m_scenePlay.m_btnHero1.Find("RawIconBG/RawIcon");
            if (icon) icon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_R_" + Globals.instance().firstHeroIndex, "/Picture/");
            m_scenePlay.m_btnActive1.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_hero" + Globals.instance().firstHeroIndex + "_1", "/03_Skill/");

            yield return null;
        }

        // The same three conditions as in co_init_step1, so the second hero appears exactly when
        // its button was enabled there.
        if (!m_curLevelData.disableHero2 && Globals.instance().secondHeroIndex > 0 && Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard)
        {
            // Without a second marker, the second hero reuses the first hero's position (or the
            // origin).
            if (heroPos.Length > 2) posHero = heroPos[2].localPosition * 1.25f;
            UnitUserData heroData = DataManager.instance().get_unit_user_data(Globals.instance().secondHeroIndex, "Hero");

            if (heroData != null)
            {
                string id = "hero" + Globals.instance().secondHeroIndex;
                GameObject hero2 = BundleManager.instance().instantiate_resource<GameObject>("avatar", id, "/Warrior/");

                hero2.transform.SetParent(m_rootTouch, false);
                HeroProc comp = hero2.GetComponent<HeroProc>();
                comp.init(posHero, FighterInfoLoader.instance().get_data(id), (int)heroData.gLv);
                comp.m_skeletonSelect.gameObject.SetActive(true);
                comp.m_skeletonUnit.state.SetAnimation(0, "revive", false);
                comp.m_posIndex = 5;

                comp.m_btnUI = m_scenePlay.m_btnHero2.GetComponent<Button>();
                comp.m_btnActiveUI = m_scenePlay.m_btnActive2.GetComponent<Button>();  

                hero2.GetComponent<AStar>().init();
                m_curHero2 = hero2;

                Button btnSelect = hero2.transform.Find("btnSelect").GetComponent<Button>();
                btnSelect.onClick.RemoveAllListeners();
                btnSelect.onClick.AddListener(() =>
                {
                    m_scenePlay.Invoke("on_btn_hero2_move", 0.1f);
                });

                Transform t = m_scenePlay.m_btnHero2.Find("Text_Level");
                if (t) comp.m_textLevel = t.GetComponent<Text>();

                t = m_scenePlay.m_btnHero2.Find("Text_GLevel");
                if (t) t.GetComponent<Text>().text = "Lv." + ((int)heroData.gLv + 1);

                m_activeTime2 = int.Parse(comp.m_unitInfo.dicInfo["active_time"]);
                if (comp.m_data.growth.ContainsKey("active_time"))
                {
                    m_activeTime2 += (int)comp.m_data.growth["active_time"][(int)heroData.gLv];
                }
            }
            Transform icon2 = m_scenePlay.m_btnHero2.Find("RawIconBG/RawIcon");
            if (icon2) icon2.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_R_" + Globals.instance().secondHeroIndex, "/Picture/");
            m_scenePlay.m_btnActive2.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_hero" + Globals.instance().secondHeroIndex + "_1", "/03_Skill/");

            yield return null;
        }

        // Refreshes the zoom limits for the new map size. When a first hero exists, the view is
        // centred on it by moving the zoom root to the negated hero position.
        PinchZoom pinchZoom = m_sceneRoot.GetComponent<PinchZoom>();
        pinchZoom.on_update_min();
        if (hero) pinchZoom.set_pos(pinchZoom.transform.parent.InverseTransformPoint(hero.transform.position * -1f));

        // This wait uses real seconds; game time is still paused here.
        yield return new WaitForSeconds(1.25f);

        // Fallback camera target if no path group creates a new portal at index 0.
        Vector3 movePos = pinchZoom.transform.localPosition;

        // Rebuilt on each Start, so no buttons from a previous setup remain.
        m_listEnd = new List<FollowButton>();
        m_listEndPath.Clear();

        // Each child of imgBG is one path group. Its first child is the start point, its last
        // child the end point, and the group's index i is used as the path index throughout.
        Transform rootPath = m_mapCanvas.transform.Find("imgBG");
        for (int i = 0; i < rootPath.childCount; i++)
        {
            // One frame per group keeps the prefab instantiation spread over several frames.
            yield return null;

            Transform pathGroup = rootPath.GetChild(i);
            if (pathGroup.childCount > 0)
            {
                //createEnd
                Transform end = pathGroup.GetChild(pathGroup.childCount - 1);
                // Every non-empty group gets a hon-path button at its end. It starts hidden and
                // follows the boundary rect so it stays on screen.
                GameObject objStart = BundleManager.instance().instantiate_resource<GameObject>("s_play", "Button_HonPath", "/Prefabs/");

                FollowButton scriptStart = objStart.GetComponent<FollowButton>();
                scriptStart.transform.SetParent(m_boundary, false);
                scriptStart.transform.position = end.position;
                scriptStart.gameObject.SetActive(false);
                scriptStart.m_rectBoundry = (RectTransform)m_boundary;
                scriptStart.m_startPos = end;

                // Ends carrying a PathEnd share one id. Groups with the same id are merged into
                // one m_listEndPath entry, and only the first group's button gets a click handler
                // and goes into m_listEnd.
                PathEnd comp = end.GetComponent<PathEnd>();
                if (comp)
                {
                    if (!m_listEndPath.ContainsKey(comp.m_id)) m_listEndPath[comp.m_id] = new List<int>();
                    m_listEndPath[comp.m_id].Add(i);
                    if (m_listEndPath[comp.m_id].Count == 1)
                    {
                        int pathID = comp.m_id;
                        scriptStart.GetComponent<Button>().onClick.AddListener(delegate { on_start_hon_monster(pathID); });
                        m_listEnd.Add(scriptStart);
                    }
                }
                else
                {
                    // Without a PathEnd, the group index is its own key, so each such end gets its
                    // own button.
                    if (!m_listEndPath.ContainsKey(i)) m_listEndPath[i] = new List<int>();
                    m_listEndPath[i].Add(i);
                    int pathID = i;
                    scriptStart.GetComponent<Button>().onClick.AddListener(delegate { on_start_hon_monster(pathID); });
                    m_listEnd.Add(scriptStart);
                }

                // A start whose first child exists reuses an earlier portal. The child's name is
                // parsed as that portal's 1-based position in m_listPortal; for example, a child
                // named "1" reuses m_listPortal[0] and m_listStart[0].
                Transform start = pathGroup.GetChild(0);
                if (start.childCount > 0)
                {
                    int idx2use = int.Parse(start.GetChild(0).name);
                    if (m_listPortal.Count >= idx2use)
                    {
                        m_listPortal.Add(m_listPortal[idx2use - 1]);
                        m_listStart.Add(m_listStart[idx2use - 1]);
                    }
                }
                else
                {
                    // A new portal is spawned hidden at the start point. Its start button calls
                    // on_btn_start_wave(true), which lets the player call the wave early.
                    GameObject objPortal = BundleManager.instance().instantiate_resource<GameObject>("s_play", "portal", "/Prefabs/");
                    objPortal.transform.SetParent(m_rootBattle, false);
                    objPortal.transform.position = start.position;
                    objPortal.SetActive(false);
                    m_listPortal.Add(objPortal);

                    // The camera target is the first group's start, passed through
                    // pinchZoom.get_available_pos.
                    if (i == 0)//if start point is 0
                    {
                        movePos = pinchZoom.get_available_pos(pinchZoom.transform.parent.InverseTransformPoint(start.position * -1f));
                    }

                    objStart = BundleManager.instance().instantiate_resource<GameObject>("s_play", "Button_FollowStart", "/Prefabs/");
                    scriptStart = objStart.GetComponent<FollowButton>();
                    scriptStart.transform.SetParent(m_boundary, false);
                    scriptStart.transform.position = start.position;
                    scriptStart.gameObject.SetActive(false);
                    scriptStart.m_rectBoundry = (RectTransform)m_boundary;
                    scriptStart.m_startPos = objPortal.transform;

                    scriptStart.GetComponent<Button>().onClick.AddListener(delegate { m_scenePlay.on_btn_start_wave(true); });
                    m_listStart.Add(scriptStart);
                }
            }
        }
        // Pans to the chosen start over 0.5 s, then waits that long before previewing wave index
        // 0.
        pinchZoom.transform.DOLocalMove(movePos, .5f);

        yield return new WaitForSeconds(.5f);

        m_scenePlay.show_next_wave_prog(m_curLevelData.listWaves[m_idxCurWave], true);

        // Input is turned back on here; co_init_step2_stage switched both raycasters off.
        m_scene.GetComponent<GraphicRaycaster>().enabled = true;
        m_mapCanvas.GetComponent<GraphicRaycaster>().enabled = true;

        // Unpauses and pushes the current speed to all subsystems. Until this point,
        // co_wait_for_time callers stay blocked.
        resume();

        s_isGameOver = false;
        m_bAwakeFinished = true;

        Debug.Log("Start end");

        // Starts the path preview that loops until the first wave begins.
        StartCoroutine(co_navigate_path());

        enable_ui_touch_for_skill(true);
    }

    /// <summary>
    /// Stops the menu and spawn tweens by tag so none fire into a destroyed scene.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("info : game logic destroyed.....");

        DOTween.Kill(m_tagMenu);
        DOTween.Kill(m_tagCallMon);

        s_instance = null;
    }
    /// <summary>
    /// Picks the level data and resets per-battle counters. m_idStageLevel is set only for the
    /// campaign (empty m_mode); in other modes the canvas name comes from m_mode instead.
    /// </summary>
    void co_init_step1()
    {
        if (Globals.instance().m_mode == string.Empty)
        {
            m_idStageLevel = Globals.instance().m_level;
            m_curLevelData = StageInfoLoader.instance().m_stage;

            Debug.Log(string.Format("Loaded Level {0} successed.", m_idStageLevel));
        }
        else
        {
            m_curLevelData = StageInfoLoader.instance().m_stage;

            Debug.Log(string.Format("Loaded Level {0} successed.", Globals.instance().m_mode));
        }

        // The second hero button is hidden when the level disables it, no second hero is selected,
        // or the difficulty is Hard. init_slots later sets these buttons again.
        if (m_curLevelData.disableHero2 || Globals.instance().secondHeroIndex == 0 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
        {
            m_scenePlay.m_btnHero2.gameObject.SetActive(false);
            m_scenePlay.m_btnActive2Root.gameObject.SetActive(false);
        }
        else
        {
            m_scenePlay.m_btnHero2.gameObject.SetActive(true);
            m_scenePlay.m_btnActive2Root.gameObject.SetActive(true);
        }

        m_idCurWave = 0;
        m_idxCurWave = 0;
        // In the campaign this is the final wave id; in other modes trigger_wave wraps wave ids
        // modulo this count.
        m_waveCount = m_curLevelData.listWaves.Count;
        
        m_curGameLife = m_curLevelData.nLife;
        m_killedLife = 0;
        m_usedItem1 = 0;
        m_usedItem2 = 0;
        m_usedItem3 = 0;
        m_usedItem4 = 0;
        m_usedItem5 = 0;
        m_usedItem6 = 0;
        m_usedItem7 = 0;

        // Starts the level with its starting gold. update_gold does nothing when the new amount
        // equals the current one, so a level with 0 gold sends no refresh.
        update_gold(m_curLevelData.nGold);
    }
    /// <summary>
    /// Loads the map canvas, applies closed sites, sorts scenery, and fills the prefab pools for
    /// this level. It needs m_curLevelData and m_idStageLevel from co_init_step1.
    /// </summary>
    IEnumerator co_init_step2_stage()
    {
        Debug.Log("co_init_step2_stage start:" + Globals.instance().m_mode);

        m_rootBattle = m_sceneRoot.Find("battle");
        m_rootTouch = m_sceneRoot.Find("touch");
        // Campaign maps are named after the level number, and other modes after the mode string.
        if (Globals.instance().m_mode == string.Empty)
        {
            m_mapCanvas = BundleManager.instance().stage_resource<GameObject>("CanvasLevel_" + m_idStageLevel);
        }
        else
        {
            m_mapCanvas = BundleManager.instance().stage_resource<GameObject>("CanvasLevel_" + Globals.instance().m_mode);
        }

        // The map is shown at 1.25 times its authored size, and the scene root is resized to
        // match.
        m_mapPixelSize = m_mapCanvas.GetComponent<RectTransform>().sizeDelta * 1.25f;
        m_sceneRoot.GetComponent<RectTransform>().sizeDelta = m_mapPixelSize;
        m_mapCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
        m_mapCanvas.transform.SetParent(m_sceneRoot, false);
        // Both raycasters stay off until Start finishes wiring the map.
        m_scene.GetComponent<GraphicRaycaster>().enabled = false;
        m_mapCanvas.GetComponent<GraphicRaycaster>().enabled = false;

        // Every tower site button routes to the scene's menu_callback. The site array includes
        // inactive buttons so that closed sites keep their index.
        Helper.alloc_callback(m_mapCanvas.transform.Find("btnSites").gameObject, m_scenePlay.menu_callback);
        m_arrBtnSites = m_mapCanvas.transform.Find("btnSites").gameObject.GetComponentsInChildren<Button>(true);

        // The array has one flag per site and starts all true; closed sites from the level data
        // are then switched off.
        PopupTowerRepair.s_openedSite = new bool[m_arrBtnSites.Length];
        for (int i = 0; i < PopupTowerRepair.s_openedSite.Length; i++)
        {
            PopupTowerRepair.s_openedSite[i] = true;
        }

        if (m_curLevelData.closedSite != null)
        {
            for(int i = 0; i < m_curLevelData.closedSite.Count; i++)
            {
                _StageClosedSite site = m_curLevelData.closedSite[i];
                // Site ids are 1-based, and ids beyond the number of sites are ignored. A site
                // with a price is shown as buyable through on_site_off; a free closed site is
                // hidden.
                if(site.id <= PopupTowerRepair.s_openedSite.Length)
                {
                    PopupTowerRepair.s_openedSite[site.id - 1] = false;

                    if (site.price > 0)
                    {
                        PopupTowerRepair.on_site_off(m_arrBtnSites[site.id - 1].transform);
                    }
                    else
                    {
                        m_arrBtnSites[site.id - 1].gameObject.SetActive(false);
                    }
                }
            }
        }

        SpriteRenderer[] trees = m_mapCanvas.transform.Find("Tree").GetComponentsInChildren<SpriteRenderer>(true);
        for(int i = 0; i < trees.Length; i++)
        {
            // Lower objects draw on top: the order is 480 minus the rounded local y. For example,
            // a tree at y = 100.3 gets order 380 and one at y = -50 gets 530.
            trees[i].sortingOrder = 480 - (int)(local_position(trees[i].transform.position).y + 0.5f);
        }

        SpriteRenderer[] lamps = m_mapCanvas.transform.Find("Goal").GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < lamps.Length; i++)
        {
            lamps[i].sortingOrder = 480 - (int)(local_position(lamps[i].transform.position).y + 0.5f);
            // Particles under each lamp draw one step above that lamp.
            ParticleSystemRenderer[] arrPartSys = lamps[i].transform.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for(int j = 0; j < arrPartSys.Length; j++)
            {
                arrPartSys[j].sortingOrder = lamps[i].sortingOrder + 1;
            }
        }

        // If the map has a "Zone" object, its raycast filter is handed to the scene.
        Transform collider = m_mapCanvas.transform.Find("Zone");
        if (collider != null)
        {
            m_scenePlay.m_collider = collider.GetComponent<Collider2DRaycastFilter>();
        }
        yield return null;
        // AMap reads the path layout from the canvas; later get_path_points calls depend on this.
        AMap.instance().set_map_path(m_mapCanvas.transform);
        yield return null;
        // Mass archer origins are the children of this object's pointMassArcher transform, stored
        // in child order.
        m_massArcherPoints = new Transform[transform.Find("pointMassArcher").transform.childCount];
        for (int i = 0; i < transform.Find("pointMassArcher").transform.childCount; i++)
        {
            m_massArcherPoints[i] = transform.Find("pointMassArcher").transform.GetChild(i);
        }
        m_cntClearStar = 0;
        m_curTower = null;
        m_isItemWorking = false;

        // Fresh tween tags for this battle, used by OnDestroy, pause, speed and freeze.
        m_tagMenu = generate_tween_tag();
        m_tagCallMon = generate_tween_tag();

        // Pools every monster type named by the stage. "mon11" also pools "mon12". The name set is
        // then cleared once the pools exist.
        foreach (string key in StageInfoLoader.instance().m_dicName.Keys)
        {
            PrefabPool.instance().init_pool(key, 3, 3, "avatar", "/Monster/");
            if (key == "mon11")
                PrefabPool.instance().init_pool("mon12", 3, 3, "avatar", "/Monster/");
        }
        StageInfoLoader.instance().m_dicName.Clear();

        // Pools are cumulative by grade: a level whose max tower grade is 3 pools grade 1, 2 and 3
        // towers together with their bullets and barrack warriors.
        if (1 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_1", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("war1", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_bomb_1", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_1", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_1", 3, 3, "prefab", "/Bullet/");
        }
        if (2 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("BT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("war2", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_bomb_2", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_2", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_2", 3, 3, "prefab", "/Bullet/");
        }
        if (3 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("BT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("war3", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("blt_spear1", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("CT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_bomb_3", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_3", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_3", 3, 3, "prefab", "/Bullet/");
        }
        if (4 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_4", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("war4", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("MT_4", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_magic_4", 3, 3, "prefab", "/Bullet/");
        }
        if (5 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_5", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_5", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_5", 1, 3, "tower");
            PrefabPool.instance().init_pool("war5", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("blt_spear2", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("CT_5", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_cannon_mine", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("MT_5", 1, 3, "tower");
        }
        if (6 <= m_curLevelData.nMaxTowerGrade)
        {
            PrefabPool.instance().init_pool("AT_6", 1, 3, "tower");
            PrefabPool.instance().init_pool("blt_arrow_6", 3, 3, "prefab", "/Bullet/");
            PrefabPool.instance().init_pool("BT_6", 1, 3, "tower");
            PrefabPool.instance().init_pool("war6", 3, 3, "avatar", "/Warrior/");
            PrefabPool.instance().init_pool("CT_6", 1, 3, "tower");
            PrefabPool.instance().init_pool("MT_6", 1, 3, "tower");
        }

        // Counts the heroes that will be placed, with the same conditions Start uses. hero1 and
        // hero2 also pool the extra effect or trap prefab their skills use.
        int count = 0;
        if (!m_curLevelData.disableHero1 && Globals.instance().firstHeroIndex > 0)
        {
            string hero1 = "hero" + Globals.instance().firstHeroIndex;
            PrefabPool.instance().init_pool(hero1, 1, 1, "avatar", "/Warrior/");
            if (hero1 == "hero1")
            {
                PrefabPool.instance().init_pool("eff_h1_s2", 3, 3, "prefab", "/Skill/");
            }
            else if (hero1 == "hero2")
            {
                PrefabPool.instance().init_pool("blt_Trap", 3, 3, "prefab", "/Bullet/");
            }
            count++;
        }

        if (!m_curLevelData.disableHero2 && Globals.instance().secondHeroIndex > 0 && Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard)
        {
            string hero2 = "hero" + Globals.instance().secondHeroIndex;
            PrefabPool.instance().init_pool(hero2, 1, 1, "avatar", "/Warrior/");
            if (hero2 == "hero1")
            {
                PrefabPool.instance().init_pool("eff_h1_s2", 3, 3, "prefab", "/Skill/");
            }
            else if (hero2 == "hero2")
            {
                PrefabPool.instance().init_pool("blt_Trap", 3, 3, "prefab", "/Bullet/");
            }
            count++;
        }

        // One summon effect is pooled per hero. The short wait runs only when at least one hero
        // exists.
        if (count > 0)
        {
            PrefabPool.instance().init_pool("EFF_Summon", count, count, "avatar", "/Warrior/");
            yield return new WaitForSeconds(0.625f);
        }
    }

    /// <summary>
    /// Before the first wave, an arrow effect traces each enemy path in turn at 1000 units per
    /// second, with 0.5 s between paths. It stops as soon as s_isGameStarted turns true.
    /// </summary>
    IEnumerator co_navigate_path()
    {
        GameObject fx = PrefabPool.instance().pop_unit("Eff_NavigatePath", "s_play", "/Prefabs/");
        // The effect starts at the first point of path 0, scaled like all other path points.
        fx.transform.localPosition = AMap.instance().get_path_points(0)[0].localPosition * 1.25f;
        fx.transform.SetParent(m_rootBattle, false);
        yield return new WaitForSeconds(0.5f);

        int maxPath = AMap.instance().max_path();
        while (!s_isGameStarted)
        {
            for (int i = 0; i < maxPath; ++i)
            {
                Transform[] path = AMap.instance().get_path_points(i);
                float fDis = 0;
                Vector3[] arrPoints = new Vector3[path.Length];

                for (int j = 0; j < arrPoints.Length; j++)
                {
                    arrPoints[j] = path[j].localPosition * 1.25f;
                    if (j > 0) fDis += Vector2.Distance(arrPoints[j - 1], arrPoints[j]);
                }

                fx.transform.localPosition = arrPoints[0];

                fx.SetActive(true);
                // The duration comes from the polyline length. For example, a path 2500 units long
                // takes 2.5 s, and the wait below covers 3.0 s before the next path starts.
                float fDuration = fDis / 1000f;
                m_prevPos = fx.transform.localPosition;
                fx.transform.DOLocalPath(arrPoints, fDuration, PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    update_dir_path(fx.transform);
                }).OnComplete(() =>
                {
                    fx.SetActive(false);
                });

                // s_isGameStarted is polled every frame, so a wave start returns the effect to the
                // pool within a frame instead of waiting for the path to finish.
                fDuration += 0.5f;
                while (fDuration >= 0)
                {
                    yield return null;
                    fDuration -= Time.deltaTime;
                    if (s_isGameStarted)
                    {
                        PrefabPool.instance().return_to_pool("Eff_NavigatePath", fx, 0.125f);
                        yield break;
                    }
                }
                yield return null;
            }
        }
        // Reached when the game had already started at the top of an outer loop pass.
        PrefabPool.instance().return_to_pool("Eff_NavigatePath", fx, 0.125f);
    }
    /// <summary>
    /// Turns the effect to face its direction of travel. diff points backward from the current to
    /// the previous position, so 180 degrees is added. For example, moving along +x gives diff (-d,
    /// 0), atan2 = 180, and the result is 360, facing right.
    /// </summary>
    void update_dir_path(Transform tr)
    {
        Vector3 diff = m_prevPos - tr.localPosition;
        float rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        tr.eulerAngles = new Vector3(0.0f, 0.0f, rot_z + 180.0f);

        m_prevPos = tr.localPosition;
    }

    /// <summary>
    /// Game time advances only while unpaused, and by real delta rather than scaled by speed.
    /// </summary>
    void Update()
    {
        if (is_game_paused()) return;
        s_curGameTime += Time.deltaTime;
    }

    /// <summary>
    /// Locks the summon, thunderbolt, hon and item buttons until the first wave, and sets the hero
    /// buttons from the level flags and the hero choices.
    /// </summary>
    void init_slots()
    {
        m_scenePlay.m_btnSlot1.GetComponent<Button>().interactable = false;
        m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(true);

        m_scenePlay.m_btnSlot2.GetComponent<Button>().interactable = false;
        m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(true);

        // If the first hero slot is empty but a second hero exists that cannot be used here
        // (disabled, or Hard difficulty), that hero moves into the first slot. This writes to
        // Globals, so the change persists after the battle.
        if(!m_curLevelData.disableHero1 && Globals.instance().firstHeroIndex == 0 && Globals.instance().secondHeroIndex > 0)
        {
            if(m_curLevelData.disableHero2 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
            {
                Globals.instance().firstHeroIndex = Globals.instance().secondHeroIndex;
                Globals.instance().secondHeroIndex = 0;
            }
        }

        // The first hero button appears only when a first hero is set; disableHero1 leaves it
        // visible but locked.
        m_scenePlay.m_btnHero1.gameObject.SetActive(Globals.instance().firstHeroIndex > 0);
        if (m_curLevelData.disableHero1)
        {
            m_scenePlay.m_btnHero1.GetComponent<Button>().interactable = false;
            m_scenePlay.m_btnHero1.Find("imgLock").gameObject.SetActive(true);
        }
        else
        {
            m_scenePlay.m_btnHero1.GetComponent<Button>().interactable = true;
            m_scenePlay.m_btnHero1.Find("imgLock").gameObject.SetActive(false);
        }

        // The second hero button needs a second hero and a difficulty other than Hard.
        m_scenePlay.m_btnHero2.gameObject.SetActive(Globals.instance().secondHeroIndex > 0 && Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard);
        if (m_curLevelData.disableHero2 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
        {
            m_scenePlay.m_btnHero2.GetComponent<Button>().interactable = false;
            m_scenePlay.m_btnHero2.Find("imgLock").gameObject.SetActive(true);
        }
        else
        {
            m_scenePlay.m_btnHero2.GetComponent<Button>().interactable = true;
            m_scenePlay.m_btnHero2.Find("imgLock").gameObject.SetActive(false);
        }

        // Hon summoning is hidden when the level disables it; otherwise the button is shown locked
        // until start_wave unlocks it.
        if (m_curLevelData.disableHon)
        {
            m_scenePlay.m_btnSummonHon.gameObject.SetActive(false);
        }
        else
        {
            m_scenePlay.m_btnSummonHon.gameObject.SetActive(true);
            m_scenePlay.m_btnSummonHon.GetComponent<Button>().interactable = false;
            m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(true);
        }

        m_scenePlay.m_btnItemBook.GetComponent<Toggle>().interactable = false;
        m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(true);
    }

    /// <summary>
    /// Cycles the speed step 1 -&gt; 2 -&gt; 3 -&gt; 1.
    /// </summary>
    public void on_btn_game_speed()
    {
        set_game_speed(s_curGameSpeedIndex % 3 + 1);
    }

    /// <summary>
    /// The multiplier is 1 + (step - 1) * 0.75: step 1 is 1.0, step 2 is 1.75 and step 3 is 2.5.
    /// The current pause flag is passed again to each subsystem, and the step is stored in
    /// Globals.gameSpeed.
    /// </summary>
    public void set_game_speed(int _speed)
    {
        s_curGameSpeedIndex = _speed;
        s_curGameSpeed = 1.0f + ((s_curGameSpeedIndex - 1) * 0.75f);
        Agent.set_game_pause(s_isGamePaused);
        PetProc.set_game_pause_pet(s_isGamePaused);
        BltTrap.set_game_pause_trap(s_isGamePaused);
        KgUnit.set_game_pause_bullet(s_isGamePaused);
        Globals.instance().gameSpeed = s_curGameSpeedIndex;
        update_game_speed(s_curGameSpeed);
    }

    public static float get_game_speed()
    {
        return s_curGameSpeed;
    }

    public static int get_speed_index()
    {
        return s_curGameSpeedIndex;
    }

    public static bool is_game_paused()
    {
        return s_isGamePaused;
    }

    /// <summary>
    /// Sets every pause flag and scales all tweens and the pool to speed 0. Game time in Update and
    /// co_wait_for_time also stops.
    /// </summary>
    public void pause()
    {
        s_isGamePaused = true;
        Agent.set_game_pause(true);
        PetProc.set_game_pause_pet(true);
        BltTrap.set_game_pause_trap(true);
        KgUnit.set_game_pause_bullet(true);

        update_game_speed(0f);
    }

    /// <summary>
    /// Clears the pause flags and restores the stored speed multiplier, not 1.
    /// </summary>
    public void resume()
    {
        s_isGamePaused = false;
        Agent.set_game_pause(false);
        PetProc.set_game_pause_pet(false);
        BltTrap.set_game_pause_trap(false);
        KgUnit.set_game_pause_bullet(false);

        update_game_speed(s_curGameSpeed);
    }

    /// <summary>
    /// Pushes one speed to the scene, the prefab pool, menu tweens and atlas animations. The spawn
    /// tweens are skipped while a freeze holds them near zero.
    /// </summary>
    public void update_game_speed(float speed)
    {
        m_scenePlay.set_update_speed(speed);
        PrefabPool.instance().set_update_speed(speed);
        Helper.tween_time_scale(m_tagMenu, speed, true);
        if (!m_isFreezing)
            Helper.tween_time_scale(m_tagCallMon, speed, true);
        AtlasAnimator.set_update_speed(speed);
    }

    /// <summary>
    /// Waits a span of game time: it blocks while paused, then counts time down by real delta times
    /// game speed. For example, 1.0 at speed 2.5 finishes after about 0.4 real seconds. With the
    /// default 0 it only blocks while paused.
    /// </summary>
    public static IEnumerator co_wait_for_time(float _time = 0.0f)
    {
        while (is_game_paused())
            yield return null;

        while (0.0f < _time)
        {
            yield return null;

            _time -= Time.deltaTime * get_game_speed();

            while (is_game_paused())
                yield return null;
        }
    }

    /// <summary>
    /// Converts a world position into m_rootBattle's local space; the z value is dropped by the
    /// Vector2 result.
    /// </summary>
    public Vector2 local_position(Vector3 _posWorld)
    {
        return m_rootBattle.InverseTransformPoint(_posWorld);
    }

    public Vector2 world_position(Vector3 _posLocal)
    {
        return m_rootBattle.TransformPoint(_posLocal);
    }

    /// <summary>
    /// Called when a monster reaches a path waypoint. Every stage event whose source path and point
    /// index match spawns its monster on the event's destination path, so each monster passing that
    /// point triggers it. These spawns never end a wave.
    /// </summary>
    public void on_way_point_changed(int idxPoint, MonProc mon)
    {
        if (m_curLevelData.listEvents.Count <= 0) return;

        for (int i = 0; i < m_curLevelData.listEvents.Count; i++)
        {
            _StageEvent evt = m_curLevelData.listEvents[i];
            if (mon.m_idPath == evt.id_src_path && idxPoint == evt.idx_event_point)
            {
                start_monster(evt.strEventMonId, evt.id_dest_path, false);
            }
        }
    }
    /// <summary>
    /// Returns the listed price for a closed site id, or 100 for any site not listed.
    /// </summary>
    public int get_price_to_open_site(int id)
    {
        if(m_curLevelData.closedSite != null)
        {
            for(int i = 0; i < m_curLevelData.closedSite.Count; i++)
            {
                _StageClosedSite site = m_curLevelData.closedSite[i];
                if (site.id == id) return site.price;
            }
        }
        return 100;
    }

    /// <summary>
    /// Subtracts the leaking monster's nLife, clamped at 0. Once life is 0, later calls return at
    /// once, so the lose flow runs only once.
    /// </summary>
    public void decrease_life(MonProc _mon)
    {
        if (m_curGameLife <= 0) return;
        m_curGameLife -= _mon.m_data.nLife;
        if (m_curGameLife < 0) m_curGameLife = 0;
        gameObject.SendMessage("refresh_ui");

        SoundPool.instance().play_sound("ingame_stage_life1", null);

        // Warning strength is the fraction of life lost. For example, with 20 lives and 8 left the
        // fraction is 0.6, so the overlay flashes at alpha 0.525 and fades over 0.5 s. Nothing
        // flashes until more than half is lost.
        float fAlpha = (float)(m_curLevelData.nLife - m_curGameLife) / (float)m_curLevelData.nLife;
        if (fAlpha > 0.5f)
        {
            m_lifeWarning.DOKill();

            Color clorAlpha = m_lifeWarning.color;
            clorAlpha.a = 0.875f * fAlpha;
            m_lifeWarning.color = clorAlpha;
            m_lifeWarning.DOFade(0f, 0.5f);
        }

        // At 0 life the music stops, the game is flagged over and paused, the lose popup opens,
        // and the result is recorded.
        if (m_curGameLife <= 0)
        {
            if (Globals.instance().musicOn) Camera.main.GetComponent<AudioSource>().Stop();
            s_isGameOver = true;
            pause();
            m_scenePlay.show_popup("popupLose", true, false, true);

            record_wave();
        }
    }
    /// <summary>
    /// In infinity mode, keeps the best wave and best score as strings in m_coupon and saves when
    /// either improves. Other modes report the loss through FacebookManager with difficulty, level
    /// and wave.
    /// </summary>
    public void record_wave()
    {
        if (Globals.instance().m_mode == "infinity")
        {
            string d = "0";
            if (DataManager.instance().m_userData.m_coupon.ContainsKey("infinity_wave"))
            {
                d = (string)DataManager.instance().m_userData.m_coupon["infinity_wave"];
            }
            // A missing entry counts as "0", so the first recorded wave above 0 becomes the best.
            int best = int.Parse(d);
            if (best < m_idCurWave)
            {
                DataManager.instance().m_userData.m_coupon["infinity_wave"] = (ObscuredString)m_idCurWave.ToString();
                DataManager.instance().save_etc_data4(true);
            }
            d = "0";
            if (DataManager.instance().m_userData.m_coupon.ContainsKey("infinity_score"))
            {
                d = (string)DataManager.instance().m_userData.m_coupon["infinity_score"];
            }
            best = int.Parse(d);

            // A new best score is saved and, when GpgsCloud is authenticated, sent to the
            // leaderboard.
            if (best < m_killedLife)
            {
                DataManager.instance().m_userData.m_coupon["infinity_score"] = (ObscuredString)m_killedLife.ToString();
                DataManager.instance().save_etc_data4(true);
                if (GpgsCloud.instance().Authenticated)
                {
                    Social.ReportScore(m_killedLife, "LEADERBOARD_INFINITY_ID", (bool result) => { });
                }
            }
            else
            {
                // When the score is not a new best, the stored best is still sent if
                // Globals.m_infinityHighScore is positive but below it.
                if (Globals.instance().m_infinityHighScore > 0)
                {
                    if (Globals.instance().m_infinityHighScore < best && GpgsCloud.instance().Authenticated)
                    {
                        Social.ReportScore(best, "LEADERBOARD_INFINITY_ID", (bool result) => { });
                    }
                }
            }
        }
        else
        {
            FacebookManager.instance().ReportLose(Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
        }
    }
    /// <summary>
    /// Sets the battle gold, animates the gold label from the old to the new amount over 0.3 s, and
    /// asks components on this object to refresh.
    /// </summary>
    public void update_gold(ObscuredInt newGold)
    {
        if (m_curGameGold == newGold) return;
        ObscuredInt oldGold = m_curGameGold;
        m_curGameGold = newGold;

        if (null != m_textGold)
        {
            Helper.tween_number(m_textGold, oldGold, newGold, 0.3f);
        }

        gameObject.SendMessage("refresh_ui");
    }

    /// <summary>
    /// Starts the coin flight for a farm pickup that has not yet been received. This method does
    /// not set m_received.
    /// </summary>
    public void add_gold_from_farm(GameObject _obj)
    {
        FarmGold script = _obj.GetComponent<FarmGold>();
        if (null == script) return;
        if (!script.m_received)
            StartCoroutine(co_add_gold_from_world(script.m_reward, _obj.transform.position));
    }

    /// <summary>
    /// After any pause, adds the monster's life value to the kill score and pays its gold through
    /// the coin animation. Non-campaign modes pay nRewardMod instead of nRewardGold, and rewards of
    /// 0 or less pay nothing.
    /// </summary>
    public IEnumerator co_monster_killed(GameObject objMon)
    {
        yield return StartCoroutine(co_wait_for_time());
        
        MonProc script = objMon.GetComponent<MonProc>();
        if (script)
        {
            m_killedLife += script.m_data.nLife;
            int nReward = script.m_data.nRewardGold;
            if(Globals.instance().m_mode != string.Empty) nReward = script.m_data.nRewardMod;
            if (nReward > 0)
                yield return StartCoroutine(co_add_gold_from_world(nReward, objMon.transform.position));
        }
    }

    /// <summary>
    /// Shows a coin at the world position and credits gold only after one second of game time, so
    /// the total rises when the coin animation ends. fDelay is extra game time to wait first, and
    /// fSize is the coin scale.
    /// </summary>
    public IEnumerator co_add_gold_from_world(int addGold, Vector3 vStartPos, float fDelay = 0f, float fSize = 42f)
    {
        yield return StartCoroutine(co_wait_for_time(fDelay));
        GameObject objGold = PrefabPool.instance().pop_unit("sprGold", "s_play", "/Prefabs/");
        vStartPos.z = 0.0f;
        objGold.transform.localScale = new Vector3(fSize, fSize, 1f);
        objGold.transform.position = vStartPos;
        objGold.SetActive(true);

        objGold.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "play1", false);

        // Gold is read again here, after the wait, so concurrent coins do not overwrite each
        // other's amounts.
        yield return StartCoroutine(co_wait_for_time(1.0f));
        update_gold(m_curGameGold + addGold);

        SoundPool.instance().play_sound("gold_charged", null, 0.5f);

        PrefabPool.instance().return_to_pool("sprGold", objGold, 0.25f);

        if (null != m_iconGold)
        {
            m_iconGold.DOKill();
            m_iconGold.localScale = Vector3.one;
            // Pulses the gold icon to 1.25 and back in 0.125 s; DOKill and the reset stop
            // overlapping pulses from stacking.
            m_iconGold.DOScale(1.25f, 0.0625f).SetLoops(2, LoopType.Yoyo);
        }
    }

    //start game
    public void start_wave()
    {
        // Marks the game started, which ends the path preview, then advances the 1-based wave id
        // and schedules that wave.
        s_isGameStarted = true;
        m_idCurWave++;

        trigger_wave(m_idCurWave);

        m_scenePlay.clear_selected();

        // The first wave unlocks summon, thunderbolt, hon and item controls, subject to the
        // level's disable flags, and starts their cooldowns.
        if (m_idCurWave == 1)
        {
            if (m_curLevelData.disableSummon)
            {
                m_scenePlay.m_btnSlot1.GetComponent<Button>().interactable = false;
                m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnSlot1.GetComponent<Button>().interactable = true;
                m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(false);
            }
            if (m_curLevelData.disableThunder)
            {
                m_scenePlay.m_btnSlot2.GetComponent<Button>().interactable = false;
                m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnSlot2.GetComponent<Button>().interactable = true;
                m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(false);
            }
            if (m_curLevelData.disableHon)
            {
                m_scenePlay.m_btnSummonHon.GetComponent<Button>().interactable = false;
                m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnSummonHon.GetComponent<Button>().interactable = true;
                m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(false);
            }
            m_scenePlay.regen_slot1(true);
            m_scenePlay.regen_slot2();
            m_scenePlay.regen_hero_active();
            m_scenePlay.regen_hero2_active();
            m_scenePlay.regen_summon_hon();
            m_scenePlay.start_hon_cost();
            if (m_curLevelData.disableItem)
            {
                m_scenePlay.m_btnItemBook.GetComponent<Toggle>().interactable = false;
                m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(true);
            }
            else
            {
                m_scenePlay.m_btnItemBook.GetComponent<Toggle>().interactable = true;
                m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(false);
                // The item-book tutorial runs once, only after the "tuto_get_item" tutorial has
                // been seen; a missing key reads as 0.
                if(PlayerPrefs.GetInt("tuto_open_item") == 0 && PlayerPrefs.GetInt("tuto_get_item") > 0)
                {
                    StartCoroutine(co_open_item_book());
                }
            }
        }

        // Only campaign runs show the final-wave banner, when the last wave starts.
        if (Globals.instance().m_mode == string.Empty && m_idCurWave == m_waveCount)
        {
            StartCoroutine(co_final_wave_action());
        }
    }

    /// <summary>
    /// Runs the item-book tutorial with the game paused and waits until TutorialProc clears
    /// m_isTurorial. These waits use real time because game time is stopped.
    /// </summary>
    IEnumerator co_open_item_book()
    {
        yield return new WaitForSeconds(0.5f);

        // 아이템창 튜토
        PlayerPrefs.SetInt("tuto_open_item", 1);
        PlayerPrefs.Save();

        pause();
        TutorialProc.instance().point2(m_scenePlay.m_spineItemBook.transform.position, TutorialProc.TUTO.PNT_OPEN_ITEMBOOK);
        while(TutorialProc.instance().m_isTurorial)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2f);

        resume();
    }
    /// <summary>
    /// Fades the final-wave banner in over 0.5 s while it pulses, holds it for 3 s of game time,
    /// fades it out over 1 s, then kills its tweens and hides it.
    /// </summary>
    IEnumerator co_final_wave_action()
    {
        yield return StartCoroutine(co_wait_for_time());
        m_finalWave.gameObject.SetActive(true);

        m_finalWave.set_cascade_opacity(0f);
        m_finalWave.tween_cascade_opacity(1f, 0.5f, false);
        // Ten 0.5 s yoyo loops would run 5 s; the DOKill below ends them after about 4.5 s of game
        // time.
        m_finalWave.DOScale(1.2f, 0.5f).SetLoops(10, LoopType.Yoyo);

        yield return StartCoroutine(co_wait_for_time(3f));

        m_finalWave.tween_cascade_opacity(0f, 1f, false);
        yield return StartCoroutine(co_wait_for_time(1f));
        m_finalWave.DOKill();
        m_finalWave.gameObject.SetActive(false);
    }

    /// <summary>
    /// Schedules every attack of a wave. A wave id of 0 or less does nothing; m_idxCurWave holds
    /// the 0-based index.
    /// </summary>
    private void trigger_wave(int idWave)
    {
        m_idxCurWave = idWave - 1;
        if (m_idxCurWave < 0) return;

        if (Globals.instance().m_mode == string.Empty)
        {
            // The campaign stops after its last wave. Other modes wrap instead: with 10 waves,
            // wave id 13 replays index 12 % 10 = 2.
            if (m_idxCurWave >= m_waveCount) return;
        }
        else
        {
            m_idxCurWave %= m_waveCount;
        }

        gameObject.SendMessage("refresh_ui");

        _StageWave curWave = m_curLevelData.listWaves[m_idxCurWave];
        for (int i = 0; i < curWave.listPathAttacks.Count; i++)
        {
            _StagePathAttack pathAttack = curWave.listPathAttacks[i];
            int idPath = pathAttack.id;
            for (int j = 0; j < pathAttack.listttacks.Count; j++)
            {
                _StageAttack attack = pathAttack.listttacks[j];
                float fTimeScale = curWave.fTimeScale;
                // Each attack spawns after its delay times the wave's time scale. Tagging the call
                // with m_tagCallMon lets pause, speed change and freeze rescale pending spawns,
                // and its time scale starts at the current speed.
                DOVirtual.DelayedCall(attack.fDelay * fTimeScale, delegate()
                {
                    start_monster(new string(attack.strMonName.ToCharArray()), idPath, attack.isLastAttackInThisWave);
                }, false).SetId(m_tagCallMon).timeScale = get_game_speed();
            }
        }
    }

    /// <summary>
    /// Takes a monster from the pool and sends it along path pathId. Wave data uses 1-based path
    /// ids, so AMap is asked for pathId - 1.
    /// </summary>
    void start_monster(string strMonName, int pathId, bool lastOne)
    {
        GameObject obj = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
        obj.transform.SetParent(m_rootBattle, false);

        Transform[] path = AMap.instance().get_path_points(pathId - 1);
        if (path == null)
        {
            return;
        }

        Vector3[] arrPoints = new Vector3[path.Length];

        // Picks one of three lanes: an offset of +30, 0 or -30 in y, applied to every waypoint so
        // the monster keeps its lane.
        int rd = UnityEngine.Random.Range(0, 3);
        float yOffset = 0.0f;
        if (rd == 0)
            yOffset = 30.0f;
        else if (rd == 2)
            yOffset = -30.0f;

        for (int i = 0; i < arrPoints.Length; i++)
        {
            // Each waypoint also gets its own integer jitter, x in [-20, 19] and y in [-15, 14],
            // on top of the 1.25 map scale.
            arrPoints[i] = path[i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-20, 20), yOffset + UnityEngine.Random.Range(-15, 15));
        }

        obj.GetComponent<MonProc>().start_wave(pathId, arrPoints, path, strMonName, 0, 0, string.Empty);

        // The attack flagged as the wave's last starts the wave-end sequence.
        if (lastOne) StartCoroutine(co_wave_end());
    }
    /// <summary>
    /// One second after the last spawn, closes the open portals. It then either starts polling for
    /// victory or, one more second later, previews the next wave.
    /// </summary>
    IEnumerator co_wave_end()
    {
        yield return StartCoroutine(co_wait_for_time(1.0f));

        for (int i = 0; i < m_listPortal.Count; i++)
        {
            if (m_listPortal[i].activeSelf)
                m_listPortal[i].GetComponent<Animator>().SetTrigger("Close");
        }

        // In the campaign, when no wave follows, check_game_end is polled every second until it
        // finds the field clear.
        int nextWave = m_idxCurWave + 1;
        if (Globals.instance().m_mode == string.Empty)
        {
            if (nextWave >= m_waveCount)
            {
                InvokeRepeating("check_game_end", 1.0f, 1.0f);
                yield break;
            }
        }
        else
        {
            // After the first full cycle, other modes preview waves from indices 30 to 49 in turn.
            // For example, with 40 waves and wave id 45, the preview is (45 - 40) % 20 + 30 = 35.
            if (m_idCurWave >= m_waveCount) nextWave = (m_idCurWave - m_waveCount) % 20 + 30;
        }

        yield return StartCoroutine(co_wait_for_time(1.0f));
        _StageWave wave = m_curLevelData.listWaves[nextWave];
        m_scenePlay.show_next_wave_prog(wave, false);
    }

    /// <summary>
    /// Spawns a child monster on its parent's path. The child starts at the parent's progress,
    /// converted from the parent's speed to the child's base speed.
    /// </summary>
    public void summon_monster(string strMonName, MonProc _parent)
    {
        int pathId = _parent.m_idPath;

        GameObject obj = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
        obj.transform.SetParent(m_rootBattle, false);

        Transform[] path = AMap.instance().get_path_points(pathId - 1);
        if (path == null)
        {
            return;
        }

        _Fighter summonData = FighterInfoLoader.instance().get_data(strMonName);
        Vector3[] arrPoints = new Vector3[path.Length];
        for (int i = 0; i < arrPoints.Length; i++)
        {
            arrPoints[i] = path[i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-15, 15));
        }

        // For example, a parent that has walked 10 s at speed 30 and a child with base speed 60
        // give 5 s. The child then starts at 4 s, since 1 s is taken off before its "born"
        // animation.
        float curTime = _parent.get_waved_time() * _parent.m_curData.fSpeed / summonData.stat.fSpeed[0];

        obj.GetComponent<MonProc>().start_wave(pathId, arrPoints, path, strMonName, curTime-1.0f, 0, "born");
        obj.GetComponent<MonProc>().update_dir();
    }

    /// <summary>
    /// Queues one more monster of this name and shows the end buttons so the player can pick where
    /// the hon group enters.
    /// </summary>
    public void start_hon_monster(string strMonName)
    {
        if (!m_selectedHon.ContainsKey(strMonName))
        {
            m_selectedHon[strMonName] = 0;
        }
        ++m_selectedHon[strMonName];
        show_hon_path(true);
    }
    /// <summary>
    /// Drops the queued hon monsters and resets the cost and slot state without spawning anything.
    /// </summary>
    public void stop_hon_monster()
    {
        m_scenePlay.m_curHonCost = 0;
        show_hon_path(false);
        for (int i = 0; i < m_scenePlay.m_honSlot.Length; i++)
        {
            m_scenePlay.m_honSlot[i].on_clear_summon();
        }
        m_selectedHon.Clear();
    }

    /// <summary>
    /// Spawns every queued hon monster at the chosen end. Each unit picks a random path that
    /// finishes there and walks it from end to start.
    /// </summary>
    public void on_start_hon_monster(int endPath)
    {
        m_scenePlay.m_curHonCost = 0;
        show_hon_path(false);
        for (int i = 0; i < m_scenePlay.m_honSlot.Length; i++)
        {
            m_scenePlay.m_honSlot[i].on_clear_summon();
        }

        // endPath is a key created in Start, either a PathEnd id or a group index.
        List<int> paths = m_listEndPath[endPath];
        if (paths == null) return;

        foreach (string key in m_selectedHon.Keys)
        {
            for (int i = m_selectedHon[key], j = 0; j < i; ++j)
            {
                GameObject obj = PrefabPool.instance().pop_unit(key, "avatar", "/Monster/");
                obj.transform.SetParent(m_rootBattle, false);

                // A number from 0 to 99, taken modulo the path count, selects the path. For
                // example, 57 with 2 paths picks index 1.
                int selNum = UnityEngine.Random.Range(0, 100);
                int idxPath = selNum % paths.Count;
                int pathId = paths[idxPath];

                Transform[] path = AMap.instance().get_path_points(pathId);
                if (path == null)
                {
                    return;
                }
                Vector3[] arrPoints = new Vector3[path.Length];

                for (int k = 0; k < arrPoints.Length; k++)
                {
                    // The waypoints are reversed, so the unit enters at the path's end, with wider
                    // jitter (x in [-40, 39], y in [-30, 29]) than wave monsters.
                    arrPoints[k] = path[arrPoints.Length - 1 - k].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-40, 40), UnityEngine.Random.Range(-30, 30));
                }

                // Path indices here are 0-based, so 1 is added to give the 1-based path id MonProc
                // uses.
                obj.GetComponent<MonProc>().start_hon(pathId + 1, arrPoints, path, key, 0.0f);
            }
        }
        // The queue is emptied after spawning so the next selection starts from zero.
        m_selectedHon.Clear();
    }
 
    /// <summary>
    /// Resolves an archer arrow on arrival. A living, attackable target takes poison ticks or a
    /// direct hit; otherwise a grounded arrow is shown where it landed.
    /// </summary>
    public IEnumerator co_finalize_archer(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time());

        if (null != arrow.m_target && !arrow.m_target.is_dead() && !arrow.m_target.m_isUnAttackable)
        {
            SoundPool.instance().play_sound(arrow.m_audioHit, arrow.transform);

            if (arrow.get_poison_duration() > 0f)
            {
                yield return StartCoroutine(co_damage_with_poison(arrow));
            }
            else
            {
                // A null bullet name becomes empty before fn_melee receives it.
                if (arrow.m_skill.bullet == null) arrow.m_skill.bullet = string.Empty;
                arrow.m_parent.fn_melee(ref arrow.m_skill, arrow.m_skill.bullet, 1.0f);
            }

            // A hit returns the arrow after 0.125 s; a miss keeps it for 3 s.
            arrow.release(0.125f);
        }
        else
        {
            show_missed_arrow_shot(instance().local_position(arrow.transform.position), true);
            arrow.release(3f);
        }
    }

    /// <summary>
    /// Shows a stuck arrow sprite, fades it after 2 s over 1.5 s, and returns it to the pool at
    /// 3.75 s, just after the fade ends. A coin flip mirrors it for variety.
    /// </summary>
    void show_missed_arrow_shot(Vector2 ptPos, bool withSound)
    {
        if (withSound)
            SoundPool.instance().play_sound("arrow_miss", null);

        string strName = string.Format("sprArrowGround{0}", UnityEngine.Random.Range(0, 1));
        GameObject objArrow = PrefabPool.instance().pop_unit(strName, "prefab", "/Bullet/");
        objArrow.transform.localPosition = ptPos;
        objArrow.GetComponent<SpriteRenderer>().color = Color.white;
        objArrow.SetActive(true);
        DOTween.Sequence().AppendInterval(2.0f).Append(objArrow.GetComponent<SpriteRenderer>().DOFade(0f, 1.5f));
        PrefabPool.instance().return_to_pool(strName, objArrow, 3.75f);

        objArrow.GetComponent<SpriteRenderer>().flipX = (0 == UnityEngine.Random.Range(0, 2));
    }

    /// <summary>
    /// A mass-archer arrow damages only the first listed monster within 30 units of where it lands,
    /// then returns at once; if none is that close, a silent miss sprite is shown.
    /// </summary>
    public IEnumerator co_finalize_mass_archer(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time());
        float fDamage = arrow.get_damage();
        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            if (MonProc.s_listMonster[i] == null) continue;
            float fDist = Vector2.Distance(MonProc.s_listMonster[i].transform.localPosition, arrow.transform.localPosition);
            if (30f > fDist)
            {
                SoundPool.instance().play_sound(arrow.m_audioHit, arrow.transform);
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_ARCHER);
                arrow.release(0f);
                yield break;
            }
        }
        show_missed_arrow_shot(instance().local_position(arrow.transform.position), false);
        arrow.release(3f);
    }

    /// <summary>
    /// Applies poison ticks from the arrow's owner to its target, with a poison effect attached to
    /// the target, until the target dies or the poison duration is used up.
    /// </summary>
    IEnumerator co_damage_with_poison(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time());
        // Ends early if the arrow or its target is missing, dead or unattackable.
        if (!arrow || !arrow.m_target || arrow.m_target.is_dead() || arrow.m_target.m_isUnAttackable)
        {
            arrow.release(0f);
            yield break;
        }
        GameObject fx = PrefabPool.instance().pop_unit("fx_poisoning", "prefab", "/Bullet/"); 
        fx.transform.SetParent(arrow.m_target.transform, false);
        fx.transform.localPosition = Vector3.zero;
        fx.SetActive(true);
        // The first tick lands at once and each later tick after one delay. For example, a
        // duration of 3 with a delay of 1 gives hits at 0, 1 and 2, and the loop ends when elapsed
        // time reaches 3.
        float fElTime = 0f;
        while (true)
        {
            arrow.m_target.damage(arrow.m_parent, arrow.get_poision_damage_per_hit(), KgUnit.eTowerType.eTYPE_ARCHER);
            if (arrow.m_target.is_dead())
            {
                break;
            }
            yield return StartCoroutine(co_wait_for_time(arrow.get_poison_hit_delay()));
            fElTime += arrow.get_poison_hit_delay();
            if (fElTime >= arrow.get_poison_duration())
            {
                break;
            }
        }
        PrefabPool.instance().return_to_pool("fx_poisoning", fx, 1f);
        arrow.release(0f);
    }

    /// <summary>
    /// Deals splash damage from a cannon bomb to every living, attackable monster inside the blast.
    /// Damage falls off linearly with distance, and nothing happens if the skill has no function
    /// entry for its bullet.
    /// </summary>
    public void finalize_bomb(BltBomb bltBomb)
    {
        if (!bltBomb.m_skill.funcs.ContainsKey(bltBomb.m_skill.bullet)) return;
        _FuncParam funcParam = bltBomb.m_skill.funcs[bltBomb.m_skill.bullet];

        // The radius entry is picked by the parent tower's level, capped at the last entry. With 3
        // radius values and level 5, index 2 is used.
        float boom_radius = BOMB_AFFECT_RADIUS;
        if (funcParam.param.ContainsKey("radius") && bltBomb.m_parent != null)
        {
            int idLevelHigner = funcParam.param["radius"].Length - 1;
            if(idLevelHigner > bltBomb.m_parent.m_nLevel)
            {
                idLevelHigner = bltBomb.m_parent.m_nLevel;
            }
            boom_radius = float.Parse(funcParam.param["radius"][idLevelHigner]);
        }

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null) continue;
            float fDist = Vector2.Distance((Vector2)mon.transform.localPosition, (Vector2)bltBomb.transform.localPosition);

            if (!mon.is_dead() && !mon.m_isUnAttackable && boom_radius > fDist)
            {
                // The falloff factor is (radius - distance) / radius. For example, radius 100 at
                // distance 25 gives 0.75, and the factor reaches 0 at the edge.
                bltBomb.m_parent.calc_damage(ref funcParam, mon, false, bltBomb.m_skill.growth, (boom_radius - fDist) / boom_radius, bltBomb.m_skill.isCritical, KgUnit.eTowerType.eTYPE_CANNON, bltBomb.gameObject);
            }
        }
    }

    /// <summary>
    /// Like finalize_bomb, but with the fixed BOMB_AFFECT_RADIUS and no tower type. Ground-fire
    /// skills skip the crack effect, impact sound and screen shake.
    /// </summary>
    public void finalize_skill(GameObject objBomb)
    {
        BltSkill script = objBomb.GetComponent<BltSkill>();
        if (!script.m_skill.funcs.ContainsKey(script.m_skill.bullet)) return;
        _FuncParam funcParam = script.m_skill.funcs[script.m_skill.bullet];

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null) continue;
            float fDist = Vector2.Distance((Vector2)mon.transform.localPosition, (Vector2)objBomb.transform.localPosition);

            if (!mon.is_dead() && !mon.m_isUnAttackable && BOMB_AFFECT_RADIUS > fDist)
            {
                script.m_parent.calc_damage(ref funcParam, mon, false, script.m_skill.growth, (BOMB_AFFECT_RADIUS - fDist) / BOMB_AFFECT_RADIUS, script.m_skill.isCritical);
            }
        }
        if (!script.is_ground_fire())
        {
            GameObject oGround = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
            oGround.transform.localPosition = objBomb.transform.localPosition;
            oGround.transform.localScale = Vector3.one;
            oGround.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", oGround, 3.0f);

            SoundPool.instance().play_sound(script.m_audioHit, script.transform);

            m_scene.transform.DOShakePosition(0.3f, 1.0f, 10, 90, false, true);
        }
    }

    /// <summary>
    /// Resolves a hero trap. Every monster inside the skill's main target radius takes full damage,
    /// with no falloff, and a bomb mark is left on the ground.
    /// </summary>
    public void finalize_trap(BltTrap bltSkill)
    {
        if (!bltSkill.m_skill.funcs.ContainsKey(bltSkill.m_skill.bullet)) return;

        _FuncParam funcParam = bltSkill.m_skill.funcs[bltSkill.m_skill.bullet];
        // The radius comes from the trap's own level, capped at the last fRx entry.
        int levelHigher = bltSkill.m_skill.mainTarget.fRx.Length - 1;
        if(levelHigher > bltSkill.m_nLevel)
        {
            levelHigher = bltSkill.m_nLevel;
        }
        float bomb_attack_radius = bltSkill.m_skill.mainTarget.fRx[levelHigher];

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null) continue;
            float fDist = Vector2.Distance((Vector2)mon.transform.localPosition, (Vector2)bltSkill.transform.localPosition);
            if (!mon.is_dead() && !mon.m_isUnAttackable && bomb_attack_radius > fDist)
            {
                bltSkill.m_parent.calc_damage(ref funcParam, mon, false, bltSkill.m_skill.growth, 1.0f, bltSkill.m_skill.isCritical);
            }
        }

        GameObject bombmark = PrefabPool.instance().pop_unit("sprBombMark", "prefab", "/Effect/");
        bombmark.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.8f);
        bombmark.transform.localPosition = bltSkill.transform.localPosition;
        bombmark.SetActive(true);
        
        // co_hide_mark fades the mark after 2 s of game time.
        StartCoroutine(co_hide_mark(bombmark));

        if (bltSkill.m_audioHit)
        {
            SoundPool.instance().play_sound(bltSkill.m_audioHit, bltSkill.transform);
        }
    }

    /// <summary>
    /// Same radius and falloff rules as finalize_bomb, with a smaller crack effect at 0.75 scale.
    /// </summary>
    public void finalize_bullet(Bullet bltBomb)
    {
        if (!bltBomb.m_skill.funcs.ContainsKey(bltBomb.m_skill.bullet)) return;
        _FuncParam funcParam = bltBomb.m_skill.funcs[bltBomb.m_skill.bullet];

        float boom_radius = BOMB_AFFECT_RADIUS;
        if (funcParam.param.ContainsKey("radius") && bltBomb.m_parent != null)
        {
            int idLevelHigner = funcParam.param["radius"].Length - 1;
            if (idLevelHigner > bltBomb.m_parent.m_nLevel)
            {
                idLevelHigner = bltBomb.m_parent.m_nLevel;
            }
            boom_radius = float.Parse(funcParam.param["radius"][idLevelHigner]);
        }

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            MonProc mon = MonProc.s_listMonster[i];
            if (mon == null) continue;
            float fDist = Vector2.Distance((Vector2)mon.transform.localPosition, (Vector2)bltBomb.transform.localPosition);

            if (!mon.is_dead() && !mon.m_isUnAttackable && boom_radius > fDist)
            {
                bltBomb.m_parent.calc_damage(ref funcParam, mon, false, bltBomb.m_skill.growth, (boom_radius - fDist) / boom_radius, bltBomb.m_skill.isCritical, KgUnit.eTowerType.eTYPE_CANNON, bltBomb.gameObject);
            }
        }
        GameObject oGround = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
        oGround.transform.localPosition = bltBomb.transform.localPosition;
        oGround.transform.localScale = Vector3.one * 0.75f;
        oGround.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", oGround, 3.0f);
    }

    /// <summary>
    /// Keeps the mark for 2 s of game time, then fades it over 1 s. The pool takes it back 1.25 s
    /// after the fade starts.
    /// </summary>
    IEnumerator co_hide_mark(GameObject mark)
    {
        yield return StartCoroutine(co_wait_for_time(2.0f));
        mark.GetComponent<SpriteRenderer>().DOFade(0f, 1.0f);
        PrefabPool.instance().return_to_pool("sprBombMark", mark, 1.25f);
    }

    /// <summary>
    /// A magic ball hits through its tower's fn_melee only if its target is alive and attackable; a
    /// miss calls show_missed_magic_shot.
    /// </summary>
    public void finalize_magic(BltMagic magicBall)
    {
        if (null != magicBall.m_targetMon && !magicBall.m_targetMon.is_dead() && !magicBall.m_targetMon.m_isUnAttackable)
        {
            magicBall.m_parent.fn_melee(ref magicBall.m_skill, magicBall.m_skill.bullet, 1.0f);
            // The parent is cast to MagicTower, so only a magic tower may own this ball. Its slow
            // is applied only when its duration is above 0.
            MagicTower tower = (MagicTower)magicBall.m_parent;
            if (tower.m_targetSpeedDuration > 0)
            {
                magicBall.m_targetMon.StartCoroutine(magicBall.m_targetMon.co_speed_a_buff(tower.m_targetSpeedA, tower.m_targetSpeedDuration));
            }

            GameObject oBang = PrefabPool.instance().pop_unit("Magic_Explosion", "prefab", "/Effect/");
            oBang.transform.localPosition = magicBall.transform.localPosition;
            oBang.SetActive(true);
            PrefabPool.instance().return_to_pool("Magic_Explosion", oBang, 2.0f);
        }
        else
        {
            show_missed_magic_shot(instance().local_position(magicBall.transform.position), true);
        }
    }

    void show_missed_magic_shot(Vector2 ptPos, bool withSound)
    {
    }

    /// <summary>
    /// Boss ground attack on the player's warriors, with linear falloff. For example, center damage
    /// 200, area 100 and distance 40 give 120.
    /// </summary>
    public void finalize_boss_attack(Vector2 vPos, float fCenterDamage, float fArea)
    {
        for (int i = 0; i < WarriorProc.s_listWarriors.Count; ++i)
        {
            float fDist = Vector2.Distance(vPos, WarriorProc.s_listWarriors[i].transform.localPosition);

            if (!WarriorProc.s_listWarriors[i].is_dead() && fArea > fDist)
            {
                float fDamage = fCenterDamage * ((fArea - fDist) / fArea);
                WarriorProc.s_listWarriors[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_NONE);
            }
        }
    }

    /// <summary>
    /// Spawns a preview tower at the site, flagged as a simulation and showing its range image.
    /// btnSite, idSite and isSkipBuidTime are not used by this overload.
    /// </summary>
    public GameObject simulate_tower(string strKey, Vector3 vTowerPos, Button btnSite, int idSite, bool isSkipBuidTime = false)
    {
        GameObject tower = PrefabPool.instance().pop_unit(strKey, "tower");
        tower.transform.SetParent(m_rootTouch, false);
        tower.transform.position = vTowerPos;
        tower.GetComponent<Agent>().m_isSimulate = true;
        tower.GetComponent<Agent>().init_data(strKey, true);
        tower.SetActive(true);
        tower.transform.Find("imgArea").gameObject.SetActive(true);

        return tower;
    }

    public GameObject build_tower(string strKey, Vector3 vTowerPos, Button btnSite, int idSite)
    {
        return build_tower(strKey, vTowerPos, Vector3.zero, btnSite, idSite, null);
    }

    /// <summary>
    /// Spawns a tower and routes initialisation by the first two letters of the key: AT archer, CT
    /// cannon, BT barrack, MT magic. When prevTower is given and the new tower is a barrack, this
    /// is an upgrade that keeps the old rally point and warriors.
    /// </summary>
    public GameObject build_tower(string strKey, Vector3 vTowerPos, Vector3 vStandByPos, Button btnSite, int idSite, Agent prevTower = null, bool isSkipBuidTime = false)
    {
        // The site button is disabled so the occupied site cannot open the build menu again.
        btnSite.enabled = false;
        string strTeam = strKey.Substring(0, 2);
        GameObject tower = PrefabPool.instance().pop_unit(strKey, "tower");
        tower.transform.SetParent(m_rootTouch, false);
        tower.transform.position = vTowerPos;

        BarrackTower barrackTower = tower.GetComponent<BarrackTower>();
        // Living warriors of the old barrack keep their slot's assigned target and are rebuilt
        // around the old rally point. Dead or empty slots are left for the new tower to fill.
        if (barrackTower && prevTower != null)
        {
            barrackTower.init(strKey, prevTower.m_vStandByPos, btnSite, idSite, isSkipBuidTime);

            BarrackTower prevBarrackTower = prevTower.GetComponent<BarrackTower>();
            for (int i = 0; i < prevBarrackTower.m_warriors.Length; i++)
            {
                if (prevBarrackTower.m_warriors[i] && !prevBarrackTower.m_warriors[i].is_dead())
                {
                    barrackTower.m_assignedTargets[i] = prevBarrackTower.m_assignedTargets[i];
                    barrackTower.m_barrackLaunchers[i].m_isSetWarrior = true;
                    barrackTower.m_barrackLaunchers[i].init(barrackTower.m_data.nGrade, barrackTower.apply_random_offset(prevBarrackTower.m_vStandByPos, i), barrackTower.m_unitInfo.arrSkills[0].fCoolTime, barrackTower, i, prevBarrackTower);
                }
            }
        }
        else if (strTeam == "AT")
            tower.GetComponent<ArcherTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        else if (strTeam == "CT")
        {
            // Grades 1 and 2 use CannonTower; every other cannon key uses CannonTower1.
            if (strKey == "CT_1" || strKey == "CT_2")
                tower.GetComponent<CannonTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
            else
                tower.GetComponent<CannonTower1>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        }
        else if (strTeam == "BT")
            tower.GetComponent<BarrackTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
        else if (strTeam == "MT")
            tower.GetComponent<MagicTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);

        if (!isSkipBuidTime) SoundPool.instance().play_sound("tower4_shoot_2", null);

        Helper.alloc_callback(tower, m_scenePlay.menu_callback);

        // In level 1 during the build-tower tutorial step, the call-wave hint is scheduled 1 s
        // later.
        if (Globals.instance().m_level == 1 && TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER)
        {
            DOVirtual.DelayedCall(1.0f, cb_callwaveTutorail);
        }

        return tower;
    }

    /// <summary>
    /// Points at the first start button only if nothing has happened yet: still level 1, no wave
    /// started, no monsters, and the tutorial still at the build step.
    /// </summary>
    void cb_callwaveTutorail()
    {
        if (Globals.instance().m_level == 1 && m_idCurWave == 0 && MonProc.s_listMonster.Count == 0
            && TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER)
        {
            TutorialProc.instance().point(m_listStart[0].transform.position, TutorialProc.STEP.PNT_CALL_WAVE, false, true);
        }
    }

    /// <summary>
    /// Polled by InvokeRepeating after the last campaign wave. Once the game is over nothing
    /// happens; once the field is empty and all waves have started, it stops its own polling and
    /// starts the victory sequence.
    /// </summary>
    void check_game_end()
    {
        if (s_isGameOver) return;

        if (MonProc.s_listMonster.Count == 0 && Globals.instance().m_mode == string.Empty && m_idCurWave >= m_waveCount)
        {
            CancelInvoke("check_game_end");
            StartCoroutine(co_finalize_game_play());
        }
    }

    /// <summary>
    /// Grades the win, saves stars, grants rewards and achievements, optionally unlocks a
    /// mercenary, then waits for open popups to close before showing the win popup.
    /// </summary>
    IEnumerator co_finalize_game_play()
    {
        s_isGameOver = true;

        // The previous star count is read before save_star, so a first clear can be detected
        // below.
        m_prevClearStar = Globals.instance().get_clear_state_star(Globals.instance().m_level);
        m_cntClearStar = 1;
        m_rewardRate = 0.5f;
        // Life left decides the base grade: at least star3 gives 3 stars at full rewards, at least
        // star2 gives 2 stars at 0.7, and anything else gives 1 star at 0.5.
        if (m_curGameLife >= m_curLevelData.star3)
        {
            m_cntClearStar = 3;
            m_rewardRate = 1.0f;
        }
        else if (m_curGameLife >= m_curLevelData.star2)
        {
            m_cntClearStar = 2;
            m_rewardRate = 0.7f;
        }

        // Higher difficulties override that grade: Challenge records 4, Hard 5 and Hell 6, each
        // with full random rewards.
        if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge)
        {
            m_cntClearStar = 4;
            m_rewardRate = 1.0f;
        }
        else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
        {
            m_cntClearStar = 5;
            m_rewardRate = 1.0f;
        }
        else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hell)
        {
            m_cntClearStar = 6;
            m_rewardRate = 1.0f;
        }

        Globals.instance().m_isWinBattle = true;
        Globals.instance().save_star(m_cntClearStar);

        // First-clear rewards are given when the level was never cleared, or when the previous
        // best is exactly one tier below this difficulty (3 before Challenge, 4 before Hard, 5
        // before Hell). Otherwise the default rewards apply.
        if (m_prevClearStar == 0 ||
            (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge && m_prevClearStar == 3) ||
            (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard && m_prevClearStar == 4) ||
            (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hell && m_prevClearStar == 5))
        {
            m_firstRewards = m_curLevelData.firstReward.get_reward();
            m_defaultRewards = null;

            DataManager.instance().m_userData.add_item(m_firstRewards, 1.0f);
        }
        else
        {
            m_firstRewards = null;
            m_defaultRewards = m_curLevelData.defaultReward.get_reward();

            DataManager.instance().m_userData.add_item(m_defaultRewards, 1.0f);
        }

        // Random rewards are given on every win and scaled by the reward rate, so a 1-star Story
        // clear grants them at 0.5.
        m_randomRewards = m_curLevelData.randomReward.get_reward();
        DataManager.instance().m_userData.add_item(m_randomRewards, m_rewardRate);
        DataManager.instance().save_etc();

        if (Globals.instance().musicOn) Camera.main.GetComponent<AudioSource>().Stop();

        // Milestone levels report progress once each, using a PlayerPrefs flag per level. Levels
        // 10, 20 and 30 also unlock mercenaries 2, 3 and 4.
        int merIndex = 0;
        if (Globals.instance().m_level == 1)
        {
            if(PlayerPrefs.GetInt("achieved_level_1") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_1", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 5)
        {
            if (PlayerPrefs.GetInt("achieved_level_5") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_5", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 10)
        {
            merIndex = 2;
            // Achievements are sent only while GpgsCloud is authenticated.
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_LEVEL_10_ID", 100.0f, null);
            if (PlayerPrefs.GetInt("achieved_level_10") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_10", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 15)
        {
            if (PlayerPrefs.GetInt("achieved_level_15") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_15", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 20)
        {
            merIndex = 3;
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_LEVEL_20_ID", 100.0f, null);
            if (PlayerPrefs.GetInt("achieved_level_20") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_20", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 25)
        {
            if (PlayerPrefs.GetInt("achieved_level_25") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_25", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 30)
        {
            merIndex = 4;
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_LEVEL_30_ID", 100.0f, null);
            if (PlayerPrefs.GetInt("achieved_level_30") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_30", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 40)
        {
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_LEVEL_40_ID", 100.0f, null);
            if (PlayerPrefs.GetInt("achieved_level_40") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_40", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }
        else if (Globals.instance().m_level == 50)
        {
            if (GpgsCloud.instance().Authenticated)
                Social.ReportProgress("ACHIEVEMENT_LEVEL_50_ID", 100.0f, null);
            if (PlayerPrefs.GetInt("achieved_level_50") == 0)
            {
                PlayerPrefs.SetInt("achieved_level_50", 1);
                FacebookManager.instance().ReportAchievedLevel(Globals.instance().get_difficulty_string(), Globals.instance().m_level);
            }
        }

        // Clearing every Challenge or every Hard level reports the matching achievement.
        if(Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge && Globals.instance().cleared_all_challenge())
        {
            if (GpgsCloud.instance().Authenticated)
            {
                Social.ReportProgress("ACHIEVEMENT_ALL_CHALLENGE_ID", 100.0f, (bool success) =>
                {
                });
            }
        }
        else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard && Globals.instance().cleared_all_hard() && GpgsCloud.instance().Authenticated)
        {
            Social.ReportProgress("ACHIEVEMENT_ALL_HARD_ID", 100.0f, (bool success) =>
            {
            });
        }

        // The mercenary is added at level 0 only if the player lacks it or has it at gLv 0. Its
        // popup opens before the win popup.
        if (merIndex > 0)
        {
            UnitUserData unitData = DataManager.instance().get_unit_user_data(merIndex, "Mercenary");
            if (unitData == null || unitData.gLv == 0)
            {
                DataManager.instance().m_userData.add_unit(new UnitUserData(merIndex, "Mercenary", 0, 1));
                DataManager.instance().save_etc();

                if(PlayerPrefs.GetInt("tuto_get_mercenary") == 0)
                {
                    PlayerPrefs.SetInt("tuto_get_mercenary", 1);

                    // 용병 얻었을때 용병변경 기능 튜토
                    PlayerPrefs.SetInt("tuto_change_mercenary", 1);
                    PlayerPrefs.Save();
                }

                Transform popNewMer = m_scenePlay.show_popup("popupNewMercenary", true, false, true);
                if (popNewMer != null)
                {
                    popNewMer.GetComponent<PopupNewMercenary>().set_key(merIndex);
                }
            }
        }

        // The win popup waits until no popup is open, such as the new-mercenary popup.
        while(PopupManager.instance().curPopup != null)
        {
            yield return null;
        }

        m_scenePlay.show_popup("popupWin", true, false, true);
    }
    
    /// <summary>
    /// Shows or hides every hon end button together.
    /// </summary>
    void show_hon_path(bool _show)
    {
        for(int i = 0; i < m_listEnd.Count; i++)
        {
            m_listEnd[i].gameObject.SetActive(_show);
        }
    }

    #region Inner Game Item
    /// <summary>
    /// Each item button toggles: from idle it enters the item's targeting mode, and from any other
    /// mode it cancels that mode instead.
    /// </summary>
    public void on_btn_add_gold_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_ADD_GOLD);
        else
            on_touch_cancel();
    }
    public void on_btn_add_gold_item_cancel()
    {
        on_touch_cancel();
    }
    public void on_btn_add_life_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_ADD_LIFE);
        else
            on_touch_cancel();
    }
    public void on_btn_add_gold_life_cancel()
    {
        on_touch_cancel();
    }
    public void on_btn_freeze_all()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_FREEZE);
        else
            on_touch_cancel();
    }

    public void on_btn_freeze_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_small_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_SMALL_BOMB);
        else
            on_touch_cancel();
    }
    public void on_btn_small_bomb_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_big_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_BIG_BOMB);
        else
            on_touch_cancel();
    }
    public void on_btn_big_bomb_cancel()
    {
        on_touch_cancel();
    }
    public void on_btn_super_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_SUPER_BOMB);
        else
            on_touch_cancel();
    }
    public void on_btn_super_bomb_cancel()
    {
        on_touch_cancel();
    }
    public void on_btn_mega_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
            set_touch_mode(E_WAIT_TOUCH.EWAIT_MEGA_BOMB);
        else
            on_touch_cancel();
    }
    public void on_btn_mega_bomb_cancel()
    {
        on_touch_cancel();
    }
    #endregion

    public E_WAIT_TOUCH get_touch_mode()
    {
        return m_touchMode;
    }

    /// <summary>
    /// Any targeting mode disables the tower site buttons, so the next tap reaches the map instead
    /// of opening a build menu; idle turns them back on.
    /// </summary>
    public void set_touch_mode(E_WAIT_TOUCH mode)
    {
        m_touchMode = mode;
        switch (mode)
        {
        case E_WAIT_TOUCH.EWAIT_NONE:
            enable_ui_touch_for_skill(true);
            break;
        default:
            enable_ui_touch_for_skill(false);
            break;
        }
    }

    /// <summary>
    /// Does nothing if called before co_init_step2_stage has collected the site buttons.
    /// </summary>
    public void enable_ui_touch_for_skill(bool bEnable)
    {
        if (m_arrBtnSites == null) return;
        for (int i = 0; i < m_arrBtnSites.Length; i++)
        {
            m_arrBtnSites[i].interactable = bEnable;
        }
    }

    /// <summary>
    /// Undoes the pending mode: skills and hero orders go through the scene's cancel handlers,
    /// barrack rally moves through the selected barrack, and every item mode clears m_isItemWorking
    /// and sends finish_use_item. The mode always ends idle.
    /// </summary>
    public void on_touch_cancel()
    {
        switch (m_touchMode)
        {
            case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
                m_scenePlay.on_socket1_x();
                break;
            case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
                m_scenePlay.on_socket2_x();
                break;
            case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
                if (m_curTower)
                {
                    BarrackTower script = m_curTower.GetComponent<BarrackTower>();
                    if (script)
                    {
                        script.on_cancel_reset_stand_by_pos();
                    }
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
                m_scenePlay.on_hero_move_cancel();
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
                m_scenePlay.on_hero_active_cancel();
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
                m_scenePlay.on_hero2_move_cancel();
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
                m_scenePlay.on_hero2_active_cancel();
                break;

                //item
            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_FREEZE:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_SMALL_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;

            default: break;
        }
        // Reached from every case, so the site buttons are re-enabled after any cancel.
        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
    }

    public void onTouchBegan(Vector2 vClicked)
    {
    }

    /// <summary>
    /// Handles a map tap in the current mode. After game over taps are ignored; otherwise a click
    /// effect is shown, the pending action runs, and its mode is usually cleared.
    /// </summary>
    public void onTouchEnded(Vector2 vClicked)
    {
        if (s_isGameOver) return;

        Vector2 localClick = local_position(vClicked);

        GameObject objMark = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
        objMark.transform.localPosition = localClick;
        objMark.SetActive(true);
        PrefabPool.instance().return_to_pool("EFF_Click", objMark, 1.0f);

        switch (m_touchMode)
        {
            case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
                Image img1 = m_scenePlay.m_btnSlot1.Find("imgProg").GetComponent<Image>();
                // The summon only fires when its cooldown bar is empty; otherwise the tap is
                // ignored and the mode stays active.
                if (img1.fillAmount > Mathf.Epsilon)
                    break;

                TutorialProc.instance().hide();

                StartCoroutine(co_summon_mercenary(localClick));

                // Restarts the slot cooldown, then leaves targeting mode.
                m_scenePlay.regen_slot1(false);
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
                Image img2 = m_scenePlay.m_btnSlot2.Find("imgProg").GetComponent<Image>();
                if (img2.fillAmount > Mathf.Epsilon)
                    break;

                TutorialProc.instance().hide();

                StartCoroutine(co_fire_thunderbolt(localClick));

                m_scenePlay.regen_slot2();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
            case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
                // If the barrack rejects the point, an error sound plays and the mode stays active
                // so the player can tap again.
                if (m_curTower && m_curTower.GetComponent<BarrackTower>().reset_stand_by_pos(localClick))
                {
                    SoundPool.instance().play_sound("ingame_tower_1", null);
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                }
                else
                {
                    SoundPool.instance().play_sound("error", null);
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
                if (m_curHero == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                }
                else
                {
                    HeroProc heroScript = m_curHero.GetComponent<HeroProc>();

                    if (heroScript.is_dead())
                    {
                        m_scenePlay.on_hero_move_cancel();
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                    else
                    {
                        // Taps on a tower site are refused: the tap's offset from each site's
                        // world position is tested against that site's rect. The method returns
                        // with the mode still active.
                        Vector3 vTouchPos = vClicked;
                        for (int i = 0; i < m_arrBtnSites.Length; i++)
                        {
                            Rect rt = m_arrBtnSites[i].GetComponent<RectTransform>().rect;
                            if (rt.Contains(vTouchPos - m_arrBtnSites[i].transform.position))
                            {
                                SoundPool.instance().play_sound("arrow_miss", null);
                                return;
                            }
                        }

                        heroScript.move_to_stand_by_pos(localClick);
                        SoundPool.instance().play_sound("ingame_tower_1", null);
                        m_scenePlay.on_hero_move_cancel();
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
                if (m_curHero == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                }
                else
                {
                    HeroProc heroScript = m_curHero.GetComponent<HeroProc>();
                    if (heroScript.is_dead())
                    {
                        m_scenePlay.on_btn_hero_active_cancel();
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                    else
                    {
                        // A hero skill that fires starts its cooldown. A refused skill cancels the
                        // order with an error sound; the mode is cleared either way.
                        if (heroScript.active_skill(localClick))
                        {
                            SoundPool.instance().play_sound("arrow_miss", null);
                            m_scenePlay.regen_hero_active();
                        }
                        else
                        {
                            SoundPool.instance().play_sound("error", null);
                            m_scenePlay.on_btn_hero_active_cancel();
                        }
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
                if (m_curHero2 == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                }
                else
                {
                    HeroProc heroScript = m_curHero2.GetComponent<HeroProc>();

                    if (heroScript.is_dead())
                    {
                        m_scenePlay.on_btn_hero2_move_cancel();
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                    else
                    {
                        Vector3 vTouchPos = vClicked;
                        for (int i = 0; i < m_arrBtnSites.Length; i++)
                        {
                            Rect rt = m_arrBtnSites[i].GetComponent<RectTransform>().rect;
                            if (rt.Contains(vTouchPos - m_arrBtnSites[i].transform.position))
                            {
                                SoundPool.instance().play_sound("arrow_miss", null);
                                return;
                            }
                        }

                        heroScript.move_to_stand_by_pos(localClick);
                        SoundPool.instance().play_sound("ingame_tower_1", null);
                        m_scenePlay.on_btn_hero2_move_cancel();
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                }
                break;
            case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
                if (m_curHero2 == null)
                {
                    set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                }
                else
                {
                    HeroProc heroScript = m_curHero2.GetComponent<HeroProc>();
                    if (heroScript.is_dead())
                    {
                        m_scenePlay.on_btn_hero2_active_cancel();
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                    else
                    {
                        if (heroScript.active_skill(localClick))
                        {
                            SoundPool.instance().play_sound("arrow_miss", null);
                            m_scenePlay.regen_hero2_active();
                        }
                        else
                        {
                            SoundPool.instance().play_sound("error", null);
                            m_scenePlay.on_btn_hero2_active_cancel();
                        }
                        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                    }
                }
                break;

                //item
            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
                // The gold item adds its fValue: a floating green label rises 90 units over 2 s,
                // and a large coin pays out through co_add_gold_from_world.
                _ItemInfo itemAddGold = ItemInfoLoader.instance().find_item_by_id(1);
                GameObject txtAdd = PrefabPool.instance().pop_unit("Text_Gold", "s_play", "/Prefabs/");

                txtAdd.transform.DOKill();
                txtAdd.transform.localPosition = localClick;
                txtAdd.GetComponent<Text>().text = "+" + itemAddGold.fValue;
                txtAdd.GetComponent<Text>().color = Color.green;
                txtAdd.SetActive(true);
                txtAdd.transform.DOLocalMoveY(localClick.y + 90f, 2.0f);
                PrefabPool.instance().return_to_pool("Text_Gold", txtAdd, 2f);
                StartCoroutine(co_add_gold_from_world((int)itemAddGold.fValue, vClicked, 0f, 70f));

                // Each item use removes one item from the InGame inventory, saves it, counts it
                // for this battle, and reports it with the value returned by delete_item.
                int coupon1 = DataManager.instance().m_userData.delete_item(1, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem1++;
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_1", coupon1, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
                _ItemInfo itemAddLife = ItemInfoLoader.instance().find_item_by_id(2);
                int nTextScore = (int)itemAddLife.fValue;

                GameObject txtAddLife = PrefabPool.instance().pop_unit("Text_Gold", "s_play", "/Prefabs/");
                txtAddLife.transform.DOKill();
                txtAddLife.transform.localPosition = localClick;
                txtAddLife.GetComponent<Text>().text = "+" + nTextScore;
                txtAddLife.GetComponent<Text>().color = Color.red;
                txtAddLife.SetActive(true);
                txtAddLife.transform.DOLocalMoveY(localClick.y + 90f, 2.0f);
                PrefabPool.instance().return_to_pool("Text_Gold", txtAddLife, 2f);
                StartCoroutine(m_scenePlay.co_add_life_with_item(nTextScore));
                SoundPool.instance().play_sound("gold_charged", null);

                int coupon2 = DataManager.instance().m_userData.delete_item(2, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem2++;
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_2", coupon2, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            // The freeze item stops monsters and spawns. Its end is scheduled on m_tagMenu,
            // because tweens tagged m_tagCallMon are themselves frozen. The delay is the item's
            // fValue, scaled by the current speed.
            case E_WAIT_TOUCH.EWAIT_FREEZE:
                _ItemInfo itemFreeze = ItemInfoLoader.instance().find_item_by_id(3);
                m_isItemWorking = false;

                int coupon3 = DataManager.instance().m_userData.delete_item(3, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem3++;
                gameObject.SendMessage("finish_use_item");
                freeze(true);

                float fDelay = itemFreeze.fValue;
                DOVirtual.DelayedCall(fDelay, () =>
                {
                    cb_finish_freeze();
                }, false).SetId(m_tagMenu).timeScale = get_game_speed();
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_3", coupon3, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            case E_WAIT_TOUCH.EWAIT_SMALL_BOMB:
                // Items 7 (small) and 4 (big) share co_fire_big_bomb; the item id picks the
                // damage, radius and sprite.
                StartCoroutine(co_fire_big_bomb(7, localClick));

                int coupon7 = DataManager.instance().m_userData.delete_item(7, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem7++;
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_7", coupon7, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
                StartCoroutine(co_fire_big_bomb(4, localClick));

                int coupon4 = DataManager.instance().m_userData.delete_item(4, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem4++;
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_4", coupon4, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
                StartCoroutine(co_fire_super_bomb(5, localClick));

                int coupon5 = DataManager.instance().m_userData.delete_item(5, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem5++;
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_5", coupon5, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
                // The mega bomb hits the whole map, so the tap position is not used.
                StartCoroutine(co_fire_mega_bomb(6));

                int coupon6 = DataManager.instance().m_userData.delete_item(6, "InGame");
                DataManager.instance().save_etc_data1(true);

                m_usedItem6++;
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                FacebookManager.instance().ReportUsedItem("InGame_6", coupon6, Globals.instance().get_difficulty_string(), Globals.instance().m_level, m_idCurWave);
                break;

            // In idle mode a tap closes an open tooltip popup, or hides the tutorial hint when no
            // popup is open.
            default:
                if (PopupManager.instance().curPopup)
                {
                    PopupTooltip pop = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
                    if (pop) pop.on_btn_close();
                }
                else
                {
                    TutorialProc.instance().hide();
                }
                break;
        }
    }

    /// <summary>
    /// Flies a summon effect in an arc from off-screen to the tapped point, then spawns the
    /// selected mercenary's "summon_count" warriors around that point.
    /// </summary>
    IEnumerator co_summon_mercenary(Vector2 vSummonPos)
    {
        yield return StartCoroutine(co_wait_for_time());
        GameObject effSummon = PrefabPool.instance().pop_unit("EFF_SummonMercenary", "avatar", "/Warrior/");

        effSummon.transform.SetParent(m_rootBattle, false);
        effSummon.transform.localPosition = vSummonPos;
        effSummon.SetActive(true);

        SkeletonAnimation spine = effSummon.GetComponent<SkeletonAnimation>();
        spine.state.SetAnimation(0, "enter", true);

        MeshRenderer mesh = effSummon.GetComponent<MeshRenderer>();
        mesh.sortingLayerName = "Bullet";

        SoundPool.instance().play_sound("tower_build_2-1", null);

        effSummon.transform.DOKill();
        float fFlyTime = 1f;

        // The effect enters from the side opposite the target: a point right of world x = 0 starts
        // from the left at (-650, -100), and any other point from the right.
        Vector3 vFrom = (0.0f < world_position(vSummonPos).x ? local_position(new Vector3(-650f, -100f)) : local_position(new Vector3(650f, -100f)));
        float fMid = 0.5f;
        float fHeight = 30f;
        
        // The arc's middle point is raised by 30 plus 30% of the flight distance. For example, 800
        // units give a 270 rise, capped at local y 290.
        float fDistOffset = 0.3f * Vector2.Distance(vFrom, vSummonPos);

        Vector3[] arrPoints = new Vector3[3];
        arrPoints[0] = vFrom;
        arrPoints[2] = vSummonPos;
        arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], fMid);
        arrPoints[1] = new Vector3(arrPoints[1].x, arrPoints[1].y + fHeight + fDistOffset);

        float limit = 290f;
        if (arrPoints[1].y > limit) arrPoints[1].y = limit;

        effSummon.transform.localScale = new Vector3(100f, 100f);
        // Both tweens run at the current speed only; later speed changes do not reach them.
        effSummon.transform.DOScale(new Vector3(40f, 40f), fFlyTime).SetEase(Ease.Linear).timeScale = get_game_speed();

        effSummon.transform.localPosition = arrPoints[0];
        effSummon.transform.DOLocalPath(arrPoints, fFlyTime, PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear).timeScale = get_game_speed();

        // The wait uses game time, so the landing lines up with the speed-scaled tweens above.
        yield return StartCoroutine(co_wait_for_time(fFlyTime));

        mesh.sortingLayerName = "Default";
        spine.state.SetAnimation(0, "hit", false);
        PrefabPool.instance().return_to_pool("EFF_SummonMercenary", effSummon.gameObject, 1.0f);

        string strId = "mer" + Globals.instance().firstMercenaryIndex;
        _Fighter mercenary = FighterInfoLoader.instance().get_data(strId);
        // Count 2 places warriors at (-30, -30) and (30, 30) from the point; count 3 adds (30,
        // -30). Any other count spawns one warrior at the point.
        float lifeTime = float.Parse(mercenary.info.dicInfo["life_time"]);
        int count = int.Parse(mercenary.info.dicInfo["summon_count"]);
        if (count == 2)
        {
            summon_warrior(vSummonPos + new Vector2(-30, -30), lifeTime);
            yield return StartCoroutine(co_wait_for_time(0.1f));
            summon_warrior(vSummonPos + new Vector2(30, 30), lifeTime);
        }
        else if (count == 3)
        {
            summon_warrior(vSummonPos + new Vector2(-30, -30), lifeTime);
            yield return StartCoroutine(co_wait_for_time(0.1f));
            summon_warrior(vSummonPos + new Vector2(30, 30), lifeTime);
            yield return StartCoroutine(co_wait_for_time(0.1f));
            summon_warrior(vSummonPos + new Vector2(30, -30), lifeTime);
        }
        else
        {
            summon_warrior(vSummonPos, lifeTime);
        }
    }

    /// <summary>
    /// Spawns one mercenary that stands where it was summoned and lasts _lifeTime.
    /// </summary>
    void summon_warrior(Vector2 vSummonPos, float _lifeTime)
    {
        Vector2 vStandByPos = vSummonPos;
        string strId = "mer" + Globals.instance().firstMercenaryIndex;
        GameObject obj = PrefabPool.instance().pop_unit(strId, "avatar", "/Warrior/");
        obj.transform.SetParent(m_rootBattle, false);
        obj.GetComponent<MercenaryProc>().init(null, vSummonPos, null, 0, strId, _lifeTime, null, null);
        obj.GetComponent<MercenaryProc>().move_to_stand_by_pos(vStandByPos);

        m_listDeathAngels.Add(obj);
    }

    /// <summary>
    /// Meteor strike: the effect plays, and after 0.25 s of game time every valid monster in range
    /// takes damage and is stunned if the stun upgrade is held.
    /// </summary>
    IEnumerator co_fire_thunderbolt(Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());
        GameObject eff = PrefabPool.instance().pop_unit("Skill_ThunderBolt", "prefab", "/Skill/");
        eff.transform.SetParent(m_rootBattle, false);
        eff.transform.localPosition = vTargetPos;
        eff.SetActive(true);

        SoundPool.instance().play_sound("ingame_effect_skill_3-2", null);

        PrefabPool.instance().return_to_pool("Skill_ThunderBolt", eff, 2.0f);

        yield return StartCoroutine(co_wait_for_time(0.25f));

        float fRadius = 100;
        // Base radius 100 and base damage 180 are raised by the meteor upgrades. For example, a
        // range fraction of 0.2 plus a flat 10 gives 100 + 20 + 10 = 130.
        fRadius = fRadius + fRadius * m_meteorRangeP + m_meteorRangeA;

        float fDamage = 180;
        fDamage = fDamage + fDamage * m_meteorDamageP + m_meteorDamageA;

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            if (!Agent.is_valid(MonProc.s_listMonster[i])) continue;
            float fDist = Vector2.Distance((Vector2)MonProc.s_listMonster[i].transform.localPosition, vTargetPos);

            if (fRadius > fDist)
            {
                if (m_meteorStun > 0)
                {
                    MonProc.s_listMonster[i].StartCoroutine(MonProc.s_listMonster[i].co_stun(m_meteorStun));
                }
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_NONE);
                // One frame passes after each monster hit, so hits spread across frames.
                yield return null;
            }
        }
    }

    /// <summary>
    /// Starts or ends a freeze. Ending it fades the ice overlay, clears the freeze mode, unfreezes
    /// valid monsters, restores spawn timers to the stored speed, and resumes the start buttons'
    /// animations.
    /// </summary>
    void freeze(bool isFreeze)
    {
        m_isFreezing = isFreeze;
        m_iceBG.DOKill();

        if (isFreeze)
        {
            StartCoroutine(co_freeze());
        }
        else
        {
            m_iceBG.DOFade(0f, 0.25f).OnComplete(() =>
            {
                m_iceBG.gameObject.SetActive(false);
            });

            // This clears the freeze mode through on_touch_cancel, which also sends
            // finish_use_item.
            on_btn_freeze_cancel();

            for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
            {
                if (Agent.is_valid(MonProc.s_listMonster[i]))
                {
                    MonProc.s_listMonster[i].GetComponent<MonProc>().un_freeze();
                }
            }

            Helper.tween_time_scale(m_tagCallMon, s_curGameSpeed, true);

            for(int i = 0; i < m_listStart.Count; i++)
            {
                Image img = m_listStart[i].transform.Find("imgDisabled").GetComponent<Image>();
                img.DOPlay();
            }
        }
    }

    /// <summary>
    /// Flashes the ice overlay and snow for 0.5 real seconds, then freezes every valid monster,
    /// stalls the spawn tweens and pauses the start button animations.
    /// </summary>
    IEnumerator co_freeze()
    {
        m_iceBG.gameObject.SetActive(true);

        m_iceBG.color = new Color(0.0784f, 0.2157f, 1f, 0.5f);
        m_iceBG.DOFade(0f, 0.5f);

        RawImage raw = m_iceBG.transform.Find("Right/Raw1").GetComponent<RawImage>();
        raw.color = Color.white;
        raw.DOFade(0f, 0.5f);

        raw = m_iceBG.transform.Find("Right/Raw3").GetComponent<RawImage>();
        raw.color = Color.white;
        raw.DOFade(0f, 0.5f);

        raw = m_iceBG.transform.Find("Left/Raw2").GetComponent<RawImage>();
        raw.color = Color.white;
        raw.DOFade(0f, 0.5f);

        raw = m_iceBG.transform.Find("Left/Raw3").GetComponent<RawImage>();
        raw.color = Color.white;
        raw.DOFade(0f, 0.5f);

        m_snowParticle.SetActive(true);

        // The freeze waits here use real seconds, not game time.
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            if (Agent.is_valid(MonProc.s_listMonster[i]))
            {
                MonProc.s_listMonster[i].GetComponent<MonProc>().freeze();
            }
        }

        // The spawn tweens are slowed to 0.0001 rather than stopped, and update_game_speed leaves
        // them there while m_isFreezing is true.
        Helper.tween_time_scale(m_tagCallMon, 0.0001f, true);

        for (int i = 0; i < m_listStart.Count; i++)
        {
            Image img = m_listStart[i].transform.Find("imgDisabled").GetComponent<Image>();
            img.DOPause();
        }

        yield return new WaitForSeconds(0.25f);

        m_iceBG.gameObject.SetActive(false);
        m_snowParticle.SetActive(false);
    }

    /// <summary>
    /// Called when the freeze timer ends: clears item state and the touch mode, then lifts the
    /// freeze.
    /// </summary>
    void cb_finish_freeze()
    {
        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
        m_isItemWorking = false;
        gameObject.SendMessage("finish_use_item");
        freeze(false);
    }

    /// <summary>
    /// A bomb item is lobbed from off-screen and lands after one second of game time, with a range
    /// marker shown meanwhile. On impact, every living, attackable monster inside the item's
    /// fValue2 radius takes fValue damage, with no falloff.
    /// </summary>
    IEnumerator co_fire_big_bomb(int idItem, Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = oItem.fValue;
        float fRadius = oItem.fValue2;
        GameObject effRange = PrefabPool.instance().pop_unit("sprRange", "prefab", "/Bullet/");
        effRange.transform.SetParent(m_rootBattle, false);
        effRange.transform.localPosition = vTargetPos;
        // The marker's scale is proportional to the damage radius, so it grows with the item's
        // reach.
        effRange.transform.localScale = Vector3.one * fRadius / 2.08f;
        effRange.SetActive(true);

        GameObject effSummon = PrefabPool.instance().pop_unit("sprBigBomb", "prefab", "/Bullet/");
        // Item 7 and every other bomb item use different icons on the same projectile.
        if(idItem == 7)
        {
            effSummon.GetComponent<SpriteRenderer>().sprite = BundleManager.instance().load_resource<Sprite>("image", "icon_item_big_bomb", "/03_Item/");
        }
        else
        {
            effSummon.GetComponent<SpriteRenderer>().sprite = BundleManager.instance().load_resource<Sprite>("image", "icon_item_ingame_01", "/03_Item/");
        }
        effSummon.transform.SetParent(m_rootBattle, false);
        effSummon.SetActive(true);

        effSummon.transform.DOKill();
        float fFlyTime = 1f;

        effSummon.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        effSummon.transform.DORotate(new Vector3(0, 0, 360 * 2), fFlyTime, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear).timeScale = get_game_speed();
        effSummon.transform.localScale = new Vector3(100f, 100f);
        effSummon.transform.DOScale(new Vector3(30f, 30f), fFlyTime).SetEase(Ease.Linear).timeScale = get_game_speed();

        // The bomb is thrown from the side opposite the target, at (-650, -200) or (650, -200), in
        // one jump whose height is 30% of the distance.
        Vector3 vFrom = (0.0f < world_position(vTargetPos).x ? local_position(new Vector3(-650f, -200f)) : local_position(new Vector3(650f, -200f)));

        float fDistOffset = 0.3f * Vector2.Distance(vFrom, vTargetPos);
        effSummon.transform.localPosition = vFrom;
        effSummon.transform.DOLocalJump(vTargetPos, fDistOffset, 1, fFlyTime).SetEase(Ease.Linear).timeScale = get_game_speed();

        yield return StartCoroutine(co_wait_for_time(fFlyTime));

        effRange.gameObject.SetActive(false);
        PrefabPool.instance().return_to_pool("sprRange", effRange.gameObject, 0.125f);

        effSummon.gameObject.SetActive(false);
        PrefabPool.instance().return_to_pool("sprBigBomb", effSummon.gameObject, 0.125f);

        // The crack effect scales with the radius but never below 1. For example, radius 120 gives
        // 1.5, and radius 60 gives 0.75, which is raised to 1.
        float fScale = fRadius * 1.25f / 100;
        if (fScale < 1f) fScale = 1f;

        GameObject oGround = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
        oGround.transform.localPosition = vTargetPos;
        oGround.transform.localScale = Vector3.one * fScale;
        oGround.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", oGround, 3.0f);

        // Damage lands 0.125 s of game time after the crack appears.
        yield return StartCoroutine(co_wait_for_time(.125f));

        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            MonProc script = MonProc.s_listMonster[i];
            if (script == null) continue;
            float fDist = Vector2.Distance((Vector2)script.transform.localPosition, vTargetPos);
            
            if (!script.is_dead() && !script.m_isUnAttackable && fRadius > fDist)
            {
                script.damage(null, fDamage, KgUnit.eTowerType.eTYPE_CANNON);
            }
        }
    }

    /// <summary>
    /// A plane shadow crosses 2560 units through the target in 2 s while dropping 4 pairs of bombs,
    /// one pair every 0.125 s of game time. Each pair is placed under the plane's position at that
    /// moment.
    /// </summary>
    IEnumerator co_fire_super_bomb(int idItem, Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = oItem.fValue;
        float fRadius = oItem.fValue2;
        GameObject effRange = PrefabPool.instance().pop_unit("sprRange", "prefab", "/Bullet/");
        effRange.transform.SetParent(m_rootBattle, false);
        effRange.transform.localPosition = vTargetPos;
        effRange.transform.localScale = Vector3.one * (320f / 2.08f);
        effRange.SetActive(true);

        // Bombs fall from 400 units above their landing point.
        Vector2 offset = new Vector2(0, 400);
        Vector2 startPos = vTargetPos - new Vector2(1280f, 128f);
        Vector2 endPos = vTargetPos + new Vector2(1280f, 128f);

        GameObject effShadow = PrefabPool.instance().pop_unit("sprAirplane", "prefab", "/Bullet/");
        effShadow.transform.SetParent(m_rootBattle, false);
        effShadow.transform.localPosition = startPos;
        effShadow.SetActive(true);
        effShadow.transform.DOLocalMove(endPos, 2f).SetEase(Ease.Linear).timeScale = get_game_speed();

        // The first pair drops at 0.625 s. Lerp by elapsed / 2 follows the plane: at 0.625 s the
        // fraction is 0.3125, so x is target.x - 1280 + 800 = target.x - 480. The last pair, at
        // 1.0 s, lands near target.x.
        float elapsedTime = 0.625f;
        yield return StartCoroutine(co_wait_for_time(elapsedTime));
        
        PrefabPool.instance().return_to_pool("sprRange", effRange.gameObject, 0.125f);

        int cntSuperBomb = 4;
        for (int i = 0; i < cntSuperBomb; ++i)
        {
            BltBomb scriptSuperBomb = PrefabPool.instance().pop_unit("blt_super_bomb", "prefab", "/Bullet/").GetComponent<BltBomb>();
            // The two bombs of a pair sit at +/-(-8, 80) from the plane's track.
            Vector2 vTo = Vector2.Lerp(startPos, endPos, elapsedTime * 0.5f) + new Vector2(-8, 80);
            scriptSuperBomb.fire_direct(3, vTo + offset, vTo + new Vector2(256, 25.6f), fDamage, fRadius);

            BltBomb scriptSuperBomb1 = PrefabPool.instance().pop_unit("blt_super_bomb", "prefab", "/Bullet/").GetComponent<BltBomb>();
            Vector2 vTo1 = Vector2.Lerp(startPos, endPos, elapsedTime * 0.5f) - new Vector2(-8, 80);
            scriptSuperBomb1.fire_direct(3, vTo1 + offset, vTo1 + new Vector2(256, 25.6f), fDamage, fRadius);

            yield return StartCoroutine(co_wait_for_time(.125f));
            elapsedTime += 0.125f;
        }

        m_scene.transform.DOShakePosition(0.3f, 1.0f, 10, 90, false, true);

        yield return StartCoroutine(co_wait_for_time(1.0f));
        effShadow.gameObject.SetActive(false);
        PrefabPool.instance().return_to_pool("sprAirplane", effShadow.gameObject, 0.125f);
    }
    /// <summary>
    /// Plays the mega bomb sequence (show, drop, shake, screen shake) over about 4.5 s of game
    /// time, then deals the item's fValue damage to every valid monster on the map and resets the
    /// button to its start position.
    /// </summary>
    IEnumerator co_fire_mega_bomb(int idItem)
    {
        yield return StartCoroutine(co_wait_for_time());
        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = oItem.fValue;

        Vector3 vOrgPos = m_btnMegaBomb.position;

        m_btnMegaBomb.gameObject.SetActive(true);
        m_btnMegaBomb.GetComponent<Image>().DOFade(0.4f, 0.2f);

        yield return StartCoroutine(co_wait_for_time(1.0f));

        Tween tween = m_btnMegaBomb.DOLocalMoveY(0, 1.5f);
        tween.timeScale = get_game_speed();

        yield return StartCoroutine(co_wait_for_time(1.5f));

        m_btnMegaBomb.DOShakePosition(1.0f, 10, 10, 90, false, true);

        yield return StartCoroutine(co_wait_for_time(1.0f));

        m_scene.transform.DOShakePosition(1.2f, 30, 10, 90, false, true);

        yield return StartCoroutine(co_wait_for_time(1f));

        m_btnMegaBomb.GetComponent<Image>().DOFade(0f, 0.2f);

        // Every valid monster is hit, with no distance check.
        for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            if (Agent.is_valid(MonProc.s_listMonster[i]))
            {
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_CANNON);
            }
        }

        yield return StartCoroutine(co_wait_for_time(1f));

        m_btnMegaBomb.position = vOrgPos;
        m_btnMegaBomb.gameObject.SetActive(false);

        yield return StartCoroutine(co_wait_for_time(2.0f));
    }

    /// <summary>
    /// Fires volleys of three arrows from random mass-archer points every 0.1 to 0.2 s of game
    /// time. It stops once the summed delays reach MASS_ARCHER_TIME, then clears the touch mode.
    /// </summary>
    IEnumerator co_fire_mass_archers(Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time());

        float fElTime = 0f;
        while (true)
        {
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);

            SoundPool.instance().play_sound("tower2_shoot_1-1", null);

            // The random delay is added to the elapsed total, so the last volley may pass
            // MASS_ARCHER_TIME by up to 0.2 s.
            float fDelay = UnityEngine.Random.Range(0.1f, 0.2f);
            yield return StartCoroutine(co_wait_for_time(fDelay));
            fElTime += fDelay;
            if (fElTime >= MASS_ARCHER_TIME)
            {
                break;
            }
        }
        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
    }
    /// <summary>
    /// Fires one ownerless arrow of MASS_ARCHER_DAMAGE at a random point up to MASS_ARCHER_RADIUS
    /// from the target on each axis. Its arrival goes through co_finalize_mass_archer rules for the
    /// nearest hit.
    /// </summary>
    void fire_single_archer(Vector2 vFrom, Vector2 vTo)
    {
        float fOffset = MASS_ARCHER_RADIUS;

        BltArrow arrow = PrefabPool.instance().pop_unit("blt_arrow_1", "prefab", "/Bullet/").GetComponent<BltArrow>();
        arrow.m_parent = null;
        arrow.fire(MASS_ARCHER_DAMAGE, null, vFrom, new Vector2(vTo.x + UnityEngine.Random.Range(-fOffset, fOffset), vTo.y + UnityEngine.Random.Range(-fOffset, fOffset)), true);
    }
}
