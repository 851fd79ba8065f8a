using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Holds the player's save data and keeps it in ObscuredPrefs as JSON, one key per part:
/// "user_data1" BaseData, "secure_data" SecureData, "etc" items other than in-game ones,
/// "etc_data1" in-game items, "etc_data2" cleared stages, "etc_data3" m_seure, "etc_data4"
/// m_coupon, "etc_data5" units, "etc_data6" upgrades. The cloud copy is one JSON object holding
/// every part under the same keys.
/// </summary>
public class DataManager : StaticObject {

	private static DataManager s_instance;

	const string KEY_BASE = "user_data1";
	const string KEY_SECURE = "secure_data";
	const string KEY_ITEM = "etc";
	const string KEY_INGAME = "etc_data1";
	const string KEY_STAGE = "etc_data2";
	const string KEY_SEURE = "etc_data3";
	const string KEY_COUPON = "etc_data4";
	const string KEY_UNIT = "etc_data5";
	const string KEY_UPGRADE = "etc_data6";
	static readonly string[] s_keys = { KEY_BASE, KEY_SECURE, KEY_ITEM, KEY_INGAME, KEY_STAGE, KEY_SEURE, KEY_COUPON, KEY_UNIT, KEY_UPGRADE };

	const string CLOUD_SAVE_NAME = "save_data";

	#region singleton
	/// <summary>
	/// Creates the holder object on first use and loads the saved data before returning, so the
	/// data is there as soon as this returns.
	/// </summary>
	public static DataManager instance()
	{
		if (null == s_instance) {
			GameObject obj = new GameObject ();
			obj.name = "DataManager";
			s_instance = obj.AddComponent(typeof(DataManager)) as DataManager;
			s_instance.load_data();
		}

		return s_instance;
	}
	#endregion

	[HideInInspector]
	public bool m_isLoaded = false;

	public UserData m_userData = new UserData();
	public BaseData m_baseData = new BaseData();
	public SecureData m_secureData = new SecureData();

	// Bought upgrade levels, keyed by tree key + "_" + skill id.
	private Dictionary<string, UpgradeUserData> m_upgrades = new Dictionary<string, UpgradeUserData>();

	// True while a cloud load or save runs; isCloudSuccess is the result of the last one.
	[HideInInspector]
	public bool isLoadCloudData = false;
	[HideInInspector]
	public bool isSaveCloudData = false;
	[HideInInspector]
	public bool isCloudSuccess = false;
	private bool m_cloudApplied = false;

	void Awake()
	{
		_Awake();
	}

	/// <summary>
	/// Reads every part from storage and pushes the currencies, options and slots into Globals.
	/// With no save yet the player starts from the values Globals holds and owns the units its
	/// slots name, at their first level.
	/// </summary>
	public void load_data()
	{
		m_isLoaded = false;
		// Globals is made first: its Awake sets the prefs crypto key.
		Globals g = Globals.instance();

		m_userData = new UserData();
		m_baseData = new BaseData();
		m_secureData = new SecureData();
		m_upgrades = new Dictionary<string, UpgradeUserData>();

		for (int i = 0; i < s_keys.Length; ++i) {
			string text = ObscuredPrefs.GetString(s_keys[i], string.Empty);
			read_part(s_keys[i], string.Empty == text ? null : JSONParser.Read(text));
		}

		g.Set_curGems(m_baseData.gem);
		g.Set_curGold(m_baseData.gold);
		g.Set_curStar(m_baseData.star);
		g.Set_curTrophy(m_baseData.trophy);
		g.Set_curTrophyOpenCount(m_baseData.trophyOpen);
		g.Set_soundOn(m_baseData.soundOn);
		g.Set_musicOn(m_baseData.musicOn);
		g.Set_tutorialStep(m_baseData.tutorialStep);
		g.Set_firstHeroIndex(m_baseData.firstHero);
		g.Set_secondHeroIndex(m_baseData.secondHero);
		g.Set_firstPetIndex(m_baseData.firstPet);
		g.Set_firstMercenaryIndex(m_baseData.firstMercenary);
		g.Set_firstHonIndex(m_baseData.firstHon);
		g.Set_secondHonIndex(m_baseData.secondHon);
		g.Set_thirdHonIndex(m_baseData.thirdHon);
		// Loaded data opens a new session: the lobby's first visit (SceneLobby.Start) grants
		// the stage-milestone mercenaries once (-1 = nothing loaded yet).
		g.m_firstLobby = 0;

		m_isLoaded = true;
	}

