/*
 * Shows two reward tracks after the popup is enabled: a first-seven-day track and a 30-slot daily
 * track. Before either is shown, the current date is fetched from a server. co_enable reads saved
 * progress from DataManager, works out day counts and reset state, and writes back any corrected
 * values. It then calls the refresh methods, which rebuild each slot's icon, text and button
 * listener. The button handlers grant items through DataManager, save progress, show a
 * popupItemInfo popup and redraw. Dates are compared as yyyyMMdd integers, so a later day always
 * compares greater.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

public class PopupDailyReward : PopupBase
{
	public GameObject m_root;

	public Toggle m_tgFirst7;
	public Toggle m_tgDialy;
	public Transform m_first7DaysItems;

	/// <summary>
	/// Number of first-seven-day rewards already claimed, loaded from m_baseData.first7; it is also
	/// the index of the next slot to claim.
	/// </summary>
	private ObscuredInt m_first7DaysRewardCount = 0;
	/// <summary>
	/// yyyyMMdd of the day of the last first-seven-day claim; a new claim is accepted only while
	/// this is earlier than m_curTimeS.
	/// </summary>
	private ObscuredInt m_first7DaysTimeS = 0;

	/// <summary>
	/// Set once per opening by co_enable; every handler and refresh compares against it rather than
	/// reading the clock again.
	/// </summary>
	private System.DateTime m_curTime;
	private ObscuredInt m_curTimeS = 0;

	//일일
	public Transform m_dailyRewradItems;
	public Transform m_dailyCRewradItems;

	/// <summary>
	/// Whole days elapsed since m_dailyTime, or -1 before that day; slots 0 through this value are
	/// open for claiming.
	/// </summary>
	private ObscuredInt m_dailyRewardCount = 0;
	/// <summary>
	/// Consecutive-claim streak count, stored as the daily_c string entry.
	/// </summary>
	private ObscuredInt m_dailyCRewardCount = 0;
	private System.DateTime m_dailyTime;
	private System.DateTime m_dailyCTime;
	/// <summary>
	/// yyyyMMdd of the day the next streak claim is due: m_dailyCTime plus 1 + m_dailyCRewardCount
	/// days.
	/// </summary>
	private ObscuredInt m_dailyCTimeNextS = 0;
	public GameObject m_spineFinger;
	public GameObject m_spineFinger7;

	/// <summary>
	/// Stays 0 until the first co_enable completes, so the starting tab is picked only on the first
	/// opening.
	/// </summary>
	private int m_first = 0;

	void Start()
	{

	}

	/// <summary>
	/// Runs on every activation, so dates and progress are re-evaluated each time the popup opens.
	/// </summary>
	private void OnEnable()
	{
		StartCoroutine(co_enable());
	}

	IEnumerator co_enable()
	{
		// Content stays hidden while the time request is in flight, so slots built from old state
		// are not shown.
		m_root.SetActive(false);

		string url = "http://www.dallarel.kr/HDKing/gettime.php";

		UnityWebRequest request = UnityWebRequest.Get(url);
		yield return request.Send();
		string serverTime = string.Empty;
		// On a network error the device UTC time, formatted the same way, is used so the popup
		// still opens.
		if (request.isError)
		{
			Debug.Log(request.error);
			serverTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
		}
		else
		{
			serverTime = request.downloadHandler.text;
		}
		request.Dispose();

		// Preset before TryParse; a reply that fails to parse falls back to device UTC time.
		m_curTime = System.DateTime.UtcNow;
		if (!System.DateTime.TryParse(serverTime, out m_curTime))
		{
			m_curTime = System.DateTime.UtcNow;
		}

		// Today and tomorrow as yyyyMMdd integers; tomorrow is needed for the streak check below.
		m_curTimeS = int.Parse(m_curTime.ToString("yyyyMMdd"));
		var nextTime = m_curTime.AddDays(1);
		ObscuredInt nextTimeS = int.Parse(nextTime.ToString("yyyyMMdd"));

		m_first7DaysRewardCount = DataManager.instance().m_baseData.first7;
		m_first7DaysTimeS = DataManager.instance().m_baseData.first7Time;

		// Zero means nothing claimed yet; setting it to yesterday makes it earlier than today, so
		// slot 0 becomes claimable at once.
		if (m_first7DaysTimeS == 0)
		{
			var temp = m_curTime.AddDays(-1);
			m_first7DaysTimeS = int.Parse(temp.ToString("yyyyMMdd"));
		}

		//일일보상
		bool resetDaily = true;
		// resetDaily stays true only when all 30 daily_reward_ entries exist and are non-zero; a
		// missing key counts as "0".
		for (int i = 0; i < 30; ++i)
		{
			string data = "0";
			if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
				data = DataManager.instance().m_userData.m_seure["daily_reward_" + i];

			if (data == "0")
			{
				resetDaily = false;
				break;
			}
		}

		string strDailyTime = string.Empty;
		if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_time"))
			strDailyTime = DataManager.instance().m_userData.m_seure["daily_time"];

		// With no saved daily_time, the start date comes from m_baseData.dailyTime, or today when
		// that is zero, and is saved immediately.
		if (strDailyTime == string.Empty)
		{
			if (DataManager.instance().m_baseData.dailyTime == 0)
			{
				strDailyTime = m_curTime.ToString("yyyyMMdd");
			}
			else
			{
				strDailyTime = DataManager.instance().m_baseData.dailyTime.ToString();
			}
			DataManager.instance().m_userData.m_seure["daily_time"] = strDailyTime; 
			DataManager.instance().save_etc_data3(true);
		}

		//daily_time
		m_dailyTime = new System.DateTime(int.Parse(strDailyTime.Substring(0, 4)), int.Parse(strDailyTime.Substring(4, 2)), int.Parse(strDailyTime.Substring(6)));
		// daily_time is parsed as yyyyMMdd into a midnight DateTime. TotalDays is truncated to an
		// int: a start three days ago at midnight, read in the afternoon, gives 3.x and so 3,
		// opening slots 0 to 3.
		var diffTime = m_curTime - m_dailyTime;

		if (diffTime < System.TimeSpan.Zero)
		{
			// A start date still in the future keeps every slot closed.
			m_dailyRewardCount = -1;
		}
		else
		{
			m_dailyRewardCount = (int)diffTime.TotalDays;
		}

		// Once all 30 slots are claimed, the track restarts tomorrow. Every entry is zeroed,
		// daily_time moves one day ahead, and -1 keeps today closed.
		if (resetDaily)
		{
			m_dailyTime = m_curTime.AddDays(1);
			m_dailyRewardCount = -1;

			for (int i = 0; i < 30; ++i)
				DataManager.instance().m_userData.m_seure["daily_reward_" + i] = "0";

			DataManager.instance().m_userData.m_seure["daily_time"] = m_dailyTime.ToString("yyyyMMdd");

			DataManager.instance().save_etc_data3(true);
		}


		strDailyTime = "0";
		if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_c"))
			strDailyTime = DataManager.instance().m_userData.m_seure["daily_c"];
		// Streak count, defaulting to 0 when no daily_c entry exists.
		m_dailyCRewardCount = int.Parse(strDailyTime);

		strDailyTime = "0";
		if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_c_time"))
			strDailyTime = DataManager.instance().m_userData.m_seure["daily_c_time"];
		ObscuredInt tempTime = int.Parse(strDailyTime);

		// Zero means no streak record; it is set to yesterday and saved, so the first streak claim
		// falls due today.
		if (tempTime == 0)
		{
			tempTime = int.Parse(m_curTime.AddDays(-1).ToString("yyyyMMdd"));

			DataManager.instance().m_userData.m_seure["daily_c_time"] = tempTime.ToString();
			DataManager.instance().m_userData.m_seure["daily_c"] = m_dailyCRewardCount.ToString();
			DataManager.instance().save_etc_data3(true);
		}

		strDailyTime = tempTime.ToString();
		m_dailyCTime = new System.DateTime(int.Parse(strDailyTime.Substring(0, 4)), int.Parse(strDailyTime.Substring(4, 2)), int.Parse(strDailyTime.Substring(6)));
		// Next due day = base day + 1 + claims; a base of yesterday with 0 claims gives today, and
		// with 1 claim gives tomorrow.
		nextTime = m_dailyCTime.AddDays(1 + m_dailyCRewardCount);

		m_dailyCTimeNextS = int.Parse(nextTime.ToString("yyyyMMdd"));
		// The streak survives only if the due day is today or tomorrow; tomorrow means today's
		// claim is already made. Any other day means a day was missed, so the streak restarts with
		// yesterday as the base and slot 0 due today.
		if (m_dailyCTimeNextS != m_curTimeS && m_dailyCTimeNextS != nextTimeS)
		{
			m_dailyCRewardCount = 0;
			m_dailyCTime = m_curTime.AddDays(-1);
			tempTime = int.Parse(m_dailyCTime.ToString("yyyyMMdd"));

			DataManager.instance().m_userData.m_seure["daily_c_time"] = tempTime.ToString();
			DataManager.instance().m_userData.m_seure["daily_c"] = m_dailyCRewardCount.ToString();
			DataManager.instance().save_etc_data3(true);

			nextTime = m_dailyCTime.AddDays(1);
			m_dailyCTimeNextS = int.Parse(nextTime.ToString("yyyyMMdd"));
		}

		// Lists are built only after all state above has settled.
		m_root.SetActive(true);
		refresh_first7_list();
		refresh_daily_list();

		// On the first opening, the seven-day tab is selected while fewer than 7 of its rewards
		// are claimed; otherwise the daily tab is.
		if (m_first == 0)
		{
			m_first = 1;
			if (m_first7DaysRewardCount < 7)
				m_tgFirst7.isOn = true;
			else
				m_tgDialy.isOn = true;
		}
	}
	
	public void update_ui(int index)
	{
		// Index 1 forwards to the first-seven-day opener on Globals; any other value goes to the
		// daily opener.
		if (index == 1)
			Globals.instance().on_open_first7();
		else
			Globals.instance().on_open_daily();

	}

	//7딜에 보상 받기 클릭
	public void on_btn_get_first7_reward(ObscuredInt _index)
	{
		// Only the next unclaimed slot is accepted; any other index is ignored.
		if (m_first7DaysRewardCount != _index)
			return;

		m_first7DaysRewardCount = m_first7DaysRewardCount + 1;
		// Allows one claim per day: only when the last claim date is before today are the new
		// count and today's date saved through save_user_data1.
		if (m_first7DaysTimeS < m_curTimeS)
		{
			DataManager.instance().m_baseData.first7Time = m_curTimeS;
			DataManager.instance().m_baseData.first7 = m_first7DaysRewardCount;
			DataManager.instance().save_user_data1(true);
			m_first7DaysTimeS = m_curTimeS;
		}
		else 
			return;

		// Reward entry count-1 after the increment, which is the slot just claimed.
		_ItemInfo gItem = ItemInfoLoader.instance().m_items["Gacha7"][m_first7DaysRewardCount - 1];
		var items = gItem.get_reward();

		DataManager.instance().m_userData.add_item(items);
		DataManager.instance().save_etc();

		// Each reward is formatted with ui_reward_desc and joined with ",\n", with none after the
		// last. The joined text is then wrapped in ui_first7day_received.
		string title = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), gItem.id);
		string desc = string.Empty;
		for (int i = 0; i < items.Count; ++i)
		{
			int cnt = (int)items[i].cnt;
			string name = LocalTextLoader.instance().get_item_name(items[i].id.ToString(), items[i].type);

			if (i == items.Count - 1)
										desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt);
			else
				desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt) + ",\n";
		}

		desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);
		//성공팝업
		PopupManager.instance().on_add_popup("popupItemInfo");
		// set_key targets curPopup right after on_add_popup, so it configures the popup just
		// added.
		PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, gItem.strPicFile, null, false);

		refresh_first7_list();
	}

	public void on_btn_get_daily_reward(ObscuredInt _index)
	{
		// Slots beyond the days elapsed are ignored; slots up to m_dailyRewardCount may be claimed
		// in any order.
		if (m_dailyRewardCount < _index)
			return;

		// Stores index+1 so a claimed slot never holds "0", the value meaning unclaimed; slot 0
		// stores "1".
		DataManager.instance().m_userData.m_seure["daily_reward_" + _index] = (_index + 1).ToString();
		DataManager.instance().save_etc_data3(true);


		//리셋체크
		bool resetDaily = true;
		// Same all-claimed check as in co_enable, repeated because this claim may have filled the
		// last slot.
		for (int i = 0; i < 30; ++i)
		{
			string data = "0";
			if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
				data = DataManager.instance().m_userData.m_seure["daily_reward_" + i];

			if (data == "0")
			{
				resetDaily = false;
				break;
			}
		}
		if (resetDaily)
		{
			m_dailyTime = m_curTime.AddDays(1);
			m_dailyRewardCount = -1;

			for (int i = 0; i < 30; ++i)
				DataManager.instance().m_userData.m_seure["daily_reward_" + i] = "0";

			DataManager.instance().m_userData.m_seure["daily_time"] = m_dailyTime.ToString("yyyyMMdd");

			DataManager.instance().save_etc_data3(true);
		}

		// The GachaDaily entry is picked by the slot index itself.
		_ItemInfo gItem = ItemInfoLoader.instance().m_items["GachaDaily"][_index];
		var items = gItem.get_reward();

		DataManager.instance().m_userData.add_item(items);
		DataManager.instance().save_etc();

		string title = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), gItem.id);
		string desc = string.Empty;
		for (int i = 0; i < items.Count; ++i)
		{
			int cnt = (int)items[i].cnt;
			string name = LocalTextLoader.instance().get_item_name(items[i].id.ToString(), items[i].type);

			if (i == items.Count - 1)
				desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt);
			else
				desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt) + ",\n";
		}

		desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);
		//성공팝업
		PopupManager.instance().on_add_popup("popupItemInfo");
		PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, gItem.strPicFile, null, false);

		refresh_daily_list();
	}

	public void on_btn_get_daily_c_reward(ObscuredInt _index)
	{
		// A streak claim needs the next streak slot and a due day of today; the saved count and
		// the next due day then advance by one.
		if (m_dailyCRewardCount != _index)
			return;

		m_dailyCRewardCount = m_dailyCRewardCount + 1;
		if (m_dailyCTimeNextS == m_curTimeS)
		{
			DataManager.instance().m_userData.m_seure["daily_c"] = m_dailyCRewardCount.ToString();
			DataManager.instance().save_etc_data3(true);

			var nextTime = m_dailyCTime.AddDays(1 + m_dailyCRewardCount);
			m_dailyCTimeNextS = int.Parse(nextTime.ToString("yyyyMMdd"));
		}
		else
			return;

		// Reward for the slot just claimed, count-1 after the increment.
		_ItemInfo gItem = ItemInfoLoader.instance().m_items["GachaDaily"][m_dailyCRewardCount - 1];
		var items = gItem.get_reward();

		DataManager.instance().m_userData.add_item(items);
		DataManager.instance().save_etc();

		string title = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), gItem.id);
		string desc = string.Empty;
		for (int i = 0; i < items.Count; ++i)
		{
			int cnt = (int)items[i].cnt;
			string name = LocalTextLoader.instance().get_item_name(items[i].id.ToString(), items[i].type);

			if (i == items.Count - 1)
				desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt);
			else
				desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt) + ",\n";
		}

		desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);
		//성공팝업
		PopupManager.instance().on_add_popup("popupItemInfo");
		PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, gItem.strPicFile, null, false);

		refresh_daily_list();
	}

	/// <summary>
	/// Rebuilds each Gacha7 slot from the child of m_first7DaysItems at the same index, so child i
	/// must match entry i. Entries with id 0, or children without Menu7DaysItem, are skipped.
	/// </summary>
	void refresh_first7_list()
	{
		m_spineFinger7.SetActive(false);

		var trfItems = m_first7DaysItems;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["Gacha7"].Count; ++i)
		{
			var data = ItemInfoLoader.instance().m_items["Gacha7"][i];
			if (data.id == 0)
				continue;

			var item = trfItems.GetChild(i).GetComponent<Menu7DaysItem>();
			if (null == item)
				continue;

			// The icon is looked up under /03_Item/ first, then under /Picture/ if that returns
			// nothing.
			item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", data.strPicFile, "/03_Item/");

			if (item.m_icon.texture == null)
				item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", data.strPicFile, "/Picture/");

			item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), data.id);

			// The description shows the first reward's count, or 1 when the entry has no rewards.
			int cnt = 1;
			var items = data.get_reward();
			if (items.Count > 0)
				cnt = (int)items[0].cnt;

			item.m_desc.text = string.Format(LocalTextLoader.instance().get_string("Gacha7" + data.id + ".desc"), cnt);

			//아이템 선택
			Button button = item.m_icon.transform.parent.GetComponent<Button>();
			if (button)
			{
				// Listeners are cleared and the button disabled on every refresh, so repeated
				// refreshes don't stack handlers; only the claimable slot is re-enabled below.
				button.onClick.RemoveAllListeners();
				button.interactable = false;
			}

			// After a claim today, the slot just claimed (count-1) stays selected. If the last
			// claim was before today, slot count is selectable instead.
			item.m_select.SetActive(false);

			//지금받으라 처리
			if (m_first7DaysTimeS == m_curTimeS)
			{
				if ((m_first7DaysRewardCount - 1) == i)
				{
					item.m_select.SetActive(true);
					if (button)
					{
						button.interactable = true;
						int index = i;
						button.onClick.AddListener(() => on_btn_get_first7_reward(index));
					}
				}
			}
			else if (m_first7DaysTimeS < m_curTimeS)
			{
				if (m_first7DaysRewardCount == i)
				{
					item.m_select.SetActive(true);
					if (button)
					{
						button.interactable = true;
						int index = i;
						button.onClick.AddListener(() => on_btn_get_first7_reward(index));
					}
				}
			}


			// Slots below the count get cover and check mark as claimed. The finger pointer moves
			// to slot count only when that slot is claimable today and the list is active.
			if (m_first7DaysRewardCount == i)
			{
				if (m_first7DaysTimeS < m_curTimeS)
				{
					item.m_cover.SetActive(false);
					item.m_check.SetActive(false);
					if (m_first7DaysItems.gameObject.activeSelf)
					{
						m_spineFinger7.transform.position = item.m_icon.transform.position;
						m_spineFinger7.SetActive(true);
					}
				}
				else
				{
					item.m_cover.SetActive(false);
					item.m_check.SetActive(false);
				}

			}
			else if (i < m_first7DaysRewardCount)
			{
				item.m_cover.SetActive(true);
				item.m_check.SetActive(true);
			}
			else
			{
				item.m_cover.SetActive(false);
				item.m_check.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Rebuilds the 30-slot track. Open slots whose daily_reward_ entry is "0" are selectable at
	/// full opacity, open claimed slots get a check at half opacity, and future slots show full
	/// opacity without a check.
	/// </summary>
	void refresh_daily_list()
	{
		m_spineFinger.SetActive(false);
		var trfItems = m_dailyRewradItems;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["GachaDaily"].Count; ++i)
		{
			var data = ItemInfoLoader.instance().m_items["GachaDaily"][i];
			if (data.id == 0)
				continue;

			var item = trfItems.GetChild(i).GetComponent<MenuDailyReward>();
			if (null == item)
				continue;

			item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", data.strPicFile, "/03_Item/");

			if (item.m_icon.texture == null)
				item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", data.strPicFile, "/Picture/");

			var items = data.get_reward();

			item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_daily_reward_name"), data.id);

			// Shows the first reward's count as "x" followed by the number.
			item.m_count.text = "x" + items[0].cnt;

			//아이템 선택
			Button button = item.m_icon.transform.parent.GetComponent<Button>();
			if (button)
			{
				button.onClick.RemoveAllListeners();
				button.interactable = false;
			}

			item.m_select.SetActive(false);
			item.m_get.SetActive(false);

			item.m_icon.color = new Color(1, 1, 1, 0.5f);
			if (i <= m_dailyRewardCount)
			{
				string resultString = "0";
				if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
					resultString = DataManager.instance().m_userData.m_seure["daily_reward_" + i];

				if (resultString == "0")
				{
					item.m_select.SetActive(true);
					item.m_get.SetActive(true);
					if (button)
					{
						button.interactable = true;
						int index = i;
						button.onClick.AddListener(() => on_btn_get_daily_reward(index));
					}

					item.m_check.SetActive(false);
					item.m_icon.color = Color.white;
				}
				else
				{
					item.m_check.SetActive(true);
				}
			}
			else
			{
				item.m_check.SetActive(false);
				item.m_icon.color = Color.white;
			}

		}
	}

	/// <summary>
	/// Draws the streak track under m_dailyCRewradItems. When the due day is today, slot
	/// m_dailyCRewardCount is selectable and gets the finger; when it is later, slot count-1 stays
	/// selected. Slots below the count are checked.
	/// </summary>
	void refresh_daily_c_list()
	{
		m_spineFinger.SetActive(false);
		var trfItems = m_dailyCRewradItems;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["GachaDaily"].Count; ++i)
		{
			var data = ItemInfoLoader.instance().m_items["GachaDaily"][i];
			if (data.id == 0)
				continue;

			var item = trfItems.GetChild(i).GetComponent<MenuDailyReward>();
			if (null == item)
				continue;

			item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", data.strPicFile, "/03_Item/");

			if (item.m_icon.texture == null)
				item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", data.strPicFile, "/Picture/");

			var items = data.get_reward();

			item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_daily_reward_name"), data.id);

			item.m_count.text = "x" + items[0].cnt;

			//아이템 선택
			Button button = item.m_icon.transform.parent.GetComponent<Button>();
			if (button)
			{
				button.onClick.RemoveAllListeners();
				button.interactable = false;
			}

			item.m_select.SetActive(false);
			item.m_get.SetActive(false);

			if (m_dailyCTimeNextS == m_curTimeS)
			{
				//오늘
				if (m_dailyCRewardCount == i)
				{
					item.m_select.SetActive(true);
					item.m_get.SetActive(true);
					if (button)
					{
						button.interactable = true;
						int index = i;
						button.onClick.AddListener(() => on_btn_get_daily_reward(index));
					}
				}
			}
			else if (m_dailyCTimeNextS > m_curTimeS)
			{
				//받을 수 있는 거
				if (m_dailyCRewardCount - 1 == i)
				{
					item.m_select.SetActive(true);
					item.m_get.SetActive(true);
					if (button)
					{
						button.interactable = true;
						int index = i;
						button.onClick.AddListener(() => on_btn_get_daily_reward(index));
					}
				}
			}

			// Half opacity is the default; only the current or future slots are reset to white
			// below.
			item.m_icon.color = new Color(1, 1, 1, 0.5f);
			if (m_dailyCRewardCount == i)
			{
				if (m_dailyCTimeNextS == m_curTimeS)
				{
					item.m_icon.color = Color.white;
					item.m_check.SetActive(false);
					if (m_dailyCRewradItems.gameObject.activeSelf)
					{
						m_spineFinger.transform.position = item.m_icon.transform.position;
						m_spineFinger.SetActive(true);
					}
				}
				else
				{
					item.m_check.SetActive(false);
					item.m_icon.color = Color.white;
				}
			}
			else if (i < m_dailyCRewardCount)
			{
				item.m_check.SetActive(true);
			}
			else
			{
				item.m_check.SetActive(false);
				item.m_icon.color = Color.white;
			}

		}
	}
}
