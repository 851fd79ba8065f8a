/*
 * Holds one persistent game-wide object with the player's currencies, chosen units, settings and
 * stage progress. Anything can reach it through instance(), which creates it on first use. Most
 * property setters store the new value, update a bound on-screen label if one is set, and on a
 * real change copy the value into DataManager.instance().m_baseData and call save_user_data1().
 * The matching Set_ methods only assign the field and refresh the label, with no save. Language,
 * game speed and the first-run state are kept in preferences instead. Stage progress is read from
 * and written to DataManager's m_listClearedStage, a list where the entry for stage id sits at
 * index id-1.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Xml.Serialization;
using DG.Tweening;
using TMPro;
using CodeStage.AntiCheat.Detectors;

public class Globals : StaticObject {

	private static Globals s_instance;

	private bool CLEAR_ALL_USERDATA = false;

	private static bool s_appIsQuitting = false;
	#region singleton

	/// <summary>
	/// Creates the singleton lazily: the first call makes a new GameObject named "Globals" and adds
	/// this component. Once OnDestroy has set s_appIsQuitting, it returns null instead of building
	/// a new object during shutdown, so callers must allow for null.
	/// </summary>
	public static Globals instance()
	{
		if (s_appIsQuitting == true) return null;
		if (null == s_instance) {
			GameObject obj = new GameObject ();
			obj.name = "Globals";
			s_instance = obj.AddComponent(typeof(Globals)) as Globals;
		}
		
		return s_instance;
	}
	#endregion
	
	/// <summary>
	/// The underlying ints 0 to 3 are the same numbers is_first_clear_stage takes as its difficulty
	/// argument.
	/// </summary>
	public enum DIFFICULTY : int
	{
		Story = 0,
		Challenge = 1,
		Hard = 2,
		Hell = 3
	}
	
	[HeaderAttribute("Other")]
	public string prefsKey = "Show_Ticker. Wk9!";
	public ObscuredString prefsKey2 = "Globals.Say";
	
	/// <summary>
	/// Current stage number, 1-based: save_star uses it as the stage id and as list index
	/// m_level-1.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_level{ get; set; }
	[HideInInspector]
	public int m_buildNum = 0;
	
	[HideInInspector]
	public int m_firstLobby = -1;
	[HideInInspector]
	public DIFFICULTY m_eDifficulty = DIFFICULTY.Story;
	[HideInInspector]
	public bool m_isBattle = false;
	[HideInInspector]
	public bool m_isWinBattle = false;
	
	private bool m_firstRun = true;

	[HideInInspector]
	private string m_acceptDate = string.Empty;

	/// <summary>
	/// Screen size captured once in Awake; it is not refreshed if the resolution changes later.
	/// </summary>
	private int m_dw = 0;
	private int m_dh = 0;

	private SaveDataTKV m_showMonsterInfo = new SaveDataTKV();
	private SaveDataTKV m_newHonInfo = new SaveDataTKV();
	
	[HideInInspector]
	public TextMeshProUGUI m_txtCurGem = null;
	[HideInInspector]
	public TextMeshProUGUI m_txtCurGold = null;
	[HideInInspector]
	public TextMeshProUGUI m_txtCurStar = null;
	[HideInInspector]
	public UnityEngine.UI.Text m_txtCurTrophy = null;

	/// <summary>
	/// Starting values used until Set_ methods load stored ones.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curGems = 100100100;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curGold = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curStar = 100100;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curTrophy = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curTrophyOpenCount = 0;
	private int m_selectedLanguage = (int)SystemLanguage.English;
	private int m_gameSpeed = 1;
	private bool m_soundOn = true;
	private bool m_musicOn = true;
	private int m_tutorialStep = 1;

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstHeroIndex = 1;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_secondHeroIndex = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstPetIndex = 1;
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt selectedPetIndex = 1;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstMercenaryIndex = 1;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_firstHonIndex = 1;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_secondHonIndex = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_thirdHonIndex = 0;

	public int m_newHeight = 720;
	[HideInInspector]
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong m_infinityHighScore = 0;
	
	public int m_heroSlotLimit = 2;
	public int m_heroLimit = 4;
	public int m_heroMax = 4;
	
	public int m_petLimit = 2;
	public int m_petMax = 2;
	
	public int m_mercenaryLimit = 6;
	public int m_mercenaryMax = 6;
	
	public int m_honSlotLimit = 4;
	public int m_honLimit = 20;
	public int m_honMax = 26;
	
	public int m_stageMax = 50;

	/// <summary>
	/// Empty means normal stage play, where the difficulty rate and string come from m_eDifficulty;
	/// any other value switches both to mode-based results.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredString m_mode = string.Empty;
		
	public int APP_FPS = 60;
	
	#region property
	
	/// <summary>
	/// Whatever value is assigned, the field becomes false. Only the first switch from true writes
	/// firstRun=0 and the current local time as acceptDate to ObscuredPrefs and saves. Later
	/// assignments change nothing.
	/// </summary>
	public bool firstRun
	{
		get{ return m_firstRun; }
		set{
			bool prev = m_firstRun;
			m_firstRun = false;
			if( prev != m_firstRun )
			{
				CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("firstRun", 0);
				CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("acceptDate", System.DateTime.Now.ToString() );
				CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
			}
		}
	}

	public int deviceWidth
	{
		get {
			return m_dw;
		}
	}

	public int deviceHeight
	{
		get {
			return m_dh;
		}
	}

	public string get_showMonsterInfo(string _key) {
		return m_showMonsterInfo.get_data(_key);
	}
	
	/// <summary>
	/// Stores the whole SaveDataTKV as two preference strings, one for the keys and one for the
	/// values, so each set rewrites both.
	/// </summary>
	public void set_showMonsterInfo(string _key, string _value)
	{
		m_showMonsterInfo.set_data(_key, _value);
		PlayerPrefs.SetString("monster_k", m_showMonsterInfo.get_key_string());
		PlayerPrefs.SetString("monster_v", m_showMonsterInfo.get_string());
		PlayerPrefs.Save();
	}

	public string get_newHonInfo(string _key) {
		return m_newHonInfo.get_data(_key);
	}

	public void set_newHonInfo(string _key, string _value)
	{
		m_newHonInfo.set_data(_key, _value);
		PlayerPrefs.SetString("hon_k", m_newHonInfo.get_key_string());
		PlayerPrefs.SetString("hon_v", m_newHonInfo.get_string());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Setting animates the gem label from the old count to the new one over 0.3 seconds. The save
	/// only runs when the value really changed, so assigning the same amount twice costs no extra
	/// write.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curGems
	{
		get{ return m_curGems; }
		set{
			
			int prev = m_curGems;
			m_curGems = value;
			if (m_txtCurGem) {
				Helper.tween_number(m_txtCurGem, (long)prev, m_curGems, 0.3f,  string.Empty, Ease.Linear);
			}
			
			if( prev != m_curGems )
			{
				DataManager.instance().m_baseData.gem = m_curGems;
				DataManager.instance().save_user_data1();
			}
		}
	}

	/// <summary>
	/// Assigns gems without a tween or save and writes the label directly with thousands
	/// separators, for example 12345 shows as "12,345".
	/// </summary>
	public void Set_curGems(int _value) {
		m_curGems = _value;
		if (m_txtCurGem) {
			m_txtCurGem.text = m_curGems.ToString("n0");
		}
	}
	
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curGold
	{
		get{ return m_curGold; }
		set{	
			
			int prev = m_curGold;
			m_curGold = value;

			if (m_txtCurGold) {
				Helper.tween_number(m_txtCurGold, (long)prev, m_curGold, 0.3f,  string.Empty, Ease.Linear);
			}

			if( prev != m_curGold )
			{
				DataManager.instance().m_baseData.gold = m_curGold;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_curGold(int _value) {
		m_curGold = _value;
		if (m_txtCurGold) {
			m_txtCurGold.text = m_curGold.ToString("n0");
		}
	}
	
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curStar
	{
		get{ return m_curStar; }
		set{		
			
			int prev = m_curStar;
			m_curStar = value;
			if (m_txtCurStar) {
				Helper.tween_number(m_txtCurStar, (long)prev, m_curStar, 0.3f,  string.Empty, Ease.Linear);
			}
			
			if( prev != m_curStar )
			{
				DataManager.instance().m_baseData.star = m_curStar;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_curStar(int _value) {
		m_curStar = _value;
		if (m_txtCurStar) {
			m_txtCurStar.text = m_curStar.ToString("n0");
		}
	}
	
	/// <summary>
	/// Unlike the other currencies, the label is not tweened; it shows the count over a fixed 5, so
	/// 3 appears as "3/5".
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curTrophy
	{
		get{ return m_curTrophy; }
		set{	
			int prev = m_curTrophy;
			m_curTrophy = value;
			
			if ( m_txtCurTrophy ) {
				m_txtCurTrophy.text = m_curTrophy + "/5";
			}
			
			if( prev != m_curTrophy )
			{
				DataManager.instance().m_baseData.trophy = m_curTrophy;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_curTrophy(int _value) {
		m_curTrophy = _value;
		if ( m_txtCurTrophy ) {
			m_txtCurTrophy.text = m_curTrophy + "/5";
		}
	}
	
	/// <summary>
	/// Has no on-screen label, only the change check and the save.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt curTrophyOpenCount
	{
		get{ return m_curTrophyOpenCount; }
		set{	
			int prev = m_curTrophyOpenCount;
			m_curTrophyOpenCount = value;
			
			if( prev != m_curTrophyOpenCount )
			{
				DataManager.instance().m_baseData.trophyOpen = m_curTrophyOpenCount;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_curTrophyOpenCount(int _value) {
		m_curTrophyOpenCount = _value;
	}
	
	/// <summary>
	/// Persisted in plain PlayerPrefs, not through DataManager; init_data reads it back under the
	/// same "language" key.
	/// </summary>
	public int selectedLanguage
	{
		get{ return m_selectedLanguage; }
		set{
			int prev = m_selectedLanguage;
			m_selectedLanguage = value;
			if( prev != m_selectedLanguage )
			{
				PlayerPrefs.SetInt("language", m_selectedLanguage);
				PlayerPrefs.Save();
			}
		}
	}
	
	public int gameSpeed{
		get{
			return m_gameSpeed;
		}
		set{
			int prev = m_gameSpeed;
			m_gameSpeed = value;
			if( prev != m_gameSpeed )
			{
				PlayerPrefs.SetInt("gameSpeed", m_gameSpeed);
				PlayerPrefs.Save();
			}
		}
	}
	
	/// <summary>
	/// Shares the change-only save pattern; Set_soundOn assigns without saving.
	/// </summary>
	public bool soundOn
	{
		get{ return m_soundOn; }
		set
		{
			bool prev = m_soundOn;
			m_soundOn = value;
			if( prev != m_soundOn )
			{
				DataManager.instance().m_baseData.soundOn = m_soundOn;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_soundOn(bool _value) {
		m_soundOn = _value;
	}

	public bool musicOn
	{
		get{ return m_musicOn; }
		set{
			bool prev = m_musicOn;
			m_musicOn = value;
			if( prev != m_musicOn )
			{
				DataManager.instance().m_baseData.musicOn = m_musicOn;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_musicOn(bool _value) {
		m_musicOn = _value;
	}
	
	public int tutorialStep{
		get{ return m_tutorialStep; }
		set{
			int prev = m_tutorialStep;
			m_tutorialStep = value;
			if( prev != m_tutorialStep )
			{
				DataManager.instance().m_baseData.tutorialStep = m_tutorialStep;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_tutorialStep(int _value) {
		m_tutorialStep = _value;
	}
	
	/// <summary>
	/// The hero, pet, mercenary and hon index properties below all follow the same pattern: save
	/// through DataManager only on change, with a Set_ partner that never saves.
	/// </summary>
	public int firstHeroIndex{
		get{ return m_firstHeroIndex; }
		set{
			int prev = m_firstHeroIndex;
			m_firstHeroIndex = value;
			if( prev != m_firstHeroIndex )
			{
				DataManager.instance().m_baseData.firstHero = m_firstHeroIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_firstHeroIndex(int _value) {
		m_firstHeroIndex = _value;
	}
	
	public int secondHeroIndex{
		get{ return m_secondHeroIndex; }
		set{
			int prev = m_secondHeroIndex;
			m_secondHeroIndex = value;
			if( prev != m_secondHeroIndex )
			{
				DataManager.instance().m_baseData.secondHero = m_secondHeroIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_secondHeroIndex(int _value) {
		m_secondHeroIndex = _value;
	}

	public int firstPetIndex{
		get{ return m_firstPetIndex; }
		set{
			int prev = m_firstPetIndex;
			m_firstPetIndex = value;
			if( prev != m_firstPetIndex )
			{
				DataManager.instance().m_baseData.firstPet = m_firstPetIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_firstPetIndex(int _value) {
		m_firstPetIndex = _value;
	}

	public int firstMercenaryIndex{
		get{ return m_firstMercenaryIndex; }
		set{
			int prev = m_firstMercenaryIndex;
			m_firstMercenaryIndex = value;
			if( prev != m_firstMercenaryIndex )
			{
				DataManager.instance().m_baseData.firstMercenary = m_firstMercenaryIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_firstMercenaryIndex(int _value) {
		m_firstMercenaryIndex = _value;
	}

	public int firstHonIndex{
		get{ return m_firstHonIndex; }
		set{
			int prev = m_firstHonIndex;
			m_firstHonIndex = value;
			if( prev != m_firstHonIndex )
			{
				DataManager.instance().m_baseData.firstHon = m_firstHonIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}
	
	public void Set_firstHonIndex(int _value) {
		m_firstHonIndex = _value;
	}

	public int secondHonIndex{
		get{ return m_secondHonIndex; }
		set{
			int prev = m_secondHonIndex;
			m_secondHonIndex = value;
			if( prev != m_secondHonIndex )
			{
				DataManager.instance().m_baseData.secondHon = m_secondHonIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}

	public void Set_secondHonIndex(int _value) {
		m_secondHonIndex = _value;
	}

	public int thirdHonIndex{
		get{ return m_thirdHonIndex; }
		set{
			int prev = m_thirdHonIndex;
			m_thirdHonIndex = value;
			if( prev != m_thirdHonIndex )
			{
				DataManager.instance().m_baseData.thirdHon = m_thirdHonIndex;
				DataManager.instance().save_user_data1();
			}
		}
	}
	
	public void Set_thirdHonIndex(int _value) {
		m_thirdHonIndex = _value;
	}

	/// <summary>
	/// Slot 0 returns the first hon only if it is above 0 and its unit data exists with gLv above
	/// 0; otherwise 0. Slots 1 and 2 return the stored index unchecked, and slot 3 or higher
	/// returns 0. For example, first=4 with gLv 0 gives 0 for slot 0.
	/// </summary>
	public int get_hon_index(int _slot){
		if( 3 <= _slot ){
			return 0;
		}
		if( 2 == _slot ){
			return m_thirdHonIndex;
		}else if( 1 == _slot ){
			return m_secondHonIndex;
		}
		
		if( 0 < m_firstHonIndex ){
			UnitUserData ud = DataManager.instance().get_unit_user_data(m_firstHonIndex, "Hon");
			if( null != ud && 0 < ud.gLv ){
				return m_firstHonIndex;
			}
		}
		return 0;
	}

	/// <summary>
	/// Puts the index in the slot, then clears at most one other slot that held the same index, so
	/// one hon cannot stay in two slots. Example: first=5, second=7, third=0; set_hon_index(2,5)
	/// sets third=5, finds second is 7, then clears first to 0. Each property setter saves by
	/// itself, so one call can cause two saves. Any slot below 1 is treated as slot 0.
	/// </summary>
	public void set_hon_index(int _slot, int _index){
		if( 3 <= _slot ){
			return;
		}
		if( 2 == _slot ){
			thirdHonIndex = _index;
			if( m_secondHonIndex == _index ){
				secondHonIndex = 0;
			}else if( m_firstHonIndex == _index ){
				firstHonIndex = 0;
			}
		}else if( 1 == _slot ){
			secondHonIndex = _index;
			if( m_thirdHonIndex == _index ){
				thirdHonIndex = 0;
			}else if( m_firstHonIndex == _index ){
				firstHonIndex = 0;
			}
		}else{
			firstHonIndex = _index;
			if( m_thirdHonIndex == _index ){
				thirdHonIndex = 0;
			}else if( m_secondHonIndex == _index ){
				secondHonIndex = 0;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// In play mode, reapplies the ObscuredPrefs key whenever the inspector value of prefsKey
	/// changes.
	/// </summary>
	private void OnValidate() {
		if (Application.isPlaying)
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.CryptoKey = prefsKey;
	}
	
	// Use this for initialization
	void Awake()
	{
		// The key and the tamper callbacks are set before init_data so that its ObscuredPrefs
		// reads use that key and can report altered or foreign saves.
		_Awake();
		
		m_dw = Screen.width;
		m_dh = Screen.height;
		
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.CryptoKey = prefsKey;
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.onAlterationDetected = SavesAlterationDetected;
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.onPossibleForeignSavesDetected = ForeignSavesDetected;
		
		init_data();
	}

	/// <summary>
	/// With no stored values, firstRun defaults to true, language to the device system language,
	/// and game speed to 1.
	/// </summary>
	public void init_data() {
		m_firstRun = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("firstRun", 1) == 1;
		m_acceptDate = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("acceptDate", string.Empty);
		m_selectedLanguage = PlayerPrefs.GetInt("language", (int)Application.systemLanguage);
		m_gameSpeed = PlayerPrefs.GetInt("gameSpeed", 1);
	}

	/// <summary>
	/// Sets up DOTween with recycling off, safe mode on, and only errors logged, before any tween
	/// made by the currency setters.
	/// </summary>
	void Start() {
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
	}

	void OnDestroy()
	{
		s_appIsQuitting = true;
	}

	#region Events   
	
	/// <summary>
	/// Each detection flag is set to true by its handler below and never cleared here.
	/// </summary>
	private bool speedHackDetected = false;
	private bool timeCheatingDetected = false;
	private bool obscuredTypeCheatDetected = false;
	private bool wallHackCheatDetected = false;
	private bool savesAlterationDetected = false;
	private bool foreignSavesDetected = false;
	private bool injectionDetected = false;
	public void OnSpeedHackDetected()
	{
		speedHackDetected = true;
		Debug.Log("Speed hack Detected!");
	}
	
	public void OnTimeCheatingDetected()
	{
		timeCheatingDetected = true;
		Debug.Log("Time cheating Detected!");
	}
	
	private void OnTimeCheatingError()
	{
		Debug.LogWarning("Could not get online time at Time Cheating Detector!");
	}
	
	public void OnInjectionDetected()
	{
		injectionDetected = true;
		Debug.Log("Injection Detected!");
	}
	
	public void OnInjectionDetectedWithCause(string cause)
	{
		injectionDetected = true;
		Debug.Log("Injection Detected! Cause: " + cause);
	}

	public void OnObscuredTypeCheatingDetected()
	{
		obscuredTypeCheatDetected = true;
		Debug.Log("Obscured Vars Cheating Detected!");
	}

	public void OnWallHackDetected()
	{
		wallHackCheatDetected = true;
		Debug.Log("Wall hack Detected!");
	}
	
	/// <summary>
	/// Assigned in Awake as ObscuredPrefs.onAlterationDetected; it only records the event.
	/// </summary>
	private void SavesAlterationDetected()
	{
		savesAlterationDetected = true;
	}
	
	private void ForeignSavesDetected()
	{
		foreignSavesDetected = true;
	}

	#endregion
	
	/// <summary>
	/// In normal play the rate follows the difficulty (Story 0.75 up to Hell 2). In a mode the rate
	/// grows by 0.01 per wave up to wave 30, then restarts at 1.35 with 0.02 per wave. Example:
	/// wave 30 gives 0.75+0.30=1.05, wave 31 gives 1.35, and wave 40 gives 1.35+9*0.02=1.53.
	/// </summary>
	public float get_difficulty_rate(){
		if( m_mode == string.Empty ){
			switch(m_eDifficulty)
			{
			case Globals.DIFFICULTY.Story:
				return 0.75f;
			case Globals.DIFFICULTY.Challenge:
				return 1f;
			case Globals.DIFFICULTY.Hard:
				return 1.25f;
			case Globals.DIFFICULTY.Hell:
				return 2f;
			default:
				return 1f;
			}
		}
		else
		{
			if( 30 < KgGameLogic.instance().m_idCurWave ){
				return 1.35f + (KgGameLogic.instance().m_idCurWave - 31) * 0.02f;
			}else{
				return 0.75f + KgGameLogic.instance().m_idCurWave * 0.01f;
			}
		}
	}
	
	/// <summary>
	/// Returns the mode text itself when a mode is set; an unknown difficulty value gives an empty
	/// string.
	/// </summary>
	public string get_difficulty_string(){
		if( m_mode == string.Empty ){
			switch(m_eDifficulty)
			{
			case Globals.DIFFICULTY.Story:
				return "story";
			case Globals.DIFFICULTY.Challenge:
				return "challenge";
			case Globals.DIFFICULTY.Hard:
				return "hard";
			case Globals.DIFFICULTY.Hell:
				return "hell";
			default:
				return string.Empty;
			}
		}else{
			return m_mode;
		}
	}
	
	/// <summary>
	/// id is 1-based; a stage not yet in the cleared list returns 0 stars.
	/// </summary>
	public int get_clear_state_star(int id){
		
		if( id > DataManager.instance().m_userData.m_listClearedStage.Count )
			return 0;
		
		return (int)DataManager.instance().m_userData.m_listClearedStage[id-1].cnt;
	}
	
	/// <summary>
	/// The cnt thresholds are 4 for difficulty 1, 5 for 2 and 6 for 3; any other difficulty counts
	/// as first clear only while cnt is 0. Example: with cnt 4, difficulty 1 gives false and
	/// difficulty 2 gives true. A stage missing from the list is always a first clear.
	/// </summary>
	public bool is_first_clear_stage(int id, int difficulty){
		if( id > DataManager.instance().m_userData.m_listClearedStage.Count )
			return true;
		else{
			if( difficulty==1 ){
				return (int)DataManager.instance().m_userData.m_listClearedStage[id-1].cnt < 4;	
			}else if( difficulty==2 ){
				return (int)DataManager.instance().m_userData.m_listClearedStage[id-1].cnt < 5;	
			}else if( difficulty==3 ){
				return (int)DataManager.instance().m_userData.m_listClearedStage[id-1].cnt < 6;	
			}else{
				return (int)DataManager.instance().m_userData.m_listClearedStage[id-1].cnt == 0;
			}
		}
	}
	
	/// <summary>
	/// Records a result for stage m_level. The stage may be one already in the list or the very
	/// next one, and nothing is saved for stages further ahead. Stars and trophies go through the
	/// saving setters, and DataManager.clear_stage runs only when the list entry was added or
	/// raised.
	/// </summary>
	public void save_star(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cntStar)
	{
		
		if( m_level > DataManager.instance().m_userData.m_listClearedStage.Count + 1 )
			return;
		
		bool bChangeData = false;
		// The next uncleared stage gets a new entry; exactly 3 stars also awards a trophy.
		if( m_level > DataManager.instance().m_userData.m_listClearedStage.Count ){
			_DataIC _data;
			_data = new _DataIC();
			_data.id = m_level;
			_data.cnt = cntStar;
			DataManager.instance().m_userData.m_listClearedStage.Add( _data );
			
			bChangeData = true;
			
			if(cntStar==3){
				curTrophy += 1;
			}	
			curStar += (int)cntStar;
		} else {
			// A replay only counts if it beats the stored count, and then only the difference is
			// added. Example: stored 2, new 3 adds 1 star and, since 3 or more, one trophy. Any
			// later improvement that reaches 3 or more adds another trophy.
			if( DataManager.instance().m_userData.m_listClearedStage[m_level-1].cnt < cntStar ){
				_DataIC _data = DataManager.instance().m_userData.m_listClearedStage[m_level-1];
				int nOffset = cntStar - _data.cnt;
				if( 0 < nOffset ) {
					curStar += nOffset;
				}
				_data.cnt = cntStar;
				// The entry is written back into the list after changing cnt, so the new count is
				// stored there.
				DataManager.instance().m_userData.m_listClearedStage[m_level-1] = _data;
				bChangeData = true;
				
				if(cntStar>=3){
					curTrophy += 1;
				}	
			}
		}

		if (bChangeData) {
			DataManager.instance().clear_stage((int)m_level, cntStar);
		}

	}
	
	/// <summary>
	/// Returns the id of the first listed stage with 0 stars, otherwise the stage after the last
	/// listed one. This result is not limited to m_stageMax.
	/// </summary>
	public int get_last_map_id() {	
		for( int i=0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++){
			if( DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0 )
				return (int)DataManager.instance().m_userData.m_listClearedStage[i].id;
		}
		return DataManager.instance().m_userData.m_listClearedStage.Count + 1;
	}
	
	/// <summary>
	/// Same search as get_last_map_id, but stores the result in m_level and limits only the
	/// fallback to m_stageMax. Example: 50 listed stages all with stars and m_stageMax 50 gives 51,
	/// which becomes 50.
	/// </summary>
	public void set_last_map_id() {
		for( int i=0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++){
			if( DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0 ){
				m_level = DataManager.instance().m_userData.m_listClearedStage[i].id;
				return;
			}
		}
		m_level = DataManager.instance().m_userData.m_listClearedStage.Count + 1;	
		if( m_stageMax < m_level ){
			m_level = m_stageMax;
		}
	}
	
	#region POP_MENU
	
	/// <summary>
	/// Pending counts behind the "new" marker on the hero room menu; the marker shows while any of
	/// the three is above 0.
	/// </summary>
	private int m_newCountHero = 0;
	private int m_newCountHon = 0;
	private int m_newCountMercenary = 0;
	
	/// <summary>
	/// Each on_add_ method adds one pending item and each on_open_ method clears its own count to
	/// 0, then the marker is refreshed. Counts are only kept in memory.
	/// </summary>
	public void on_add_hero()
	{
		m_newCountHero++;
		
		show_new_hero_room();
	}
	
	public void on_open_hero()
	{
		m_newCountHero = 0;
		
		show_new_hero_room();
	}
	
	public void on_add_hon()
	{
		m_newCountHon++;
		
		show_new_hero_room();
	}
	
	public void on_open_hon()
	{
		m_newCountHon = 0;
		
		show_new_hero_room();
	}
	
	public void on_add_mercenary()
	{
		m_newCountMercenary++;
		
		show_new_hero_room();
	}
	
	public void on_open_mercenary()
	{
		m_newCountMercenary = 0;
		
		show_new_hero_room();
	}
	
	/// <summary>
	/// Does nothing outside the lobby, where SceneLobby.instance() is null; the counts are kept and
	/// applied on the next call made in the lobby. The child named "Raw_New" may be missing, and
	/// then nothing is toggled.
	/// </summary>
	private void show_new_hero_room()
	{
		if (SceneLobby.instance() == null)
			return;
		
		if( m_newCountHero == 0 && m_newCountHon == 0 && m_newCountMercenary == 0)
		{
			Transform tsf = SceneLobby.instance().m_menuHeroRoom.Find("Raw_New");
			if(tsf)
				tsf.gameObject.SetActive(false);
		}
		else
		{
			Transform tsf = SceneLobby.instance().m_menuHeroRoom.Find("Raw_New");
			if(tsf)
				tsf.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Pending counts for the quest menu marker, handled the same way as the hero room counts.
	/// </summary>
	private int m_newCountFirst7 = 0;
	private int m_newCountDaily = 0;
	
	public void on_add_first7()
	{
		m_newCountFirst7++;
		
		show_new_quest();
	}
	
	public void on_open_first7()
	{
		m_newCountFirst7 = 0;
		
		show_new_quest();
	}
	
	public void on_add_daily()
	{
		m_newCountDaily++;
		
		show_new_quest();
	}
	
	public void on_open_daily()
	{
		m_newCountDaily = 0;
		
		show_new_quest();
	}
	
	/// <summary>
	/// Same rule as show_new_hero_room, applied to the quest menu.
	/// </summary>
	private void show_new_quest()
	{
		if (SceneLobby.instance() == null)
			return;
		
		if( m_newCountFirst7 == 0 && m_newCountDaily == 0)
		{
			Transform tsf = SceneLobby.instance().m_menuQuest.Find("Raw_New");
			if(tsf)
				tsf.gameObject.SetActive(false);
		}
		else
		{
			Transform tsf = SceneLobby.instance().m_menuQuest.Find("Raw_New");
			if(tsf)
				tsf.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Pending counts for the shop menu marker.
	/// </summary>
	private int m_newCountChest = 0;
	private int m_newCountInGame = 0;
	
	public void on_add_shop_chest()
	{
		m_newCountChest++;
		
		show_new_shop();
	}
	
	public void on_open_chest()
	{
		m_newCountChest = 0;
		
		show_new_shop();
	}
	
	public void on_add_shop_ingame()
	{
		m_newCountInGame++;
		
		show_new_shop();
	}
	
	public void on_open_ingame()
	{
		m_newCountInGame = 0;
		
		show_new_shop();
	}
	
	/// <summary>
	/// Same rule as show_new_hero_room, applied to the shop menu.
	/// </summary>
	private void show_new_shop()
	{
		if (SceneLobby.instance() == null)
			return;
		
		if( m_newCountChest == 0 && m_newCountInGame == 0)
		{
			Transform tsf = SceneLobby.instance().m_menuShop.Find("Raw_New");
			if(tsf)
				tsf.gameObject.SetActive(false);
		}
		else
		{
			Transform tsf = SceneLobby.instance().m_menuShop.Find("Raw_New");
			if(tsf)
				tsf.gameObject.SetActive(true);
		}
	}	
	#endregion


	#region QUEST
	/// <summary>
	/// True only when at least 50 stages are listed and every listed stage has a cnt of 4 or more.
	/// </summary>
	public bool cleared_all_challenge()
	{
		if( DataManager.instance().m_userData.m_listClearedStage.Count < 50 )
		{
			return false;
		}
		else
		{
			for( int i=0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
			{
				if( (int)DataManager.instance().m_userData.m_listClearedStage[i].cnt < 4 )
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Same check as cleared_all_challenge with a threshold of 5.
	/// </summary>
	public bool cleared_all_hard()
	{
		if( DataManager.instance().m_userData.m_listClearedStage.Count < 50 )
		{
			return false;
		}
		else
		{
			for( int i=0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
			{
				if( (int)DataManager.instance().m_userData.m_listClearedStage[i].cnt < 5 )
					return false;
			}
		}
		return true;
	}
	
	#endregion

}
