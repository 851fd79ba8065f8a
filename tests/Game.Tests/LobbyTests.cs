/*
 * Drives the lobby's start-up, daily rewards, options, trophy chest, free chest and back key the
 * way a player would, by stepping the engine host frame by frame, calling popup handlers or
 * tapping buttons, and then checking Globals, DataManager and the strings stored in ObscuredPrefs.
 * The constructor snapshots every save part and hooks the log, so any line that starts with
 * "Error" fails the test. Dispose puts the data back: it unhooks the log, swaps to an empty scene,
 * writes the snapshot back and reloads it. DataManager, Globals, PopupManager and the purchase
 * manager are shared singletons, so anything a test changes and this restore does not cover
 * carries over into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The lobby: lobby start, daily rewards, options, trophy and free chests, back key, through the
// lobby scene list of the example and the popups' own handlers.
public class LobbyTests : IDisposable
{
	// DataManager's save parts: put back after each test, with the data loaded again from them.
	static readonly string[] s_parts = { "user_data1", "secure_data", "etc", "etc_data1", "etc_data2", "etc_data3", "etc_data4", "etc_data5", "etc_data6" };
	/// <summary>
	/// Maps each save part key to the string it held at construction; Dispose writes every entry
	/// back unchanged.
	/// </summary>
	readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();
	/// <summary>
	/// Collects log lines starting with "Error" from hook-up until the test ends; every test
	/// finishes by asserting this list is empty.
	/// </summary>
	readonly List<string> m_errors = new List<string>();

	public LobbyTests()
	{
		// Scenes are loaded by name below, so they must be registered before any LoadScene call.
		SceneBuilder.RegisterAll();
		// Stored with the values Globals holds, which a never-saved part would take on reload.
		DataManager.instance().save_user_data1();
		// A part that was never stored reads back as the empty default, and that empty value is
		// what Dispose writes back.
		foreach (string key in s_parts)
			m_saved[key] = ObscuredPrefs.GetString(key, string.Empty);
		// The text table is a hidden resource: its loader logs its one failure on first use, before the jobs.
		LocalTextLoader.instance();
		// Hooked only after the text loader has run, so the failure it logs on first use is not
		// counted as an error.
		EngineHost.log += OnLog;
	}

	/// <summary>
	/// Only the start of the line is compared, case-sensitively; any other severity or wording
	/// passes through.
	/// </summary>
	void OnLog(string line)
	{
		if (line.StartsWith("Error"))
			m_errors.Add(line);
	}

	public void Dispose()
	{
		// Unhooked first, so nothing logged while the scene switches and the data is restored
		// lands in this instance's list.
		EngineHost.log -= OnLog;
		// Registering and loading an empty scene unloads the lobby; the single Step lets the
		// switch take effect before the saved parts are written back.
		EngineHost.RegisterScene("LobbyTestsEmpty", () => { });
		SceneManager.LoadScene("LobbyTestsEmpty");
		EngineHost.Step();
		foreach (KeyValuePair<string, string> part in m_saved)
			ObscuredPrefs.SetString(part.Key, part.Value);
		// Re-reads the restored strings into the in-memory data, so Globals and DataManager match
		// the snapshot again.
		DataManager.instance().load_data();
		// The update check sets this static flag when it reaches its server; it is cleared so
		// later tests start with no network.
		PopupUpdateApp.m_network = false;
	}

	/// <summary>
	/// Loads the lobby and runs one simulated second so its start-up work finishes, then returns
	/// the scene singleton for the test to inspect.
	/// </summary>
	static SceneLobby Lobby()
	{
		SceneManager.LoadScene(LobbyScene.NAME);
		EngineHost.Run(1f);
		return SceneLobby.instance();
	}

	// A session's first lobby visit makes the purchase manager: one left by an earlier test is dropped.
	static void DropIapManager()
	{
		// Destroy takes effect only at the end of a frame, which is why the Step below follows it.
		GameObject old = GameObject.Find("IapManager");
		if (old)
			UnityEngine.Object.Destroy(old);
		EngineHost.Step();
		// Clears the private static instance by reflection, so the next lobby visit builds a fresh
		// manager instead of reusing the one being destroyed.
		typeof(IapManager).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		((List<StaticObject>)typeof(StaticObject).GetField("s_listStaticObject", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).RemoveAll(o => !o);
	}

	/// <summary>
	/// Behaves like a real click: a disabled or inactive button is silently ignored, so a tap on a
	/// locked button is expected to change nothing.
	/// </summary>
	static void Tap(Button button)
	{
		if (button.interactable && button.isActiveAndEnabled)
			button.onClick.Invoke();
	}

	/// <summary>
	/// Returns the stored string of one save part, or empty when it was never stored; tests search
	/// it for a field to prove the change was persisted.
	/// </summary>
	static string Saved(string part)
	{
		return ObscuredPrefs.GetString(part, string.Empty);
	}

	/// <summary>
	/// Gives the UTC date shifted by addDays as eight digits, year then month then day; this is the
	/// same form the game keeps in daily_time and, parsed as an int, in first7Time.
	/// </summary>
	static string Today(int addDays = 0)
	{
		return DateTime.UtcNow.AddDays(addDays).ToString("yyyyMMdd");
	}

	[Fact]
	public void Lobby_start_grants_the_milestone_mercenaries_once_and_saves_them()
	{
		DataManager dm = DataManager.instance();
		// Starts from the saved state so the in-memory data matches ObscuredPrefs before the stage
		// and unit lists are edited.
		dm.load_data();
		List<_DataIC> stages = dm.m_userData.m_listClearedStage;
		stages.Clear();
		// Clears stages 1 to 25, with 3 stars on stages 10 and 20 and none on the others; the
		// assertions that follow expect mercenaries 2 and 3 to be granted and 4 not.
		for (int id = 1; id <= 25; ++id)
			stages.Add(new _DataIC { id = id, cnt = id == 10 || id == 20 ? 3 : 0 });
		// Mercenaries with id 2 and up are removed, so any of them found afterwards must have come
		// from the lobby start.
		dm.m_userData.m_listUnit.RemoveAll(u => u.type == "Mercenary" && u.id >= 2);
		// Only the first visit of a session grants, so the purchase manager is dropped here to
		// make this visit count as the first.
		DropIapManager();
		List<string> log = new List<string>();
		EngineHost.log += log.Add;

		SceneLobby lobby = Lobby();
		EngineHost.log -= log.Add;
		// This line is logged while the freshly built purchase manager starts up, which shows the
		// first-visit path really ran.
		Assert.Contains(log, l => l.StartsWith("Restore: the store answered"));
		Assert.Equal(1, (int)dm.get_unit_user_data(2, "Mercenary").gLv);
		Assert.Equal(1, (int)dm.get_unit_user_data(3, "Mercenary").gLv);
		Assert.Null(dm.get_unit_user_data(4, "Mercenary"));
		// Both timers exist (Unity objects test true while alive) and are separate objects, so
		// each chest counts down on its own.
		Assert.True(lobby.m_freeChestTime && lobby.m_freeBombTime && lobby.m_freeChestTime != lobby.m_freeBombTime);

		// A second visit in the same session grants nothing.
		dm.m_userData.m_listUnit.RemoveAll(u => u.type == "Mercenary" && u.id == 2);
		Lobby();
		Assert.Null(dm.get_unit_user_data(2, "Mercenary"));

		// Reloading from the stored strings brings back mercenaries 2 and 3, which proves the
		// first visit saved them.
		dm.load_data();
		Assert.NotNull(dm.get_unit_user_data(2, "Mercenary"));
		Assert.NotNull(dm.get_unit_user_data(3, "Mercenary"));
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Daily_rewards_first_week_in_order_once_a_day_and_calendar_days_once()
	{
		DataManager dm = DataManager.instance();
		// Zero progress and zero last-claim date make day 1 of the first week the only one that
		// can be claimed.
		dm.m_baseData.first7 = 0;
		dm.m_baseData.first7Time = 0;
		// Drops all 30 calendar claims; together with an anchor two days back, calendar days 1 to
		// 3 (indexes 0 to 2) are open.
		for (int i = 0; i < 30; ++i)
			dm.m_userData.m_seure.Remove("daily_reward_" + i);
		dm.m_userData.m_seure["daily_time"] = Today(-2);
		Lobby();
		PopupManager pm = PopupManager.instance();
		pm.on_add_popup("popupDailyReward");
		PopupDailyReward popup = pm.curPopup.GetComponent<PopupDailyReward>();
		// RunUntil returns false on timeout, so the assert fails if the popup's root never turns
		// on within two simulated seconds.
		Assert.True(EngineHost.RunUntil(() => popup.m_root.activeSelf, 2f));

		// First week: day 1 only, then nothing more today; the server time fails and the device date is kept.
		Func<int, Button> first7 = i => popup.m_first7DaysItems.GetChild(i).GetComponent<Button>();
		int gold = Globals.instance().curGold;
		// Day 2 is tapped ahead of day 1 and must give nothing, because first-week days are
		// claimed in order.
		Tap(first7(1));
		Assert.Equal(gold, (int)Globals.instance().curGold);
		Tap(first7(0));
		Assert.Equal(gold + 1000, (int)Globals.instance().curGold);
		Assert.Equal("popupItemInfo", pm.curPopup.name);
		Assert.Equal(1, (int)dm.m_baseData.first7);
		Assert.Equal(Today(), dm.m_baseData.first7Time.ToString());
		Assert.Contains("\"first7\":1", Saved("user_data1"));
		Tap(first7(0));
		Tap(first7(1));
		// Calls the handler directly, which skips Tap's interactable check, to show the handler
		// itself refuses a second claim on the same day.
		popup.on_btn_get_first7_reward(1);
		Assert.Equal(gold + 1000, (int)Globals.instance().curGold);

		// The next day (the last claim dated yesterday) day 2 is given.
		dm.m_baseData.first7Time = int.Parse(Today(-1));
		// The popup is closed and reopened so it rebuilds its buttons from the new date.
		pm.on_close_all_popup();
		pm.on_add_popup("popupDailyReward");
		Assert.True(EngineHost.RunUntil(() => popup.m_root.activeSelf, 2f));
		int gems = Globals.instance().curGems;
		Tap(first7(1));
		Assert.Equal(gems + 30, (int)Globals.instance().curGems);
		Assert.Equal(2, (int)dm.m_baseData.first7);

		// Calendar: the anchor was 2 days ago, so days 1-3 are open; each is claimed once.
		Func<int, Button> daily = i => popup.m_dailyRewradItems.GetChild(i).GetComponent<Button>();
		int food = (int)dm.m_userData.find_item(1, "Food", true).cnt;
		// Index 3 is day 4, one past the open range of 3, so it is locked; the direct call right
		// below must not record a claim either.
		Assert.False(daily(3).interactable);
		popup.on_btn_get_daily_reward(3);
		Assert.False(dm.m_userData.m_seure.ContainsKey("daily_reward_3"));
		Tap(daily(1));
		Assert.Equal(food + 2, (int)dm.m_userData.find_item(1, "Food", false).cnt);
		// A claim is stored as the day number, index plus 1, and a day left unclaimed is stored as
		// "0".
		Assert.Equal("2", (string)dm.m_userData.m_seure["daily_reward_1"]);
		Assert.Contains("daily_reward_1", Saved("etc_data3"));
		// A second tap on the same calendar day adds no more food.
		Tap(daily(1));
		Assert.Equal(food + 2, (int)dm.m_userData.find_item(1, "Food", false).cnt);
		Assert.True(popup.m_dailyRewradItems.GetChild(1).GetComponent<MenuDailyReward>().m_check.activeSelf);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Daily_calendar_starts_again_tomorrow_once_all_30_days_are_claimed()
	{
		DataManager dm = DataManager.instance();
		// Days 1 to 29 are marked claimed with their day numbers, and day 30 ("0") is left open.
		for (int i = 0; i < 29; ++i)
			dm.m_userData.m_seure["daily_reward_" + i] = (i + 1).ToString();
		dm.m_userData.m_seure["daily_reward_29"] = "0";
		// With the anchor 29 days back, today is day 30 (index 29), the last one on the calendar.
		dm.m_userData.m_seure["daily_time"] = Today(-29);
		Lobby();
		PopupManager.instance().on_add_popup("popupDailyReward");
		PopupDailyReward popup = PopupManager.instance().curPopup.GetComponent<PopupDailyReward>();
		Assert.True(EngineHost.RunUntil(() => popup.m_root.activeSelf, 2f));
		int gems = Globals.instance().curGems;

		Tap(popup.m_dailyRewradItems.GetChild(29).GetComponent<Button>());
		Assert.Equal(gems + 50, (int)Globals.instance().curGems);
		// Claiming the last day moves the anchor to tomorrow and clears every claim, so the new
		// calendar begins the next day with day 1 still locked today.
		Assert.Equal(Today(1), (string)dm.m_userData.m_seure["daily_time"]);
		Assert.Equal("0", (string)dm.m_userData.m_seure["daily_reward_0"]);
		Assert.False(popup.m_dailyRewradItems.GetChild(0).GetComponent<Button>().interactable);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Options_toggle_and_save_music_and_sound_show_help_and_gate_the_cloud_on_the_update_check()
	{
		SceneLobby lobby = Lobby();
		// Signs in to the cloud service so its buttons depend only on the update check.
		lobby.on_btn_gpgs();
		Assert.True(GpgsCloud.instance().Authenticated);
		PopupManager pm = PopupManager.instance();
		pm.on_add_popup("popupOption");
		PopupOption option = pm.curPopup.GetComponent<PopupOption>();
		// Half a simulated second is enough for the update check to fail, since there is no server
		// to answer it.
		EngineHost.Run(0.5f);

		// No network here: the update check fails, so the cloud buttons stay off and their tooltip explains.
		Assert.False(PopupUpdateApp.m_network);
		Assert.False(option.m_btnCloudSave.interactable || option.m_btnCloudLoad.interactable);
		Assert.True(option.m_btnCloudSave.transform.Find("Button_Tooltip").gameObject.activeSelf);
		// Passes the button's transform so the tooltip popup can be placed by it; it then becomes
		// the current popup and is closed again.
		option.on_btn_tooltip_cloud(option.m_btnCloudSave.transform);
		Assert.Equal("popupTooltip", pm.curPopup.name);
		pm.on_close_one_popup(false);

		bool music = Globals.instance().musicOn, sound = Globals.instance().soundOn;
		// The toggle is set first and then the handler is called with the same value, just as a
		// click would do.
		option.m_btnToggleMusic.isOn = !music;
		option.on_btn_toggle_music(!music);
		option.m_btnToggleSound.isOn = !sound;
		option.on_btn_toggle_sound(!sound);
		Assert.Equal(!music, Globals.instance().musicOn);
		Assert.Equal(!sound, Globals.instance().soundOn);
		// Reloading from storage shows the new settings were saved and not only held in Globals.
		DataManager.instance().load_data();
		Assert.Equal(!music, Globals.instance().musicOn);
		Assert.Equal(!sound, Globals.instance().soundOn);

		// The tips are the hidden text table's: the help page shows with no rows.
		option.on_btn_help();
		Assert.True(option.m_popupHelp.activeSelf);
		// No rows in the tip list means no tips were read from the text table.
		Assert.Equal(0, option.m_tipList.m_scrollContent.transform.childCount);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Options_cloud_save_then_load_when_the_update_check_reaches_its_server()
	{
		SceneLobby lobby = Lobby();
		lobby.on_btn_gpgs();
		string url;
		// The using block disposes the listener at the end, which makes the server loop's
		// GetContext throw and its task end.
		using (HttpListener server = VersionServer("1.0.0", out url))
		{
			// Points the update check at the local server, which answers with version "1.0.0".
			PopupUpdateApp.instance().m_url = url;
			PopupManager pm = PopupManager.instance();
			pm.on_add_popup("popupOption");
			PopupOption option = pm.curPopup.GetComponent<PopupOption>();
			Assert.True(EngineHost.RunUntil(() => PopupUpdateApp.m_network, 3f));
			// One more frame after the flag turns on lets the option popup update its cloud
			// buttons.
			EngineHost.Step();
			Assert.True(option.m_btnCloudSave.interactable && option.m_btnCloudLoad.interactable);
			Assert.False(option.m_btnCloudSave.transform.Find("Button_Tooltip").gameObject.activeSelf);

			// Saved values of two parts: gold, and the infinity record (etc_data4).
			DataManager dm = DataManager.instance();
			int gold = Globals.instance().curGold;
			dm.m_userData.m_coupon["infinity_wave"] = "12";
			// Stores the infinity record so that the cloud save includes etc_data4 with the value
			// 12.
			dm.save_etc_data4(true);
			Tap(option.m_btnCloudSave);
			// The cloud save first asks for confirmation in a popup named waringLoad; on_btn_ok
			// confirms it.
			Assert.Equal("waringLoad", pm.curPopup.name);
			PopupOkCancel.instance().on_btn_ok();
			Assert.True(EngineHost.RunUntil(() => pm.curPopup && pm.curPopup.name == "successSave", 3f));
			pm.on_close_one_popup(false);

			// Gold and the infinity record are changed locally after saving, so a good load must
			// bring back the saved gold and 12.
			Globals.instance().curGold = gold + 500;
			dm.m_userData.m_coupon["infinity_wave"] = "3";
			dm.save_etc_data4(true);
			Tap(option.m_btnCloudLoad);
			PopupOkCancel.instance().on_btn_ok();
			Assert.True(EngineHost.RunUntil(() => pm.curPopup && pm.curPopup.name == "successLoad", 3f));
			Assert.True(dm.isCloudSuccess);
			Assert.Equal(gold, (int)Globals.instance().curGold);
			Assert.Equal("12", (string)dm.m_userData.m_coupon["infinity_wave"]);
			Assert.True(option.m_btnCloudLoad.interactable);
			pm.on_close_one_popup(false);

			// A write or a read that fails once the save is open is no success: the save shows no message.
			string file = Path.Combine(Application.persistentDataPath, "savedgames", "save_data.bin");
			Tap(option.m_btnCloudSave);
			PopupOkCancel.instance().on_btn_ok();
			// Once the save has been confirmed, the file is replaced by a directory at the same
			// path, so writing it fails.
			File.Delete(file);
			Directory.CreateDirectory(file);
			// isSaveCloudData turns false when the save attempt ends, whether it worked or not;
			// one more Step lets the popups settle.
			Assert.True(EngineHost.RunUntil(() => !dm.isSaveCloudData, 3f));
			EngineHost.Step();
			Assert.False(dm.isCloudSuccess);
			Assert.Equal("popupOption", pm.curPopup.name);
			// The directory is removed so the load can start, and the file is deleted after
			// confirming so the read fails and failureLoad is shown.
			Directory.Delete(file);
			Tap(option.m_btnCloudLoad);
			PopupOkCancel.instance().on_btn_ok();
			File.Delete(file);
			Assert.True(EngineHost.RunUntil(() => pm.curPopup.name == "failureLoad", 3f));
			Assert.False(GpgsCloud.instance().m_isSuccess);

			// The save picker closed by the back key stays closed.
			List<string> log = new List<string>();
			Action<string> onLog = log.Add;
			EngineHost.log += onLog;
			GpgsCloud.instance().showUI();
			// The back key is pressed while the picker is open; three frames let any reopening
			// show up, and exactly one picker log line is expected.
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Step(3);
			EngineHost.log -= onLog;
			Assert.Single(log, l => l.StartsWith("Saved game picker"));
		}
		Assert.Empty(m_errors);
	}

	/// <summary>A local server answering every request with the given latest version.</summary>
	static HttpListener VersionServer(string version, out string url)
	{
		// Binding to port 0 makes the system pick a free port; it is read and released so the HTTP
		// listener can use it.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		HttpListener server = new HttpListener();
		url = "http://localhost:" + port + "/";
		server.Prefixes.Add(url);
		server.Start();
		// Serves on a background task, because GetContext blocks until a request arrives.
		Task.Run(() =>
		{
			// The body is encoded once and sent for every request, whatever its path or method.
			byte[] body = Encoding.UTF8.GetBytes(version);
			while (server.IsListening)
			{
				try
				{
					// Throws once the listener is stopped or closed; the catch then ends the loop
					// and the task.
					HttpListenerContext c = server.GetContext();
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
				catch (Exception) { return; }
			}
		});
		return server;
	}

	[Fact]
	public void Trophy_chest_opens_the_grade_of_the_open_count_grants_and_takes_5_trophies()
	{
		// Seven trophies is enough for one chest at five each; an open count of 3 picks the chest
		// whose index the assertion below checks.
		Globals.instance().curTrophy = 7;
		Globals.instance().curTrophyOpenCount = 3;
		SceneLobby lobby = Lobby();
		Assert.True(lobby.m_btnTrophy.interactable);
		int gold = Globals.instance().curGold;

		// The chest popup becomes the current popup; the box button turns on after its intro
		// plays, which RunUntil waits for.
		lobby.on_btn_trophy_chest();
		PopupOpenChest chest = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		Assert.Equal(5, (int)chest.m_itemIndex);
		Assert.True(EngineHost.RunUntil(() => chest.m_btnBox.enabled, 2f));
		chest.on_btn_open_box();

		// Chest 6: 800-1500 gold and 4 other rewards, all dealt as cards.
		Assert.InRange((int)Globals.instance().curGold - gold, 800, 1500);
		// 7 minus the 5 trophies spent leaves 2, which is also saved, shown as "2/5" and leaves
		// the button disabled because 2 is less than 5.
		Assert.Equal(2, (int)Globals.instance().curTrophy);
		Assert.Equal(4, (int)Globals.instance().curTrophyOpenCount);
		Assert.Equal(2, (int)DataManager.instance().m_baseData.trophy);
		Assert.Equal("2/5", lobby.m_txtCurTrophy.text);
		Assert.False(lobby.m_btnTrophy.interactable);
		Assert.True(EngineHost.RunUntil(() => chest.m_btnClose.activeSelf, 5f));
		// One gold card plus the four other rewards makes five active cards.
		Assert.Equal(5, Array.FindAll(chest.m_itemCard, c => c.gameObject.activeInHierarchy).Length);
		chest.on_btn_close();
		Assert.Null(PopupManager.instance().curPopup);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Free_chest_after_a_reward_video_opens_chest_0_and_restarts_the_saved_timer()
	{
		DataManager dm = DataManager.instance();
		// With no saved start time the timer reads as run out, so the free chest button is open.
		dm.m_userData.m_seure.Remove("FreeBox");
		// Set to "0", the claim shows a reward video first; the next test sets "1" to skip it.
		dm.m_userData.m_seure["FreeChest"] = "0";
		SceneLobby lobby = Lobby();
		Assert.True(lobby.m_btnFreeChest.interactable);
		int gold = Globals.instance().curGold;
		List<string> log = new List<string>();
		Action<string> onLog = log.Add;
		EngineHost.log += onLog;
		try
		{
			lobby.on_btn_free_chest();
			// The timer starts once the video's reward is given, so a positive remaining time
			// shows the chest was granted.
			Assert.True(EngineHost.RunUntil(() => lobby.m_freeChestTime.get_left_time() > 0f, 3f));
		}
		finally { EngineHost.log -= onLog; }
		Assert.Contains("GoogleAdMob: reward video shown", log);
		PopupOpenChest chest = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		Assert.Equal(0, (int)chest.m_itemIndex);
		Assert.InRange((int)Globals.instance().curGold - gold, 100, 300);
		// Goes back to "0" after the claim, so the next claim needs a new video.
		Assert.Equal("0", (string)dm.m_userData.m_seure["FreeChest"]);
		Assert.Contains("FreeBox", Saved("etc_data3"));

		// It counts down, is closed meanwhile, and a new lobby reads the saved start back.
		float left = lobby.m_freeChestTime.get_left_time();
		EngineHost.Run(1f);
		// After one simulated second the remaining time has dropped by one second, give or take
		// 0.1 to allow for frame steps.
		Assert.InRange(lobby.m_freeChestTime.get_left_time(), left - 1.1f, left - 0.9f);
		Assert.False(lobby.m_btnFreeChest.interactable);
		lobby = Lobby();
		// A new lobby rebuilds the timer from the saved start and reads about ten minutes left,
		// less the time that has already run.
		Assert.InRange(lobby.m_freeChestTime.get_left_time(), 590f, 600f);
		Assert.False(lobby.m_btnFreeChest.interactable);

		// A start saved by save_time reads back the same on a device east of UTC.
		string tz = Environment.GetEnvironmentVariable("TZ");
		// TZ selects the local zone on this host and ClearCachedData makes TimeZoneInfo read it
		// again; the finally block restores both.
		Environment.SetEnvironmentVariable("TZ", "Asia/Seoul");
		TimeZoneInfo.ClearCachedData();
		try
		{
			dm.m_userData.m_seure.Remove("FreeBox");
			// save_time returns true when it stores a start time; the next lobby must read back
			// the full ten minutes whatever the local zone is.
			Assert.True(Lobby().m_freeChestTime.save_time());
			Assert.InRange(Lobby().m_freeChestTime.get_left_time(), 590f, 600f);
		}
		finally
		{
			Environment.SetEnvironmentVariable("TZ", tz);
			TimeZoneInfo.ClearCachedData();
		}
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Free_chest_whose_video_was_already_watched_opens_without_another()
	{
		DataManager.instance().m_userData.m_seure.Remove("FreeBox");
		// "1" marks the video as already watched, so the chest opens straight away with no video
		// log line.
		DataManager.instance().m_userData.m_seure["FreeChest"] = "1";
		SceneLobby lobby = Lobby();
		List<string> log = new List<string>();
		Action<string> onLog = log.Add;
		EngineHost.log += onLog;
		try
		{
			lobby.on_btn_free_chest();
			Assert.Equal(0, (int)PopupManager.instance().curPopup.GetComponent<PopupOpenChest>().m_itemIndex);
			Assert.True(EngineHost.RunUntil(() => lobby.m_freeChestTime.get_left_time() > 0f, 3f));
		}
		finally { EngineHost.log -= onLog; }
		Assert.DoesNotContain("GoogleAdMob: reward video shown", log);
		Assert.Equal("0", (string)DataManager.instance().m_userData.m_seure["FreeChest"]);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Back_key_shows_the_quit_popup_with_none_open_and_closes_the_open_one()
	{
		SceneLobby lobby = Lobby();
		PopupManager pm = PopupManager.instance();
		// With no popup open the back key shows the quit popup, and pressing it again hides it;
		// each press needs a Step for Update to read it.
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step();
		Assert.True(lobby.m_popupQuit.gameObject.activeSelf);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step();
		Assert.False(lobby.m_popupQuit.gameObject.activeSelf);

		pm.on_add_popup("popupOption");
		EngineHost.Step();
		// With a popup open, the back key closes that popup and does not show the quit popup.
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step();
		Assert.Null(pm.curPopup);
		Assert.False(pm.find_popup("popupOption").activeSelf);
		Assert.False(lobby.m_popupQuit.gameObject.activeSelf);
		Assert.Empty(m_errors);
	}
}