	public UnitUserData get_unit_user_data(int _id, string _type, bool _create = false)
	{
		return m_userData.get_unit(_id, _type, _create);
	}

	/// <summary>
	/// Null when that skill of that tree was never bought.
	/// </summary>
	public UpgradeUserData get_upgrade_user_data(int _skillIndex, string _key)
	{
		UpgradeUserData data;
		return m_upgrades.TryGetValue(_key + "_" + _skillIndex, out data) ? data : null;
	}

	public void add_upgrade_user_data(int _skillId, string _key, int _level)
	{
		UpgradeUserData data = get_upgrade_user_data(_skillId, _key);
		if (null == data) {
			data = new UpgradeUserData();
			m_upgrades[_key + "_" + _skillId] = data;
		}
		data.lv = _level;
	}

	/// <summary>
	/// Globals.save_star has already put the result into m_listClearedStage; this stores the list.
	/// </summary>
	public void clear_stage(int _stageId, int _stars)
	{
		write_part(KEY_STAGE);
	}

	// The flags of the save methods are true at every call (false for save_user_data1 from the
	// Globals setters); every save is written through at once either way.
	public void save_user_data1(bool _flag = false)
	{
		write_part(KEY_BASE);
	}

	/// <summary>
	/// Stores the items (in-game ones too) and, when m_dirty5 says they changed, the units.
	/// </summary>
	public void save_etc()
	{
		write_part(KEY_ITEM);
		write_part(KEY_INGAME);
		if (m_userData.m_dirty5) {
			write_part(KEY_UNIT);
			m_userData.m_dirty5 = false;
		}
	}

	public void save_etc_data1(bool _flag)
	{
		write_part(KEY_INGAME);
	}

	public void save_etc_data3(bool _flag)
	{
		write_part(KEY_SEURE);
	}

	public void save_etc_data4(bool _flag)
	{
		write_part(KEY_COUPON);
	}

	// PopupUpgradeRoom calls it after a purchase, which may also use up a material (skill 0).
	public void save_etc_data6(bool _flag)
	{
		write_part(KEY_UPGRADE);
		write_part(KEY_ITEM);
	}

	#region cloud
	/// <summary>
	/// Sends every part to the cloud as one saved game. isSaveCloudData stays true until GpgsCloud
	/// finishes; it is never set when GpgsCloud refuses (not signed in, or a load running).
	/// </summary>
	public void save_to_cloud()
	{
		if (isSaveCloudData || isLoadCloudData) return;

		JsonData all = new JsonData();
		for (int i = 0; i < s_keys.Length; ++i) {
			all[s_keys[i]] = make_part(s_keys[i]);
		}
		_CloudSaveData data = new _CloudSaveData(CLOUD_SAVE_NAME, Encoding.UTF8.GetBytes(all.ToJson()));

		isCloudSuccess = false;
		isSaveCloudData = GpgsCloud.instance().Save(ref data);
		if (isSaveCloudData)
			StartCoroutine(co_wait_cloud());
	}

	/// <summary>
	/// Reads the cloud copy back; when it holds data, it replaces the local parts and is loaded as
	/// at the next start. An empty or unreadable copy counts as a failure.
	/// </summary>
	public void load_from_cloud()
	{
		if (isSaveCloudData || isLoadCloudData) return;

		isCloudSuccess = false;
		m_cloudApplied = false;
		isLoadCloudData = GpgsCloud.instance().Load(CLOUD_SAVE_NAME, on_cloud_loaded);
		if (isLoadCloudData)
			StartCoroutine(co_wait_cloud());
	}

	void on_cloud_loaded(byte[] _data)
	{
		JsonData all = JSONParser.Read(null == _data ? string.Empty : Encoding.UTF8.GetString(_data));
		if (!all.IsObject || 0 == all.Count) return;

		for (int i = 0; i < s_keys.Length; ++i) {
			if (all.ContainsKey(s_keys[i]))
				ObscuredPrefs.SetString(s_keys[i], all[s_keys[i]].ToJson());
		}
		ObscuredPrefs.Save();

		load_data();
		m_cloudApplied = true;
	}

