/*
 * Shows a stage briefing popup and gathers the player's loadout before play. on_btn_show stores
 * the stage id, hides the main dialog and runs co_start. co_start limits the difficulty by the
 * stage's star count, loads stage data and the minimap, and fills in the texts, mode buttons,
 * stars, loadout slots and reward preview. It then shows the dialog. Difficulty buttons run
 * co_change_mode, which reloads the data without the star limit. Hero, mercenary and Hon picks are
 * written to Globals, and each update_* method reads them back from there. on_btn_play_level
 * copies the stage and difficulty into Globals and starts the play scene.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using Spine.Unity;

public class PopupMapSelect : PopupBase
{
	/// <summary>
	/// Hidden while co_start loads and shown at its end; co_enable waits on its activeSelf before
	/// placing any tutorial pointer.
	/// </summary>
	public GameObject	m_objMainDlg;
	/// <summary>
	/// This class only ever hides this object, on disable and on close.
	/// </summary>
	public GameObject	m_objBlackScreen;
	/// <summary>
	/// Overlay shown for the whole of co_change_mode so the player sees the reload in progress.
	/// </summary>
	public GameObject	m_objWait;
	
	public TextMeshProUGUI	m_txtStageLevel;
	public RawImage		m_imgMiniMap;
	/// <summary>
	/// One object per star; the first m_countStar entries are shown.
	/// </summary>
	public GameObject[]	m_star;
	/// <summary>
	/// Indexed by difficulty value, so it needs one entry per difficulty that m_difficulty can
	/// hold.
	/// </summary>
	public GameObject[]	m_modeCheck;
	/// <summary>
	/// Entries 1 to 3 are the difficulty mode buttons that co_start locks or hides by star count.
	/// </summary>
	public Transform[]	m_modes;

	public TextMeshProUGUI	m_txtTitle;
	public TextMeshProUGUI	m_txtStory;
	public TextMeshProUGUI	m_txtTip;

	/// <summary>
	/// Hero slots on the main dialog; slots past index 1 are always locked because only two heroes
	/// are tracked.
	/// </summary>
	public Transform[]	m_heroSlot;
	public Transform	m_petSlot;
	public Transform	m_honSlot;
	public Transform	m_mercenarySlot;
	public DynamicScrollView m_dropItemList;

	public GameObject	m_objRandomRewardInfoDlg;
	public TextMeshProUGUI  m_txtRandomRewardInfo;

	/// <summary>
	/// Hero slots in the change-hero panel, refreshed by update_hero_2 with the same lock rules as
	/// m_heroSlot.
	/// </summary>
	public Transform[]	m_selectHeroSlot2;
	public ToggleGroup	m_tgHeroList;
	public ScrollRect	m_srHero;
	
	public Transform        m_mercenarySlot2;
	public ToggleGroup      m_tgMercenaryList;
	public ScrollRect       m_srMercenary;
	
	/// <summary>
	/// Hon slots in the change-Hon panel; update_hon_2 reads up to four of them and locks up to
	/// index 2.
	/// </summary>
	public Transform[]	m_selectHonSlot2;
	public DynamicScrollView m_honList;

	/// <summary>
	/// Number of usable Hon slots: 1 plus the "count" values of every learned HonSlot upgrade buff,
	/// recomputed on each enable.
	/// </summary>
	private ObscuredInt m_honSoltCount = 1;
	/// <summary>
	/// Position in PopupHeroRoom.s_honList of the highlighted Hon list entry; it is also the child
	/// index of that entry.
	/// </summary>
	private int m_curHonIndex;
	/// <summary>
	/// Which Hon slot a list pick is written to, set by on_btn_select_hon_slot.
	/// </summary>
	private int	m_selectHonSlotIndex;

	/// <summary>
	/// One-based stage id; co_start subtracts 1 to index the cleared-stage list.
	/// </summary>
	private ObscuredInt	m_idxStage = 1;

	/// <summary>
	/// Currently shown difficulty check object; on_btn_difficulty hides it before showing the new
	/// one.
	/// </summary>
	private GameObject	m_prevDifficulty;
	/// <summary>
	/// Stars earned on this stage, 0 when the stage has no cleared record; gates difficulties 1 (3
	/// stars), 2 (4) and 3 (5).
	/// </summary>
	private ObscuredInt	m_countStar = 0;
	/// <summary>
	/// Selected difficulty as an int; cast to Globals.DIFFICULTY for loading and for play.
	/// </summary>
	private ObscuredInt	m_difficulty = 0;

	/// <summary>
	/// Two entries, the first and second hero ids, mirrored from Globals. update_hero_slot and
	/// update_hero_2 assign [0] and [1] directly, so co_start must have added both entries first.
	/// </summary>
	private List<int>	m_selectedHeroIndex = new List<int>();
	/// <summary>
	/// 0 for the first hero slot, 1 for the second; decides which Globals field on_btn_select_hero
	/// writes.
	/// </summary>
	private int	m_selectHeroSlotIndex;

	/// <summary>
	/// Toggle of the hero shown as picked. A refused pick turns it back on, and the next pick
	/// resets its spine skin.
	/// </summary>
	private Toggle		m_curHero;
	private Toggle		m_curMercenary;

	private int	m_selectedMercenaryIndex;

	/// <summary>
	/// Null until a stage load finishes; the update_* methods and co_enable read its disable flags.
	/// </summary>
	private _StageLevel	m_stageInfo = null;

	/// <summary>
	/// Every "Group" reward of the current preview in build order. A preview entry stores its
	/// position here, and on_click_random_reward_info reads the group back by that position.
	/// </summary>
	private List<_SubReward> m_listGroup = new List<_SubReward>();

	void Awake()
	{
		// Seeds the mercenary pick before the first show; co_start reads Globals again on each
		// show.
		m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;
	}

	void OnEnable()
	{
		// Maps each buff target name to every learned Hon upgrade buff aimed at it; only the
		// "HonSlot" target is read below.
		Dictionary< string, List<_UpgradeBuff> > dicBuffs = new Dictionary<string, List<_UpgradeBuff>>();
		_UpgradeInfo info = UpgradeInfoLoader.instance().m_upgradeUnit["Hon"];
		// Skill i of the Hon upgrade table is matched to the user's upgrade data by the same
		// index; unlearned or level-0 skills add nothing.
		for ( int i = 0; i < info.skills.Count; ++i )
		{
			UpgradeUserData user_skill = DataManager.instance().get_upgrade_user_data(i, "Hon");
			if ( null == user_skill || user_skill.lv <= 0 )
			{
				continue;
			}

			_UpgradeSkill skill = info.skills[i];
			// Collects the buffs of every level up to the user's level, capped by the levels
			// defined. A skill at level 3 adds the buffs of levels 0, 1 and 2.
			for ( int j = 0; j < user_skill.lv && j < skill.levels.Count; ++j )
			{
				_UpgradeLevel level = skill.levels[j];
				for ( int k = 0; k < level.buffs.Count; ++k )
				{
					_UpgradeBuff buff = level.buffs[k];
					// A buff with several targets is listed under each of them.
					for ( int l = 0; l < buff.target.Length; ++l )
					{
						if ( false == dicBuffs.ContainsKey( buff.target[l] ) )
						{
							dicBuffs[ buff.target[l] ] = new List<_UpgradeBuff>();
						}
						dicBuffs[ buff.target[l] ].Add( buff );
					}
				}
			}
		}

		// Reset before summing so counts do not pile up across repeated openings.
		m_honSoltCount = 1;
		if ( true == dicBuffs.ContainsKey( "HonSlot" ) )
		{
			List<_UpgradeBuff> buffMulti = dicBuffs[ "HonSlot" ];
			for ( int i = 0; i < buffMulti.Count; ++i )
			{
				if ( true == buffMulti[i].dicStat.ContainsKey( "count" ) )
				{
					// Each HonSlot buff adds the first value of its "count" stat. For example, two
					// buffs with count "1" give 3 slots. int.Parse throws if the value is not
					// numeric.
					m_honSoltCount += int.Parse( buffMulti[i].dicStat[ "count" ][0] );
				}
			}
		}

		// Runs the tutorial check as a coroutine so it can wait for the dialog that co_start shows
		// later.
		StartCoroutine( co_enable() );
	}

	/// <summary>
	/// Waits half a second so the popup is on screen before a tutorial pointer is placed on a slot
	/// position, and until co_start shows the dialog, so the stage flags read are this stage's.
	/// </summary>
	IEnumerator co_enable()
	{
		yield return new WaitForSeconds(0.5f);
		while ( false == m_objMainDlg.activeSelf )
		{
			yield return null;
		}

		// The mercenary tutorial is checked first. A flag value of 1 marks it pending; setting 2
		// and saving makes it run only once. The yield break lets at most one pointer show per
		// opening.
		if ( 1 == PlayerPrefs.GetInt( "tuto_change_mercenary" ) && false == m_stageInfo.disableSummon )
		{
			PlayerPrefs.SetInt( "tuto_change_mercenary", 2 );
			PlayerPrefs.Save();

			TutorialProc.instance().point2( m_mercenarySlot.position, TutorialProc.TUTO.PNT_CHANGE_MERCENARY );
			yield break;
		}

		// Same one-time pattern for the hero tutorial, skipped while the first hero slot is
		// disabled for this stage.
		if ( 1 == PlayerPrefs.GetInt( "tuto_change_hero" ) && false == m_stageInfo.disableHero1 )
		{
			PlayerPrefs.SetInt( "tuto_change_hero", 2 );
			PlayerPrefs.Save();

			TutorialProc.instance().point2( m_heroSlot[0].position, TutorialProc.TUTO.PNT_CHANGE_HERO );
			yield break;
		}
	}

	void OnDisable()
	{
		m_objBlackScreen.SetActive( false );
	}

	/// <summary>
	/// Button handler whose parent object is named "Flag_" followed by the stage id. Remove(0, 5)
	/// strips that five-character prefix, so "Flag_12" opens stage 12. int.Parse throws if the
	/// remainder is not a number.
	/// </summary>
	public void on_btn_show(GameObject objSender)
	{	
		bool bResult = true;

		Helper.assert( ( null != objSender ) );

		string strMapName = objSender.transform.parent.name;
		// bResult is true, so this asserts the parent name contains "Flag_".
		Helper.assert( bResult == strMapName.Contains( "Flag_" ) );

		strMapName = strMapName.Remove( 0, 5 );

		this.on_btn_show( int.Parse(strMapName) );
	}

	/// <summary>
	/// Starts the stage bundle load and polls m_isLoaded each frame, so the background texture is
	/// only requested once the bundle is ready.
	/// </summary>
	IEnumerator co_load_state_resource(int _stateID)
	{
		BundleManager.instance().load_stage( "stage/stage" + _stateID );

		while ( false == BundleManager.instance().m_isLoaded )
		{
			yield return null;
		}

		m_imgMiniMap.texture = BundleManager.instance().load_stage_resource<Texture>( "Battle_BG_" + _stateID );
	}

	/// <summary>
	/// Hides the main dialog before activating the popup, so no stale content shows and co_enable
	/// keeps waiting until co_start finishes.
	/// </summary>
	public void on_btn_show(int _stageID)
	{
		m_idxStage = _stageID;
		m_objMainDlg.SetActive( false );

		this.gameObject.SetActive( true );

		StartCoroutine( co_start() );
	}

	IEnumerator co_start()
	{
		// The cleared-stage list is indexed from 0. A stage whose index is not below the list's
		// count has no record and counts as 0 stars.
		int idxStage = m_idxStage - 1;
		int idxTryingLevel = DataManager.instance().m_userData.m_listClearedStage.Count;

		m_countStar = idxTryingLevel > idxStage ? (int)DataManager.instance().m_userData.m_listClearedStage[ idxStage ].cnt : 0;
		m_difficulty = (int)Globals.instance().m_eDifficulty;
		// Drops a remembered difficulty to 0 when the stars do not unlock it: 3 needs 5 stars, 2
		// needs 4, 1 needs 3. Each check falls straight to 0, not one step down. With difficulty 2
		// and 3 stars, the second check resets it to 0 even though 1 would be allowed.
		if ( 2 < m_difficulty && 5 > m_countStar )
		{
			m_difficulty = 0;
		}
		if ( 1 < m_difficulty && 4 > m_countStar )
		{
			m_difficulty = 0;
		}
		if ( 0 < m_difficulty && 3 > m_countStar )
		{
			m_difficulty = 0;
		}

		// Stage data must load for the final difficulty before anything reads m_stageInfo.
		yield return StartCoroutine( StageInfoLoader.instance().co_load(m_idxStage, (Globals.DIFFICULTY)(int)m_difficulty, false ) );
			
		m_stageInfo = StageInfoLoader.instance().m_stage;

		gameObject.SetActive( true );

		// Waits for the bundle and minimap so the dialog does not open with an empty map.
		yield return StartCoroutine( co_load_state_resource( m_idxStage ) );
		m_txtStageLevel.text = string.Format( "{0} {1}", LocalTextLoader.instance().get_string( "ui_stage" ), m_idxStage );

		_MapSelectInfo oInfo = MapSelectInfoLoader.instance().find_stage_by_id( m_idxStage );

		// Mode 3 is shown only with 5 stars and only when the stage's level data resource with the
		// "HE" suffix passes the encrypted resource check.
		if ( 5 > m_countStar )
		{
			m_modes[3].gameObject.SetActive( false );
		}
		else
		{
			string strFullPath = string.Empty; ;

			strFullPath = string.Format( "common/Data/levelData_{0}{1}", m_idxStage, "HE" );

			if ( true == Helper.checkTextFromEncryptedResource2( strFullPath ) )
			{
				m_modes[3].gameObject.SetActive( true );
			}
			else
			{
				m_modes[3].gameObject.SetActive( false );
			}
		}
		
		// Mode 2 needs 4 stars and mode 1 needs 3. A locked mode is not clickable and gets a grey,
		// half-transparent icon and grey text. An unlocked mode gets back a white icon and a pale
		// yellow label.
		if ( 4 > m_countStar )
		{
			m_modes[2].GetComponent<Button>().interactable = false;
			m_modes[2].Find( "Raw_Icon" ).GetComponent<RawImage>().color = new Color( 0.75f, 0.75f, 0.75f, 0.5f );
			m_modes[2].Find( "TMP_Mode" ).GetComponent<TextMeshProUGUI>().color = new Color( 0.75f, 0.75f, 0.75f );
		}
		else
		{
			m_modes[2].GetComponent<Button>().interactable = true;
			m_modes[2].Find( "Raw_Icon" ).GetComponent<RawImage>().color = new Color( 1, 1, 1, 1 );
			m_modes[2].Find( "TMP_Mode" ).GetComponent<TextMeshProUGUI>().color = new Color( 1, 0.945f, 0.65625f );
		}

		if ( 3 > m_countStar )
		{
			m_modes[1].GetComponent<Button>().interactable = false;
			m_modes[1].Find( "Raw_Icon" ).GetComponent<RawImage>().color = new Color( 0.75f, 0.75f, 0.75f, 0.5f );
			m_modes[1].Find( "TMP_Mode" ).GetComponent<TextMeshProUGUI>().color = new Color( 0.75f, 0.75f, 0.75f );
		}
		else
		{
			m_modes[1].GetComponent<Button>().interactable = true;
			m_modes[1].Find( "Raw_Icon" ).GetComponent<RawImage>().color = new Color( 1, 1, 1, 1 );
			m_modes[1].Find( "TMP_Mode" ).GetComponent<TextMeshProUGUI>().color = new Color( 1, 0.945f, 0.65625f );
		}

		// Clears every check mark, then marks the current difficulty and remembers it for
		// on_btn_difficulty.
		for ( int i = 0 ; i < m_modeCheck.Length ; ++i )
		{
			m_modeCheck[i].SetActive( false );
		}

		m_modeCheck[ m_difficulty ].SetActive( true );
		m_prevDifficulty = m_modeCheck[ m_difficulty ];

		string format = LocalTextLoader.instance().get_string( "ui_map_title" );
		m_txtTitle.text = string.Format( format, m_idxStage, LocalTextLoader.instance().get_string( "map_title_" + m_idxStage ) );
		m_txtStory.text = LocalTextLoader.instance().get_string( "map_story_" + m_idxStage );
		m_txtTip.text = LocalTextLoader.instance().get_string( "map_tip_" + m_idxStage );

		// With 4 stars, entries 0 to 3 are shown and the rest hidden.
		for ( int i = 0 ; i < m_star.Length ; ++i )
		{
			m_star[i].SetActive( i < m_countStar );
		}

		// Order matters: entry 0 is the first hero slot and entry 1 the second.
		m_selectedHeroIndex.Clear();
		m_selectedHeroIndex.Add( Globals.instance().firstHeroIndex );
		m_selectedHeroIndex.Add( Globals.instance().secondHeroIndex );

		m_selectedMercenaryIndex = Globals.instance().firstMercenaryIndex;

		// Yields between slot refreshes spread the UI work over several frames.
		yield return null;

		update_hero_slot();

		yield return null;

		update_hon_slot();

		yield return null;

		update_mercenary_slot();

		yield return null;

		// Rebuilt on every load so the positions stored in preview entries match the current
		// groups.
		m_listGroup.Clear();

		List<ItemUserData> listReward = new List<ItemUserData>();
		// Shows first-clear rewards until the stage has been cleared at this difficulty, otherwise
		// the default rewards. Random rewards are added in both cases.
		if ( true == Globals.instance().is_first_clear_stage( m_idxStage, m_difficulty ) )
		{
			if ( null != m_stageInfo.firstReward.subItem )
			{
				for ( int i = 0 ; i < m_stageInfo.firstReward.subItem.Count ; ++i )
				{
					// A "Group" is not expanded. Its placeholder entry gets type "Group" and its
					// new m_listGroup position (Count - 1), and the leading 1, 2 or 3 differs by
					// reward source. The preview passes the entry's cnt as that position to the
					// info handler.
					if ( m_stageInfo.firstReward.subItem[i].type == "Group" )
					{
						m_listGroup.Add( m_stageInfo.firstReward.subItem[i] );
						listReward.Add( new ItemUserData( 1, "Group", m_listGroup.Count - 1, 0 ) );
					}
					else
					{
						// Any other sub-item is turned into entries by set_reward, which appends
						// to listReward through the ref parameter.
						m_stageInfo.firstReward.set_reward( ref listReward, m_stageInfo.firstReward.subItem[i] );
					}
				}
			}
		}
		else
		{
			if ( null != m_stageInfo.defaultReward.subItem )
			{
				for ( int i = 0 ; i < m_stageInfo.defaultReward.subItem.Count ; ++ i )
				{
					if ( m_stageInfo.defaultReward.subItem[i].type == "Group" )
					{
						m_listGroup.Add( m_stageInfo.defaultReward.subItem[i] );
						listReward.Add( new ItemUserData( 2, "Group", m_listGroup.Count - 1, 0 ) );
					}
					else
					{
						m_stageInfo.defaultReward.set_reward( ref listReward, m_stageInfo.defaultReward.subItem[i] );
					}
				}
			}
		}
		
		for ( int i = 0 ; i < m_stageInfo.randomReward.subItem.Count ; ++ i )
		{
			if ( m_stageInfo.randomReward.subItem[i].type == "Group" )
			{
				m_listGroup.Add( m_stageInfo.randomReward.subItem[i] );
				listReward.Add( new ItemUserData( 3, "Group", m_listGroup.Count - 1, 0 ) );
			}
			else
			{
				m_stageInfo.randomReward.set_reward( ref listReward, m_stageInfo.randomReward.subItem[i] );
			}
		}

		// Sets the item count before initialize_list builds the rows. Each built child i is then
		// paired with listReward[i].
		m_dropItemList.m_noOfItems	= listReward.Count;
		m_dropItemList.initialize_list( false );

		Transform viewRoot = m_dropItemList.m_scrollContent.transform;
		for ( int i = 0 ; i < viewRoot.childCount ; ++i )
		{
			ScrollViewItem item = viewRoot.GetChild( i ).GetComponent<ScrollViewItem>();
			if ( null == item )
			{
				continue;
			}

			item.m_index = i;

			ItemUserData rItemUser = listReward[ i ];
			// A group shows a question-mark icon and no price. Its background becomes a button
			// that lists the group's contents.
			if ( rItemUser.type == "Group" )
			{
				Image img = item.transform.Find( "imgItem" ).GetComponent<Image>();
				if ( null != img )
				{
					img.sprite = BundleManager.instance().load_resource<Sprite>( "image", "UI_Question", "/04_UI/" );
					img.SetNativeSize();
				}

				Transform trans = item.transform.Find( "Price" );
				trans.gameObject.SetActive( false );

				Button itemBg = item.transform.Find( "imgBG" ).GetComponent<Button>();
				if (null != itemBg)
				{
					itemBg.GetComponent<Image>().sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodSelectBG", "/04_UI/");
					// Copied into a local declared in the loop body, so each listener keeps its
					// own group position. Old listeners are removed first because list items are
					// reused across loads.
					int index = rItemUser.cnt;
					itemBg.onClick.RemoveAllListeners();
					itemBg.onClick.AddListener(delegate () { 
						this.on_click_random_reward_info( index ); 
					}
					);
				}
			}
			else 
			{ 
				// Items whose lookup returns an id of 0 or less are skipped, so that row keeps
				// whatever initialize_list gave it.
				_ItemInfo rInfo = ItemInfoLoader.instance().find_item_by_id( rItemUser.id, rItemUser.type );
				if ( 0 >= rInfo.id )
				{
					continue;
				}

				Image img = item.transform.Find( "imgItem" ).GetComponent<Image>();
				if ( null != img )
				{
					img.sprite = BundleManager.instance().load_resource<Sprite>( "image", rInfo.strPicFile, "/03_Item/" );
					img.SetNativeSize();

					RectTransform rect = img.GetComponent<RectTransform>();
					if (rect)
					{
						// After SetNativeSize, icons wider than 100 are forced to 100 x 100;
						// smaller icons keep their native size.
						if ( 100f < rect.rect.width )
						{
							rect.sizeDelta = new Vector2( 100, 100 );
						}
					}
				}

				Transform trans	= item.transform.Find( "Price" );
				// The count label is shown only for Money and Cash items.
				if ( "Money" == rInfo.type || "Cash" == rInfo.type )
				{

					trans.gameObject.SetActive( true );
					Text buyCost	= trans.Find( "Text" ).GetComponent<Text>();
					if ( null != buyCost )
					{
						buyCost.text = rItemUser.cnt.ToString();
					}
				}
				else
				{
					trans.gameObject.SetActive( false );
				}

				item.m_count = rItemUser.cnt;
                
                RawImage check = item.transform.Find("check").GetComponent<RawImage>();
                if (null != check)
                {
                    check.gameObject.SetActive(false);
                }

				Image imgBG = item.transform.Find( "imgBG" ).GetComponent<Image>();
				if ( null != imgBG )
				{
					if ( "Food" == rInfo.type )
					{
						// Food backgrounds cycle through three sprites by id: id 1 uses 1, id 3
						// uses 3, and id 4 wraps back to 1.
						int cnt = (((rInfo.id - 1) % 3) + 1);
						imgBG.sprite = BundleManager.instance().load_resource<Sprite> ( "image", "UI_FoodTypeBG_" + cnt, "/04_UI/" );
					}
					else
					{
						imgBG.sprite = BundleManager.instance().load_resource<Sprite> ( "image", "UI_FoodBG_1", "/04_UI/" );
					}
				}
			}
		}

		// Shown only once everything is filled; this also releases the wait loop in co_enable.
		m_objMainDlg.SetActive( true );
	}

	/// <summary>
	/// Reloads the popup for a difficulty picked by button, behind the wait overlay. It fills stage
	/// texts, loadout slots and rewards like co_start, but leaves the star limit, mode buttons,
	/// check marks and stars alone. It also does not refill m_selectedHeroIndex.
	/// </summary>
	IEnumerator co_change_mode( int difficulty )
	{
		m_objWait.SetActive( true );
		int idxStage = m_idxStage - 1;
		int idxTryingLevel = DataManager.instance().m_userData.m_listClearedStage.Count;

		// Star count is read again so the gates in on_btn_difficulty stay current.
		m_countStar = idxTryingLevel > idxStage ? (int)DataManager.instance().m_userData.m_listClearedStage[ idxStage ].cnt : 0;

		// Loads the requested difficulty directly; on_btn_difficulty has already checked its star
		// requirement.
		yield return StartCoroutine( StageInfoLoader.instance().co_load( m_idxStage, (Globals.DIFFICULTY)difficulty, false ) );
			
		m_stageInfo = StageInfoLoader.instance().m_stage;

		gameObject.SetActive( true );

		yield return StartCoroutine( co_load_state_resource( m_idxStage ) );
		
		m_txtStageLevel.text = string.Format( "{0} {1}", LocalTextLoader.instance().get_string( "ui_stage" ), m_idxStage );

		_MapSelectInfo oInfo = MapSelectInfoLoader.instance().find_stage_by_id( m_idxStage );

		string format = LocalTextLoader.instance().get_string( "ui_map_title" );
		m_txtTitle.text = string.Format( format, m_idxStage, LocalTextLoader.instance().get_string( "map_title_" + m_idxStage ) );
		m_txtStory.text = LocalTextLoader.instance().get_string( "map_story_" + m_idxStage );
		m_txtTip.text = LocalTextLoader.instance().get_string( "map_tip_" + m_idxStage );

		yield return null;

		update_hero_slot();

		yield return null;

		update_hon_slot();

		yield return null;

		update_mercenary_slot();

		yield return null;

		m_listGroup.Clear();

		List<ItemUserData> listReward = new List<ItemUserData>();
		// The first-clear check uses the requested difficulty, so switching modes can switch
		// between first-clear and default rewards.
		if ( true == Globals.instance().is_first_clear_stage( m_idxStage, difficulty ) )
		{
			if ( null != m_stageInfo.firstReward.subItem )
			{
				for ( int i = 0 ; i < m_stageInfo.firstReward.subItem.Count ; ++i )
				{
					if ( m_stageInfo.firstReward.subItem[i].type == "Group" )
					{
						m_listGroup.Add( m_stageInfo.firstReward.subItem[i] );
						// The same "Group" placeholder scheme as co_start: the entry's cnt is read
						// back as the position in m_listGroup.
						listReward.Add( new ItemUserData( 1, "Group", m_listGroup.Count - 1, 0 ) );
					}
					else
					{
						m_stageInfo.firstReward.set_reward( ref listReward, m_stageInfo.firstReward.subItem[i] );
					}
				}
			}
		}
		else
		{
			if ( null != m_stageInfo.defaultReward.subItem )
			{
				for ( int i = 0 ; i < m_stageInfo.defaultReward.subItem.Count ; ++ i )
				{
					if ( m_stageInfo.defaultReward.subItem[i].type == "Group" )
					{
						m_listGroup.Add( m_stageInfo.defaultReward.subItem[i] );
						listReward.Add( new ItemUserData( 2, "Group", m_listGroup.Count - 1, 0 ) );
					}
					else
					{
						m_stageInfo.defaultReward.set_reward( ref listReward, m_stageInfo.defaultReward.subItem[i] );
					}
				}
			}
		}
		
		for ( int i = 0 ; i < m_stageInfo.randomReward.subItem.Count ; ++ i )
		{
			if ( m_stageInfo.randomReward.subItem[i].type == "Group" )
			{
				m_listGroup.Add( m_stageInfo.randomReward.subItem[i] );
				listReward.Add( new ItemUserData( 3, "Group", m_listGroup.Count - 1, 0 ) );
			}
			else
			{
				m_stageInfo.randomReward.set_reward( ref listReward, m_stageInfo.randomReward.subItem[i] );
			}
		}

		m_dropItemList.m_noOfItems	= listReward.Count;
		m_dropItemList.initialize_list( false );

		Transform viewRoot = m_dropItemList.m_scrollContent.transform;
		for ( int i = 0 ; i < viewRoot.childCount ; ++i )
		{
			ScrollViewItem item = viewRoot.GetChild( i ).GetComponent<ScrollViewItem>();
			if ( null == item )
			{
				continue;
			}

			item.m_index = i;

			ItemUserData rItemUser = listReward[ i ];
			if ( rItemUser.type == "Group" )
			{
				Image img = item.transform.Find( "imgItem" ).GetComponent<Image>();
				if ( null != img )
				{
					img.sprite = BundleManager.instance().load_resource<Sprite>( "image", "UI_Question", "/04_UI/" );
					img.SetNativeSize();
				}

				Transform trans = item.transform.Find( "Price" );
				trans.gameObject.SetActive( false );

				Button itemBg = item.transform.Find( "imgBG" ).GetComponent<Button>();
				if (null != itemBg)
				{
					itemBg.GetComponent<Image>().sprite = BundleManager.instance().load_resource<Sprite>("image", "UI_FoodSelectBG", "/04_UI/");
					
					// Per-iteration copy so each listener opens its own group.
					int index = rItemUser.cnt;
					itemBg.onClick.RemoveAllListeners();
					itemBg.onClick.AddListener(delegate () { 
						this.on_click_random_reward_info( index ); 
					}
					);
				}
			}
			else 
			{ 
				_ItemInfo rInfo = ItemInfoLoader.instance().find_item_by_id( rItemUser.id, rItemUser.type );
				if ( 0 >= rInfo.id )
				{
					continue;
				}

				Image img = item.transform.Find( "imgItem" ).GetComponent<Image>();
				if ( null != img )
				{
					img.sprite = BundleManager.instance().load_resource<Sprite>( "image", rInfo.strPicFile, "/03_Item/" );
					img.SetNativeSize();

					RectTransform rect = img.GetComponent<RectTransform>();
					if (rect)
					{
						if ( 100f < rect.rect.width )
						{
							rect.sizeDelta = new Vector2( 100, 100 );
						}
					}
				}

				Transform trans	= item.transform.Find( "Price" );
				if ( "Money" == rInfo.type || "Cash" == rInfo.type )
				{

					trans.gameObject.SetActive( true );
					Text buyCost	= trans.Find( "Text" ).GetComponent<Text>();
					if ( null != buyCost )
					{
						buyCost.text = rItemUser.cnt.ToString();
					}
				}
				else
				{
					trans.gameObject.SetActive( false );
				}

				item.m_count = rItemUser.cnt;
                
                RawImage check = item.transform.Find("check").GetComponent<RawImage>();
                if (null != check)
                {
                    check.gameObject.SetActive(false);
                }

				Image imgBG = item.transform.Find( "imgBG" ).GetComponent<Image>();
				if ( null != imgBG )
				{
					if ( "Food" == rInfo.type )
					{
						// Same three-way Food background cycle as co_start: (id - 1) % 3 + 1.
						int cnt = (((rInfo.id - 1) % 3) + 1);
						imgBG.sprite = BundleManager.instance().load_resource<Sprite> ( "image", "UI_FoodTypeBG_" + cnt, "/04_UI/" );
					}
					else
					{
						imgBG.sprite = BundleManager.instance().load_resource<Sprite> ( "image", "UI_FoodBG_1", "/04_UI/" );
					}
				}
			}
		}
		// Hidden only after every preview row is filled.
		m_objWait.SetActive( false );
	}

	
	/// <summary>
	/// Writes one line per sub-item of the group at this m_listGroup position into
	/// m_txtRandomRewardInfo. The position is valid only until the next load clears the list.
	/// </summary>
	public void on_click_random_reward_info( int index )
	{
		string strInfo = string.Empty;
		_SubReward sr = m_listGroup[ index ];
		for ( int i = 0 ; i < sr.subItem.Count ; ++i )
		{
			_SubReward rItemInfo = sr.subItem[ i ];
			if ( "Money" == rItemInfo.type )
			{
				// Money lines put the sub-item's count and max into the localized format.
				strInfo += string.Format( LocalTextLoader.instance().get_string( "map_random_item_gold" ), rItemInfo.count, rItemInfo.max );
			}
			else if ( "Food" == rItemInfo.type )
			{
				strInfo += LocalTextLoader.instance().get_string( "ui_food" );
			}
			else if ( "HonPiece" == rItemInfo.type )
			{
				strInfo += LocalTextLoader.instance().get_string( "ui_hon" );
			}
			else
				if ( "Group" == rItemInfo.type && 0 < rItemInfo.subItem.Count )
			{
				if ( "Food" == rItemInfo.subItem[0].type )
				{
					strInfo += LocalTextLoader.instance().get_string( "ui_food" );
				}
				else
					if ( "HonPiece" == rItemInfo.subItem[0].type )
				{
					strInfo += LocalTextLoader.instance().get_string( "ui_hon" );
				}
			}

			strInfo += "\n";
		}

		m_txtRandomRewardInfo.text = strInfo;
	}

	public void on_btn_close()
	{
		m_objBlackScreen.SetActive( false );

		this.gameObject.SetActive( false );
	}

	/// <summary>
	/// Hands the pick to the play scene through Globals. The stage is clamped into 1..m_stageMax,
	/// so a stored 0 plays stage 1.
	/// </summary>
	public void on_btn_play_level()
	{
		Globals.instance().m_mode = string.Empty;
		Globals.instance().m_level = Mathf.Clamp( m_idxStage, 1, Globals.instance().m_stageMax );
		Globals.instance().m_eDifficulty = (Globals.DIFFICULTY)(int)m_difficulty;

		LoadScene.instance().on_play_scene();
	}

	/// <summary>
	/// The button object's name is its difficulty number. Above 1 needs 4 stars, 1 needs 3, and 0
	/// is always allowed; a refused tap changes nothing.
	/// </summary>
	public void on_btn_difficulty(GameObject _difficulty)
	{
		if ( null != _difficulty )
		{
			ObscuredInt difficulty = int.Parse( _difficulty.name );
			if ( 1 < difficulty )
			{
				if ( 4 > m_countStar )
				{
					return;
				}
			}
			else
				if ( 0 < difficulty )
			{
				if ( 3 > m_countStar )
				{
					return;
				}
			}

			// A reload runs only when a different button is pressed. Pressing the current one just
			// hides and shows its check again.
			if ( null != m_prevDifficulty )
			{
				if ( m_prevDifficulty != _difficulty )
				{
					StartCoroutine( co_change_mode( difficulty ) );
				}

				m_prevDifficulty.SetActive( false );
			}

			m_prevDifficulty = _difficulty;
			m_prevDifficulty.SetActive( true );

			m_difficulty = difficulty;

			// Refreshed right away because the second hero slot locks on difficulty 2.
			update_hero_slot();
		}
	}

	public void on_btn_tooltip(Transform _pos)
	{
		// popup tootip
		PopupManager.instance().on_add_popup( "popupTooltip" );
		// Takes the popup just added as the current one; the tooltip opens at the tapped transform
		// with a fixed offset.
		PopupTooltip tooltip = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
		if ( tooltip )
		{
			tooltip.set_key(LocalTextLoader.instance().get_string("expand_hon_slot"), _pos.position, new Vector3(0, 180), false);
		}
	}

	/// <summary>
	/// Hides any tutorial pointer, fills the panel slots and the hero list, then selects the
	/// current hero a frame later.
	/// </summary>
	public void on_btn_show_change_hero()
	{
		TutorialProc.instance().hide();

		update_hero_2();
		update_hero_scroll();

		StartCoroutine( co_init_change_hero() );
	}

	IEnumerator co_init_change_hero()
	{
		yield return null;
		// Scrolls in proportion to the first hero's index. Hero 5 in a list of 20 children gives
		// (5 - 1) / 20 = 0.2.
		m_srHero.horizontalNormalizedPosition = (float)( Globals.instance().firstHeroIndex - 1 ) / (float)m_tgHeroList.transform.childCount;
		int heroCount = m_tgHeroList.transform.childCount - 1 ;
		// Checks every child but the last, each named by its hero id. It turns on the toggle of
		// the hero in the active slot and stops at the first match.
		for ( int i = 0 ; i < heroCount ; ++i )
		{
			Transform heroSelect = m_tgHeroList.transform.GetChild( i );
			int heorIndex = int.Parse( heroSelect.name );

			if ( m_selectedHeroIndex[ m_selectHeroSlotIndex ] == heorIndex )
			{
				heroSelect.GetComponent<Toggle>().isOn = true;
				yield break;
			}
		}
	}

	/// <summary>
	/// Acts only on a toggle turning on. A hero above m_heroLimit, or whose lock image is showing,
	/// is refused, and the previous toggle is turned back on.
	/// </summary>
	public void on_btn_select_hero(Toggle _toggle)
	{
		if ( _toggle.isOn == false )
		{
			return;
		}

		int heroIndex = int.Parse( _toggle.name );
		if ( Globals.instance().m_heroLimit < heroIndex )
		{
			if ( null != m_curHero )
			{
				m_curHero.isOn = true;
			}
			return;
		}

		if ( _toggle.transform.Find( "lock" ).gameObject.activeSelf )
		{
			if ( null != m_curHero )
			{
				m_curHero.isOn = true;
			}
			return;
		}

		// The previous hero goes back to skin "B" idling and the new one gets skin "W" playing.
		// SetToSetupPose applies the skin change before the animation restarts.
		if ( m_curHero )
		{
			Transform shadow = m_curHero.transform.Find( "spineShadow" );
			if ( shadow )
			{
				SkeletonGraphic spine = shadow.GetComponent<SkeletonGraphic>();
				spine.initialSkinName = "B";
				spine.Skeleton.SetToSetupPose();
				spine.AnimationState.SetAnimation( 0, "idle" , true );
			}
		}
		m_curHero = _toggle;
		Transform shadow2 = m_curHero.transform.Find( "spineShadow" );
		if ( shadow2 )
		{
			SkeletonGraphic spine = shadow2.GetComponent<SkeletonGraphic>();
			spine.initialSkinName = "W";
			spine.Skeleton.SetToSetupPose();
			spine.AnimationState.SetAnimation( 0, "play" , true );
		}

		// The same hero cannot fill both slots. With first 3 and second 5, picking 5 for slot 0
		// gives first 5 and second 0.
		if ( 0 == m_selectHeroSlotIndex )
		{
			Globals.instance().firstHeroIndex = heroIndex;
			if ( Globals.instance().secondHeroIndex == heroIndex )
			{
				Globals.instance().secondHeroIndex = 0;
			}
		}
		else
		{
			Globals.instance().secondHeroIndex = heroIndex;
			if ( Globals.instance().firstHeroIndex == heroIndex )
			{
				Globals.instance().firstHeroIndex = 0;
			}
		}
		update_hero_2();
	}

	/// <summary>
	/// Marks which hero slot the next pick fills; the chosen slot gets the button sprite and the
	/// others the plain one.
	/// </summary>
	public void on_btn_select_slot(int _index)
	{
		m_selectHeroSlotIndex = _index;

		for ( int i = 0; i < m_selectHeroSlot2.Length; ++i )
		{
			Transform slot = m_selectHeroSlot2[i];
			Image img = slot.GetComponent<Image> ();
			if (img != null)
			{
				if (_index != i)
				{
					img.sprite = BundleManager.instance().load_resource<Sprite> ("image", "UI_FoodTypeBG_3", "/04_UI/");
				}
				else
				{
					img.sprite = BundleManager.instance().load_resource<Sprite> ("image", "Btn_Icon", "/02_Button/");
				}
			}
		}
	}

	public void on_btn_show_change_mercenary()
	{
		TutorialProc.instance().hide();

		update_mercenary_2();
		update_mercenary_scroll();

		StartCoroutine( co_init_change_mercenary() );
	}

	IEnumerator co_init_change_mercenary()
	{
		yield return null;
		// Same proportional scroll as the hero list, based on the mercenary index.
		m_srMercenary.horizontalNormalizedPosition = (float)( Globals.instance().firstMercenaryIndex - 1 ) / (float)m_tgMercenaryList.transform.childCount;
		int mercenaryCount = m_tgMercenaryList.transform.childCount - 1 ;
		// Turns on the toggle of the current mercenary, checking every child but the last and
		// stopping at the first match.
		for ( int i = 0 ; i < mercenaryCount ; ++i )
		{
			Transform mercenarySelect = m_tgMercenaryList.transform.GetChild( i );
			int mercenaryIndex = int.Parse( mercenarySelect.name );

			if ( m_selectedMercenaryIndex == mercenaryIndex )
			{
				mercenarySelect.GetComponent<Toggle>().isOn = true;
				yield break;
			}
		}
	}

	/// <summary>
	/// Same refusal rules as heroes, using m_mercenaryLimit. Only one mercenary is tracked, stored
	/// both here and in Globals.firstMercenaryIndex.
	/// </summary>
	public void on_btn_select_mercenary(Toggle _toggle)
	{
		if ( _toggle.isOn == false )
		{
			return;
		}

		int mercenaryIndex = int.Parse( _toggle.name );
		if ( Globals.instance().m_mercenaryLimit < mercenaryIndex )
		{
			if ( null != m_curMercenary )
			{
				m_curMercenary.isOn = true;
			}
			return;
		}

		if ( _toggle.transform.Find( "lock" ).gameObject.activeSelf )
		{
			if ( null != m_curMercenary )
			{
				m_curMercenary.isOn = true;
			}
			return;
		}
		
		if ( m_curMercenary )
		{
			Transform shadow = m_curMercenary.transform.Find( "spineShadow" );
			if ( shadow )
			{
				SkeletonGraphic spine = shadow.GetComponent<SkeletonGraphic>();
				spine.initialSkinName = "B";
				spine.Skeleton.SetToSetupPose();
				spine.AnimationState.SetAnimation( 0, "idle", true );
			}
		}
		m_curMercenary = _toggle;
		Transform shadow2 = m_curMercenary.transform.Find( "spineShadow" );
		if ( shadow2 )
		{
			SkeletonGraphic spine = shadow2.GetComponent<SkeletonGraphic>();
			spine.initialSkinName = "W";
			spine.Skeleton.SetToSetupPose();
			spine.AnimationState.SetAnimation( 0, "play" , true );
		}

		m_selectedMercenaryIndex = mercenaryIndex;
		Globals.instance().firstMercenaryIndex = mercenaryIndex;

		update_mercenary_2();
	}

	public void on_btn_show_change_hon()
	{
		refresh_hon_list();
		update_hon_2();
	}

	/// <summary>
	/// _index is the child position bound in refresh_hon_list. The highlight moves from the
	/// previous child to this one either way.
	/// </summary>
	public void on_click_hon_list(int _index)
	{
		Transform curHon = m_honList.m_scrollContent.transform.GetChild( _index );
		if ( null == curHon )
		{
			return;
		}

		ScrollViewItem item = curHon.GetComponent<ScrollViewItem>();

		Transform prevHon = m_honList.m_scrollContent.transform.GetChild( m_curHonIndex );
		if ( prevHon )
		{
			Transform select = prevHon.Find( "Image_Select" );
			if ( select )
			{
				select.gameObject.SetActive( false );
			}
		}

		Transform select2 = curHon.Find( "Image_Select" );
		if ( select2 )
		{
			select2.gameObject.SetActive( true );
		}

		m_curHonIndex = item.m_index;

		// The slot is assigned only if the player has the Hon at level 1 or above; otherwise only
		// the highlight changes.
		UnitUserData user = DataManager.instance().get_unit_user_data( PopupHeroRoom.s_honList[m_curHonIndex], "Hon" );
		if ( null != user && 0 < user.gLv )
		{
			Globals.instance().set_hon_index( m_selectHonSlotIndex, PopupHeroRoom.s_honList[m_curHonIndex] );
		}

		update_hon_2();
	}

	/// <summary>
	/// Marks which Hon slot the next list pick fills, highlighting it like on_btn_select_slot does
	/// for heroes.
	/// </summary>
	public void on_btn_select_hon_slot(int _index)
	{
		m_selectHonSlotIndex = _index;

		for ( int i = 0; i < m_selectHonSlot2.Length; ++i )
		{
			Transform slot = m_selectHonSlot2[i];
			Image img = slot.GetComponent<Image> ();
			if (img != null)
			{
				if (_index != i)
				{
					img.sprite = BundleManager.instance().load_resource<Sprite> ("image", "UI_FoodTypeBG_3", "/04_UI/");
				}
				else
				{
					img.sprite = BundleManager.instance().load_resource<Sprite> ("image", "Btn_Icon", "/02_Button/");
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the main hero slots from Globals. Slot 0 locks when disableHero1 is set. Slot 1
	/// locks when disableHero2 is set or the difficulty is 2. An id of 0 or less, or a hero with no
	/// user data, shows a clickable question mark.
	/// </summary>
	public void update_hero_slot()
	{
		m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
		m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;

		int i = 0;

		for ( ; i < m_selectedHeroIndex.Count ; ++i )
		{
			if ( m_heroSlot.Length <= i )
			{
				continue;
			}

			if ( i == 0 && true == m_stageInfo.disableHero1 )
			{
				lock_hero( m_heroSlot[i] );
				continue;
			}
			else
				if ( i == 1 && ( true == m_stageInfo.disableHero2 || 2 == m_difficulty ) )
			{
				lock_hero( m_heroSlot[i] );
				continue;
			}

			int heroIndex = m_selectedHeroIndex[i];
			if ( 0 >= heroIndex )
			{
				unselect_hero( m_heroSlot[i] );
				continue;
			}

			UnitUserData user = DataManager.instance().get_unit_user_data(heroIndex, "Hero");
			if ( null == user )
			{
				unselect_hero( m_heroSlot[i] );
				continue;
			}

			Transform slot = m_heroSlot[i];
			slot.GetComponent<Button>().interactable = true;

			Transform imgLock = slot.Find("lock");
			if ( imgLock != null )
			{
				imgLock.gameObject.SetActive(false);
			}

			RawImage imgIcon = slot.Find("Raw_Icon").GetComponent<RawImage>();
			if ( null != imgIcon )
			{
				imgIcon.gameObject.SetActive(true);
				imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + heroIndex, "/Picture/");
				imgIcon.SetNativeSize();
			}

			Transform lv = slot.Find("Image_Level");
			lv.gameObject.SetActive(true);
			Text lvText = lv.Find("Text").GetComponent<Text> ();
			if ( null != lvText )
			{
				// Hero levels are shown as gLv + 1, so a stored 0 reads "Lv.1".
				lvText.text = "Lv." + (user.gLv + 1);
			}

			Slider exp = slot.Find("Slider_Exp").GetComponent<Slider>();
			if ( null != exp )
			{
				exp.gameObject.SetActive(true);
				int prevExp = 0;
				if ( 0 < user.gLv )
				{
					// Progress within the current level is (gExp - s_expPerLevel[gLv - 1]) /
					// s_expGapPerLevel[gLv]. With gLv 2, a value of 300 at [1], a gap of 200 at
					// [2] and gExp 400, the bar is at 0.5. Past the gap table the bar is full.
					prevExp = PopupHeroRoom.s_expPerLevel[ user.gLv - 1 ];
				}
				int userExp = user.gExp - prevExp;
				if ( PopupHeroRoom.s_expGapPerLevel.Length > user.gLv )
				{
					exp.value = (float)userExp / PopupHeroRoom.s_expGapPerLevel[ user.gLv ];
				}
				else
				{
					exp.value = 1.0f;
				}
			}
		}

		// i continues from 2, so any slot after the second is locked.
		for ( ; i < m_heroSlot.Length ; ++i )
		{
			lock_hero( m_heroSlot[i] );
		}
	}

	/// <summary>
	/// Locked look: lock image on, icon, level and bar off, button not clickable.
	/// </summary>
	void lock_hero( Transform hero )
	{
		Transform imgLock = hero.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(true);
		}

		Transform imgIcon = hero.Find("Raw_Icon");
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(false);
		}

		Transform lv = hero.Find("Image_Level");
		lv.gameObject.SetActive(false);

		Slider exp = hero.Find("Slider_Exp").GetComponent<Slider>();
		if ( null != exp )
		{
			exp.gameObject.SetActive(false);
		}

		Button btn = hero.GetComponent<Button>();
		if ( btn != null )
		{
			btn.interactable = false;
		}
	}

	/// <summary>
	/// Empty look: question-mark icon and no level or bar, but clickable so the player can choose a
	/// hero.
	/// </summary>
	void unselect_hero(Transform hero)
	{
		Transform imgLock = hero.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(false);
		}

		Transform imgIcon = hero.Find("Raw_Icon");
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
			imgIcon.GetComponent<RawImage>().SetNativeSize();
		}

		Transform lv = hero.Find("Image_Level");
		lv.gameObject.SetActive(false);

		Slider exp = hero.Find("Slider_Exp").GetComponent<Slider>();
		if ( null != exp )
		{
			exp.gameObject.SetActive(false);
		}

		Button btn = hero.GetComponent<Button>();
		if ( btn != null )
		{
			btn.interactable = true;
		}
	}

	/// <summary>
	/// No mercenary, or summons disabled for the stage, locks the slot and its button. A mercenary
	/// with no user data gets the locked look but keeps the button enabled by the line below.
	/// </summary>
	public void update_mercenary_slot()
	{
		int mercenaryIndex = Globals.instance().firstMercenaryIndex;
		if ( 0 >= mercenaryIndex || true == m_stageInfo.disableSummon )
		{
			lock_mercenary( m_mercenarySlot, true );
			return;
		}
		m_mercenarySlot.GetComponent<Button>().interactable = true;

		UnitUserData user = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary");
		if ( null == user )
		{
			lock_mercenary( m_mercenarySlot, false );
			return;
		}

		Transform slot = m_mercenarySlot;

		Transform imgLock = slot.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(false);
		}

		RawImage imgIcon = slot.Find("Raw_Icon").GetComponent<RawImage>();
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + mercenaryIndex, "/Picture/");
		}

		Transform lv = slot.Find("Image_Level");
		lv.gameObject.SetActive(true);
		Text lvText = lv.Find("Text").GetComponent<Text> ();
		if ( null != lvText )
		{
			// Mercenary levels are shown as stored, unlike heroes.
			lvText.text = "Lv." + user.gLv;
		}

		Slider exp = slot.Find("Slider_Exp").GetComponent<Slider>();
		if ( null != exp )
		{
			exp.gameObject.SetActive(true);
			// The bar fills by level, full at level 10.
			exp.value = (int)user.gLv / 10f;
		}
	}

	/// <summary>
	/// The pet id is fixed to 1, so only disablePet decides whether the slot is locked.
	/// </summary>
	public void update_pet_slot()
	{
		int pet = 1;

		if ( 0 >= pet || true == m_stageInfo.disablePet )
		{
			Transform lock2 = m_petSlot.Find("lock");
			if ( null != lock2 )
			{
				lock2.gameObject.SetActive(true);
			}

			Transform icon2 = m_petSlot.Find("Raw_Icon");
			if ( null != icon2 )
			{
				icon2.gameObject.SetActive(false);
			}

			Transform lv2 = m_petSlot.Find("Image_Level");
			lv2.gameObject.SetActive(false);

			Slider exp2 = m_petSlot.Find("Slider_Exp").GetComponent<Slider>();
			if ( null != exp2 )
			{
				exp2.gameObject.SetActive(false);
			}
			return;
		}

		UnitUserData user = DataManager.instance().get_unit_user_data(pet, "Pet");

		Transform slot = m_petSlot;

		Transform imgLock = slot.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(false);
		}

		RawImage imgIcon = slot.Find("Raw_Icon").GetComponent<RawImage>();
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_pet" + pet, "/Picture/");
		}

		Transform lv = slot.Find("Image_Level");
		lv.gameObject.SetActive(true);
		Text lvText = lv.Find("Text").GetComponent<Text> ();
		if ( null != lvText )
		{
			lvText.text = "Lv." + user.gLv;
		}

		Slider exp = slot.Find("Slider_Exp").GetComponent<Slider>();
		if ( null != exp )
		{
			exp.gameObject.SetActive(true);
			int prevExp = 0;
			if ( 0 < user.gLv )
			{
				// Same progress formula as heroes, using the pet experience tables.
				prevExp = PopupHeroRoom.s_expPerPetLevel[ user.gLv - 1 ];
			}
			int userExp = user.gExp - prevExp;
			if ( PopupHeroRoom.s_expGapPerPetLevel.Length > user.gLv )
			{
				exp.value = (float)userExp / PopupHeroRoom.s_expGapPerPetLevel[ user.gLv ];
			}
			else
			{
				exp.value = 1.0f;
			}
		}
	}

	/// <summary>
	/// The main Hon slot is clickable unless the stage disables Hon; it shows either the lock or
	/// the icon object, without setting a texture.
	/// </summary>
	public void update_hon_slot()
	{
		m_honSlot.GetComponent<Button>().interactable = !m_stageInfo.disableHon;
		if ( true == m_stageInfo.disableHon )
		{
			Transform lock2 = m_honSlot.Find("lock");
			if ( null != lock2 )
			{
				lock2.gameObject.SetActive(true);
			}

			Transform icon2 = m_honSlot.Find("Raw_Icon");
			if ( null != icon2 )
			{
				icon2.gameObject.SetActive(false);
			}
			return;
		}				
		
		Transform lock3 = m_honSlot.Find("lock");
		if ( null != lock3 )
		{
			lock3.gameObject.SetActive(false);
		}

		RawImage img = m_honSlot.Find("Raw_Icon").GetComponent<RawImage>();
		if ( null != img )
		{
			img.gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// Same slot rules as update_hero_slot, applied to the change-hero panel. Filled slots do not
    /// touch the button here, and extra slots get the locked look with their buttons unchanged.
    /// </summary>
    void update_hero_2()
    {
        m_selectedHeroIndex[0] = Globals.instance().firstHeroIndex;
        m_selectedHeroIndex[1] = Globals.instance().secondHeroIndex;

		int i = 0;

		for ( ; i < m_selectedHeroIndex.Count ; ++i )
		{
			if ( m_selectHeroSlot2.Length <= i )
			{
				continue;
			}

			if ( i == 0 && true == m_stageInfo.disableHero1 )
			{
				lock_hero( m_selectHeroSlot2[i] );
				continue;
			}
			else
				if ( i == 1 && ( true == m_stageInfo.disableHero2 || 2 == m_difficulty ) )
			{
				lock_hero( m_selectHeroSlot2[i] );
				continue;
			}

			int heroIndex = m_selectedHeroIndex[i];
			if ( 0 >= heroIndex )
			{
				unselect_hero( m_selectHeroSlot2[i] );
				continue;
			}

			UnitUserData user = DataManager.instance().get_unit_user_data(heroIndex, "Hero");
			if ( null == user )
			{
				unselect_hero( m_selectHeroSlot2[i] );
				continue;
			}

			Transform slot = m_selectHeroSlot2[i];

			Transform imgLock = slot.Find("lock");
			if ( imgLock != null )
			{
				imgLock.gameObject.SetActive(false);
			}

			RawImage imgIcon = slot.Find("Raw_Icon").GetComponent<RawImage>();
			if ( null != imgIcon )
			{
				imgIcon.gameObject.SetActive(true);
				imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_" + heroIndex, "/Picture/");
				imgIcon.SetNativeSize();
			}

			Transform lv = slot.Find("Image_Level");
			lv.gameObject.SetActive(true);
			Text lvText = lv.Find("Text").GetComponent<Text> ();
			if ( null != lvText )
			{
				lvText.text = "Lv." + (user.gLv + 1);
			}
			
			Slider exp = slot.Find("Slider_Exp").GetComponent<Slider>();
			if ( null != exp )
			{
				exp.gameObject.SetActive(true);
				int prevExp = 0;
				if ( 0 < user.gLv )
				{
					prevExp = PopupHeroRoom.s_expPerLevel[ user.gLv - 1 ];
				}
				int userExp = user.gExp - prevExp;
				if ( PopupHeroRoom.s_expGapPerLevel.Length > user.gLv )
				{
					exp.value = (float)userExp / PopupHeroRoom.s_expGapPerLevel[ user.gLv ];
				}
				else
				{
					exp.value = 1.0f;
				}
			}
		}

		for ( ; i < m_selectHeroSlot2.Length ; ++i )
		{
			Transform slot = m_selectHeroSlot2[i];

			Transform imgLock = slot.Find("lock");
			if ( imgLock != null )
			{
				imgLock.gameObject.SetActive(true);
			}

			Transform imgIcon = slot.Find("Raw_Icon");
			if ( null != imgIcon )
			{
				imgIcon.gameObject.SetActive(false);
			}

			Transform lv = slot.Find("Image_Level");
			lv.gameObject.SetActive(false);

			Slider exp = slot.Find("Slider_Exp").GetComponent<Slider>();
			if ( null != exp )
			{
				exp.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Refreshes every hero list child, each named by its hero id. Owned heroes show their spine,
	/// name, level and progress bar.
	/// </summary>
	public void update_hero_scroll()
	{
		int heroCount = m_tgHeroList.transform.childCount;
		for ( int i = 0 ; i < heroCount ; ++i )
		{
			Transform heroSelect = m_tgHeroList.transform.GetChild( i );

			int heroIdx = int.Parse( heroSelect.name );
			UnitUserData user = DataManager.instance().get_unit_user_data( heroIdx, "Hero" );
			
			if ( null == user )
			{
				// For an unowned hero the comparison is with the child's position, not its id:
				// children before m_heroLimit get the lock, and those at or past it show the icon
				// unlocked.
				if ( Globals.instance().m_heroLimit <= i )
				{
					heroSelect.Find("lock").gameObject.SetActive(false);
					heroSelect.Find("Raw_Icon").gameObject.SetActive(true);
				}
				else
				{
					heroSelect.Find("lock").gameObject.SetActive(true);
					heroSelect.Find("Raw_Icon").gameObject.SetActive(false);
				}
				heroSelect.Find("check").gameObject.SetActive(false);
				heroSelect.Find("spineShadow").gameObject.SetActive(false);
				heroSelect.Find("spineHero").gameObject.SetActive(false);

				Text name = heroSelect.Find("Text_Name").GetComponent<Text>();
				name.gameObject.SetActive(false);

				Transform lv = heroSelect.Find("Image_Level");
				if ( null != lv )
				{
					lv.gameObject.SetActive(false);
				}

				Slider exp = heroSelect.Find("Slider_Exp").GetComponent<Slider>();
				if ( null != exp )
				{
					exp.gameObject.SetActive(false);
				}
			}
			else
			{
				heroSelect.Find("lock").gameObject.SetActive(false);
				heroSelect.Find("Raw_Icon").gameObject.SetActive(false);
				heroSelect.Find("spineShadow").gameObject.SetActive(true);
				heroSelect.Find("spineHero").gameObject.SetActive(true);

				Transform lv = heroSelect.Find("Image_Level");
				if ( null != lv )
				{
					lv.gameObject.SetActive(true);
					Text lvText = lv.Find("Text").GetComponent<Text> ();
					if ( null != lvText )
					{
						lvText.text = "Lv." + (user.gLv + 1);
					}
				}

				Text name = heroSelect.Find("Text_Name").GetComponent<Text>();
				name.gameObject.SetActive(true);
				
				Slider exp = heroSelect.Find("Slider_Exp").GetComponent<Slider>();
				if ( null != exp )
				{
					exp.gameObject.SetActive(true);
					int prevExp = 0;
					if ( 0 < user.gLv )
					{
						prevExp = PopupHeroRoom.s_expPerLevel[ user.gLv - 1 ];
					}
					int userExp = user.gExp - prevExp;
					if ( PopupHeroRoom.s_expGapPerLevel.Length > user.gLv )
					{
						exp.value = (float)userExp / PopupHeroRoom.s_expGapPerLevel[ user.gLv ];
					}
					else
					{
						exp.value = 1.0f;
					}
				}
			}
		}
	}

    /// <summary>
    /// Same rules as update_mercenary_slot for the panel slot, except that a filled slot does not
    /// change its button.
    /// </summary>
    void update_mercenary_2()
    {
		int mercenaryIndex = Globals.instance().firstMercenaryIndex;
		if ( 0 >= mercenaryIndex || true == m_stageInfo.disableSummon )
		{
			lock_mercenary( m_mercenarySlot2, true );
			return;
		}

		UnitUserData user = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary");
		if ( null == user )
		{
			lock_mercenary( m_mercenarySlot2, false );
			return;
		}

		Transform slot = m_mercenarySlot2;

		Transform imgLock = slot.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(false);
		}

		RawImage imgIcon = slot.Find("Raw_Icon").GetComponent<RawImage>();
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Mercenary" + mercenaryIndex, "/Picture/");
		}

		Transform lv = slot.Find("Image_Level");
		lv.gameObject.SetActive(true);
		Text lvText = lv.Find("Text").GetComponent<Text> ();
		if ( null != lvText )
		{
			lvText.text = "Lv." + user.gLv;
		}

		Slider exp = slot.Find("Slider_Exp").GetComponent<Slider>();
		if ( null != exp )
		{
			exp.gameObject.SetActive(true);
			exp.value = (int)user.gLv / 10f;
		}
    }

    /// <summary>
    /// _lockButton false keeps the button's current state, so an empty slot can still be tapped.
    /// </summary>
    void lock_mercenary( Transform mercenary, bool _lockButton )
    {
        Transform imgLock = mercenary.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(true);
		}

		Transform imgIcon = mercenary.Find("Raw_Icon");
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(false);
		}

		Transform lv = mercenary.Find("Image_Level");
		lv.gameObject.SetActive(false);

		Slider exp = mercenary.Find("Slider_Exp").GetComponent<Slider>();
		if ( null != exp )
		{
			exp.gameObject.SetActive(false);
		}

		if ( _lockButton )
		{
			Button btn = mercenary.GetComponent<Button>();
			if ( btn != null )
			{
				btn.interactable = false;
			}
		}
    }  
    
    /// <summary>
    /// Like update_hero_scroll, but a mercenary below level 1 counts as unowned; the level is shown
    /// as stored and the bar is gLv / 10.
    /// </summary>
    public void update_mercenary_scroll()
	{
		int mercenaryCount = m_tgMercenaryList.transform.childCount;
		for ( int i = 0 ; i < mercenaryCount ; ++i )
		{
			Transform mercenarySelect = m_tgMercenaryList.transform.GetChild( i );

			int mercenaryIdx = int.Parse( mercenarySelect.name );
			UnitUserData user = DataManager.instance().get_unit_user_data( mercenaryIdx, "Mercenary" );
			
			if ( null == user || 1 > user.gLv )
			{
				if ( Globals.instance().m_mercenaryLimit <= i )
				{
					mercenarySelect.Find("lock").gameObject.SetActive(false);
					mercenarySelect.Find("Raw_Icon").gameObject.SetActive(true);
				}
				else
				{
					mercenarySelect.Find("lock").gameObject.SetActive(true);
					mercenarySelect.Find("Raw_Icon").gameObject.SetActive(false);
				}
				mercenarySelect.Find("check").gameObject.SetActive(false);
				mercenarySelect.Find("spineShadow").gameObject.SetActive(false);
				mercenarySelect.Find("spineHero").gameObject.SetActive(false);

				Text name = mercenarySelect.Find("Text_Name").GetComponent<Text>();
				name.gameObject.SetActive(false);

				Transform lv = mercenarySelect.Find("Image_Level");
				if ( null != lv )
				{
					lv.gameObject.SetActive(false);
				}

				Slider exp = mercenarySelect.Find("Slider_Exp").GetComponent<Slider>();
				if ( null != exp )
				{
					exp.gameObject.SetActive(false);
				}
			}
			else
			{
				mercenarySelect.Find("lock").gameObject.SetActive(false);
				mercenarySelect.Find("Raw_Icon").gameObject.SetActive(false);
				mercenarySelect.Find("spineShadow").gameObject.SetActive(true);
				mercenarySelect.Find("spineHero").gameObject.SetActive(true);

				Transform lv = mercenarySelect.Find("Image_Level");
				if ( null != lv )
				{
					lv.gameObject.SetActive(true);
					Text lvText = lv.Find("Text").GetComponent<Text> ();
					if ( null != lvText )
					{
						lvText.text = "Lv." + user.gLv;
					}
				}

				Text name = mercenarySelect.Find("Text_Name").GetComponent<Text>();
				name.gameObject.SetActive(true);
				
				Slider exp = mercenarySelect.Find("Slider_Exp").GetComponent<Slider>();
				if ( null != exp )
				{
					exp.gameObject.SetActive(true);
					exp.value = user.gLv / 10f;
				}
			}
		}
	}

	/// <summary>
	/// Refreshes up to min(m_honSoltCount, 4) panel slots from Globals, then locks the following
	/// slots up to index 2. With 2 slots, 0 and 1 are filled or empty and 2 is locked. With 4, the
	/// lock loop does nothing.
	/// </summary>
	void update_hon_2()
	{
		ObscuredInt i = 0;
		for ( ; i < m_honSoltCount && i < 4 ; ++i )
		{
			int honIndex = Globals.instance().get_hon_index(i);
			if ( 0 >= honIndex )
			{
				unselect_hon_slot(i);
				continue;
			}

			UnitUserData user = DataManager.instance().get_unit_user_data(honIndex, "Hon");
			// A Hon that is not owned at level 1 or above shows as an empty, clickable slot.
			if ( null == user || 1 > user.gLv )
			{
				unselect_hon_slot(i);
				continue;
			}

			Transform slot = m_selectHonSlot2[i];

			Transform imgLock = slot.Find("lock");
			if ( imgLock != null )
			{
				imgLock.gameObject.SetActive(false);
			}

			RawImage imgIcon = slot.Find("Raw_Icon").GetComponent<RawImage>();
			if ( null != imgIcon )
			{
				imgIcon.gameObject.SetActive(true);
				imgIcon.texture = BundleManager.instance().load_resource<Texture>("image", "Icon_mon" + honIndex, "/Picture/");
				// The icon is forced to 100 x 100 instead of its native size.
				imgIcon.rectTransform.sizeDelta = new Vector2( 100, 100 );
			}

			Transform lv = slot.Find("Image_Level");
			lv.gameObject.SetActive(true);
			Text lvText = lv.Find("Text").GetComponent<Text> ();
			if ( null != lvText )
			{
				lvText.text = "Lv." + user.gLv;
			}

			Button btn = slot.GetComponent<Button>();
			if ( btn != null )
			{
				btn.interactable = true;
			}
		}
		
		for ( ; i < 3 ; ++i )
		{
			lock_hon_slot(i);
		}
	}

	/// <summary>
	/// Locked look for a Hon slot beyond the unlocked count, with the button disabled.
	/// </summary>
	void lock_hon_slot( int index )
	{
		Transform slot = m_selectHonSlot2[index];

		Transform imgLock = slot.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(true);
		}

		Transform imgIcon = slot.Find("Raw_Icon");
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(false);
		}

		Transform lv = slot.Find("Image_Level");
		lv.gameObject.SetActive(false);

		Button btn = slot.GetComponent<Button>();
		if ( btn != null )
		{
			btn.interactable = false;
		}
	}

	/// <summary>
	/// Empty look for an unlocked Hon slot with nothing assigned; it stays clickable so a Hon can
	/// be chosen.
	/// </summary>
	void unselect_hon_slot( int index )
	{
		Transform slot = m_selectHonSlot2[index];

		Transform imgLock = slot.Find("lock");
		if ( imgLock != null )
		{
			imgLock.gameObject.SetActive(false);
		}

		Transform imgIcon = slot.Find("Raw_Icon");
		if ( null != imgIcon )
		{
			imgIcon.gameObject.SetActive(true);
			imgIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "UI_Question", "/04_UI/");
			imgIcon.GetComponent<RawImage>().SetNativeSize();
		}

		Transform lv = slot.Find("Image_Level");
		lv.gameObject.SetActive(false);
		
		Button btn = slot.GetComponent<Button>();
		if ( btn != null )
		{
			btn.interactable = true;
		}
	}

	/// <summary>
	/// Builds one list row per id in PopupHeroRoom.s_honList. A row's m_index is its child
	/// position, which is also its position in s_honList; on_click_hon_list relies on this.
	/// </summary>
	void refresh_hon_list()
	{
		m_honList.m_noOfItems = PopupHeroRoom.s_honList.Length;
		m_honList.initialize_list( true );

		Transform viewRoot = m_honList.m_scrollContent.transform;
		for ( int i = 0 ; i < viewRoot.childCount ; ++i )
		{
			ScrollViewItem item = viewRoot.GetChild( i ).GetComponent<ScrollViewItem>();
			if ( null == item )
			{
				continue;
			}

			int index = PopupHeroRoom.s_honList[i];
			UnitUserData user = DataManager.instance().get_unit_user_data(index, "Hon", true);

			item.m_index = i;
			
			_ItemInfo oItemInfo = ItemInfoLoader.instance().find_item_by_id( user.id, "Hon" );
			// Rows whose item info has an id of 0 or less are skipped and get no click handler.
			if ( 0 >= oItemInfo.id )
			{
				continue;
			}

			Transform imgCard = item.transform.Find("Image_Card");
			if ( null != imgCard )
			{
				ItemCard itemCard = imgCard.GetComponent<ItemCard>();
				if (itemCard)
				{
					ObscuredInt gLv = user.gLv;
					itemCard.init_hon_with_name( user );
				}

				Button itemBtn = imgCard.GetComponent<Button>();
				if ( null != itemBtn )
				{
					// The for variable is shared by all iterations, so the listener captures this
					// copy to keep its own row position.
					int idx = i;
					itemBtn.onClick.RemoveAllListeners();
					itemBtn.onClick.AddListener(delegate () { 
						this.on_click_hon_list( idx ); 
						}
					);
				}
			}

			// Stores the Hon's experience as the row's count.
			item.m_count = user.gExp;
		}
	}
}