	IEnumerator co_wait_cloud()
	{
		// GpgsCloud clears Working once its queue is done, whether the request worked or not.
		while (GpgsCloud.instance().Working)
			yield return null;

		isCloudSuccess = GpgsCloud.instance().m_isSuccess && (!isLoadCloudData || m_cloudApplied);
		isLoadCloudData = false;
		isSaveCloudData = false;
	}
	#endregion

	#region json
	void write_part(string _key)
	{
		ObscuredPrefs.SetString(_key, make_part(_key).ToJson());
		ObscuredPrefs.Save();
	}

	JsonData make_part(string _key)
	{
		JsonData d = new JsonData();
		switch (_key) {
		case KEY_BASE:
			BaseData b = m_baseData;
			d["gem"] = (int)b.gem;
			d["gold"] = (int)b.gold;
			d["star"] = (int)b.star;
			d["trophy"] = (int)b.trophy;
			d["trophyOpen"] = (int)b.trophyOpen;
			d["soundOn"] = b.soundOn;
			d["musicOn"] = b.musicOn;
			d["tutorialStep"] = b.tutorialStep;
			d["firstHero"] = (int)b.firstHero;
			d["secondHero"] = (int)b.secondHero;
			d["firstPet"] = (int)b.firstPet;
			d["firstMercenary"] = (int)b.firstMercenary;
			d["firstHon"] = (int)b.firstHon;
			d["secondHon"] = (int)b.secondHon;
			d["thirdHon"] = (int)b.thirdHon;
			d["first7"] = (int)b.first7;
			d["first7Time"] = (int)b.first7Time;
			d["dailyTime"] = (int)b.dailyTime;
			break;
		case KEY_SECURE:
			d["name"] = (string)m_secureData.name;
			break;
		case KEY_ITEM:
		case KEY_INGAME:
			d.SetJsonType(JsonType.Array);
			foreach (ItemUserData item in m_userData.m_listItem) {
				if ((item.type == "InGame") != (_key == KEY_INGAME)) continue;
				JsonData e = new JsonData();
				e["id"] = item.id;
				e["type"] = item.type;
				e["cnt"] = (int)item.cnt;
				d.Add(e);
			}
			break;
		case KEY_STAGE:
			d.SetJsonType(JsonType.Array);
			foreach (_DataIC stage in m_userData.m_listClearedStage) {
				JsonData e = new JsonData();
				e["id"] = (int)stage.id;
				e["cnt"] = (int)stage.cnt;
				d.Add(e);
			}
			break;
		case KEY_SEURE:
		case KEY_COUPON:
			d.SetJsonType(JsonType.Object);
			foreach (KeyValuePair<string, ObscuredString> pair in (_key == KEY_SEURE ? m_userData.m_seure : m_userData.m_coupon)) {
				d[pair.Key] = (string)pair.Value;
			}
			break;
		case KEY_UNIT:
			d.SetJsonType(JsonType.Array);
			foreach (UnitUserData unit in m_userData.m_listUnit) {
				JsonData e = new JsonData();
				e["id"] = unit.id;
				e["type"] = unit.type;
				e["gLv"] = (int)unit.gLv;
				e["gExp"] = (int)unit.gExp;
				d.Add(e);
			}
			break;
		case KEY_UPGRADE:
			d.SetJsonType(JsonType.Object);
			foreach (KeyValuePair<string, UpgradeUserData> pair in m_upgrades) {
				d[pair.Key] = (int)pair.Value.lv;
			}
			break;
		}
		return d;
	}

	/// <summary>
	/// Fills one part from its stored JSON; _d is null when the part was never saved.
	/// </summary>
	void read_part(string _key, JsonData _d)
	{
		switch (_key) {
		case KEY_BASE:
			// Unsaved values are the ones Globals holds.
			Globals g = Globals.instance();
			BaseData b = m_baseData;
			b.gem = get_int(_d, "gem", g.curGems);
			b.gold = get_int(_d, "gold", g.curGold);
			b.star = get_int(_d, "star", g.curStar);
			b.trophy = get_int(_d, "trophy", g.curTrophy);
			b.trophyOpen = get_int(_d, "trophyOpen", g.curTrophyOpenCount);
			b.soundOn = null != _d && _d.ContainsKey("soundOn") ? (bool)_d["soundOn"] : g.soundOn;
			b.musicOn = null != _d && _d.ContainsKey("musicOn") ? (bool)_d["musicOn"] : g.musicOn;
			b.tutorialStep = get_int(_d, "tutorialStep", g.tutorialStep);
			b.firstHero = get_int(_d, "firstHero", g.firstHeroIndex);
			b.secondHero = get_int(_d, "secondHero", g.secondHeroIndex);
			b.firstPet = get_int(_d, "firstPet", g.firstPetIndex);
			b.firstMercenary = get_int(_d, "firstMercenary", g.firstMercenaryIndex);
			b.firstHon = get_int(_d, "firstHon", g.firstHonIndex);
			b.secondHon = get_int(_d, "secondHon", g.secondHonIndex);
			b.thirdHon = get_int(_d, "thirdHon", g.thirdHonIndex);
			b.first7 = get_int(_d, "first7", 0);
			b.first7Time = get_int(_d, "first7Time", 0);
			b.dailyTime = get_int(_d, "dailyTime", 0);
			break;
		case KEY_SECURE:
			if (null != _d && _d.ContainsKey("name")) {
				m_secureData.name = (string)_d["name"];
			} else {
				// A new player gets an ID once; it is kept from then on.
				m_secureData.name = System.Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
				write_part(KEY_SECURE);
			}
			break;
		case KEY_ITEM:
		case KEY_INGAME:
			for (int i = 0; null != _d && i < _d.Count; ++i) {
				m_userData.m_listItem.Add(new ItemUserData((int)_d[i]["id"], (string)_d[i]["type"], (int)_d[i]["cnt"], 0));
			}
			break;
		case KEY_STAGE:
			for (int i = 0; null != _d && i < _d.Count; ++i) {
				_DataIC stage = new _DataIC();
				stage.id = (int)_d[i]["id"];
				stage.cnt = (int)_d[i]["cnt"];
				m_userData.m_listClearedStage.Add(stage);
			}
			break;
		case KEY_SEURE:
		case KEY_COUPON:
			if (null == _d) break;
			Dictionary<string, ObscuredString> store = (_key == KEY_SEURE ? m_userData.m_seure : m_userData.m_coupon);
			foreach (string k in _d.Keys) {
				store[k] = (string)_d[k];
			}
			break;
		case KEY_UNIT:
			if (null == _d) {
				// No units saved yet: the player owns what the slot defaults name, heroes at level
				// 0 and the others at 1.
				BaseData bd = m_baseData;
				if (0 < (int)bd.firstHero) m_userData.add_unit(new UnitUserData((int)bd.firstHero, "Hero", 0, 0));
				if (0 < (int)bd.firstPet) m_userData.add_unit(new UnitUserData((int)bd.firstPet, "Pet", 0, 1));
				if (0 < (int)bd.firstMercenary) m_userData.add_unit(new UnitUserData((int)bd.firstMercenary, "Mercenary", 0, 1));
				if (0 < (int)bd.firstHon) m_userData.add_unit(new UnitUserData((int)bd.firstHon, "Hon", 0, 1));
				break;
			}
			for (int i = 0; i < _d.Count; ++i) {
				m_userData.m_listUnit.Add(new UnitUserData((int)_d[i]["id"], (string)_d[i]["type"], (int)_d[i]["gExp"], (int)_d[i]["gLv"]));
			}
			m_userData.m_dirty5 = false;
			break;
		case KEY_UPGRADE:
			if (null == _d) break;
			foreach (string k in _d.Keys) {
				UpgradeUserData data = new UpgradeUserData();
				data.lv = (int)_d[k];
				m_upgrades[k] = data;
			}
			break;
		}
	}

	static int get_int(JsonData _d, string _name, int _default)
	{
		return null != _d && _d.ContainsKey(_name) ? (int)_d[_name] : _default;
	}
	#endregion
}
