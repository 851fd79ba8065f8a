/*
 * Drives the start scene end to end. Boot seeds the first-run flag, GDPR consent, country,
 * language and the stage list, then loads the boot scene and returns the start screen. Each test
 * then runs frames until the touch prompt shows or a popup blocks it, and Lobby loads the lobby
 * directly for the popup tests. The stage list, environment variables and quit flag are shared by
 * the whole process, so the constructor snapshots the list and Dispose restores everything after
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start: the boot flow, GDPR, terms, cross-promotion and the popup stack, through the scene
// lists of the example.
public class StartTests : IDisposable
{
	/// <summary>
	/// This is a copy taken before the test, because Boot pads and overwrites the shared list;
	/// Dispose puts the copy back.
	/// </summary>
	readonly List<_DataIC> m_stages;

	public StartTests()
	{
		SceneBuilder.RegisterAll();
		m_stages = new List<_DataIC>(DataManager.instance().m_userData.m_listClearedStage);
	}

	public void Dispose()
	{
		List<_DataIC> stages = DataManager.instance().m_userData.m_listClearedStage;
		stages.Clear();
		stages.AddRange(m_stages);
		Environment.SetEnvironmentVariable("DEVICE_COUNTRY", null);
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
		EngineHost.quitRequested = false;
		// Loading an empty registered scene removes whatever the test left in the current scene
		// before the next test starts.
		EngineHost.RegisterScene("StartTestsEmpty", () => { });
		SceneManager.LoadScene("StartTestsEmpty");
		EngineHost.Step();
	}

	static SceneStartVelrovo Boot(bool firstRun, string country, int euGdpr, string language = null, int stage6Stars = 0)
	{
		Globals.instance();
		// The flag is written before init_data, and the Korean test expects Globals.firstRun to
		// follow it.
		ObscuredPrefs.SetInt("firstRun", firstRun ? 1 : 0);
		Globals.instance().init_data();
		PlayerPrefs.SetInt("eu_gdpr", euGdpr);
		Environment.SetEnvironmentVariable("DEVICE_COUNTRY", country);
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", language);
		List<_DataIC> stages = DataManager.instance().m_userData.m_listClearedStage;
		// This pads the list to six entries with ids counting up and no stars, so that index 5
		// exists. An empty list gets ids 1 to 6, and a longer list keeps its extra rows.
		while (stages.Count < 6)
			stages.Add(new _DataIC { id = stages.Count + 1, cnt = 0 });
		stages[5] = new _DataIC { id = 6, cnt = stage6Stars };
		SceneManager.LoadScene(BootScene.NAME);
		EngineHost.Step(2);
		return SceneStartVelrovo.instance();
	}

	static bool TouchShown(SceneStartVelrovo start)
	{
		// The prompt counts as shown only once the loading gauge is hidden, so an active touch
		// object alone is not enough.
		return start.m_touch.gameObject.activeSelf && !start.m_gauge.activeSelf;
	}

	static PopupManager Lobby()
	{
		SceneManager.LoadScene(LobbyScene.NAME);
		EngineHost.Step(2);
		return PopupManager.instance();
	}

	[Fact]
	public void Boot_reaches_touch_to_start_and_a_later_run_enters_the_lobby()
	{
		SceneStartVelrovo start = Boot(false, "US", 1);
		Assert.True(EngineHost.RunUntil(() => TouchShown(start), 5f));
		Assert.Equal("ui_touch_to_start", start.m_txtTouch.GetComponent<TranslateText>().m_key);

		List<string> errors = new List<string>();
		// This handler collects only lines starting with "Error", and it is removed in finally so
		// it does not stay on the shared log.
		Action<string> onLog = line => { if (line.StartsWith("Error")) errors.Add(line); };
		EngineHost.log += onLog;
		try
		{
			start.on_load_next_scene();
			Assert.True(EngineHost.RunUntil(() => SceneLobby.instance() != null, 1f));
			EngineHost.Run(2f);
		}
		finally { EngineHost.log -= onLog; }
		Assert.Empty(errors);
		// The lobby label must show the gem count formatted with group separators, for example
		// 12345 as "12,345" in an English culture.
		Assert.Equal(Globals.instance().curGems.ToString("n0"), SceneLobby.instance().m_txtCurGem.text);
		Assert.True(GameObject.Find("IapManager"));
	}

	[Theory]
	[InlineData("", true)]      // unknown: the request fails here, which counts as EU
	[InlineData("DE", true)]
	[InlineData("US", false)]
	public void Gdpr_consent_is_asked_in_the_EU_and_the_start_waits_for_it(string country, bool asked)
	{
		SceneStartVelrovo start = Boot(false, country, 0);
		EngineHost.Run(1f);
		Assert.Equal(asked, PopupGDPR1.instance().m_root.activeSelf);
		Assert.Equal(!asked, TouchShown(start));
		if (asked)
			PopupGDPR1.instance().on_btn_accept();
		// Accepting stores 1. Where no popup is asked, the 0 set by Boot is left as it was.
		Assert.Equal(asked ? 1 : 0, PlayerPrefs.GetInt("eu_gdpr"));
		Assert.True(EngineHost.RunUntil(() => TouchShown(start), 5f));
	}

	[Fact]
	public void Gdpr2_disagree_shows_the_notice_and_no_returns()
	{
		PopupManager pm = Lobby();
		PlayerPrefs.SetInt("eu_gdpr", 0);
		pm.on_add_popup("popupGDPR2");
		PopupGDPR2.instance().on_btn_disagree();
		// Disagreeing pushes the notice on top, and its "no" pops back to GDPR2 rather than
		// closing both.
		Assert.Equal("popupGDPRNotice1", pm.curPopup.name);
		pm.curPopup.GetComponent<PopupGDPRNotice1>().on_btn_no();
		Assert.Equal("popupGDPR2", pm.curPopup.name);
		PopupGDPR2.instance().on_btn_agree();
		Assert.Null(pm.curPopup);
		Assert.Equal(1, PlayerPrefs.GetInt("eu_gdpr"));
	}

	[Fact]
	public void Korean_first_run_waits_on_the_terms_then_goes_to_play()
	{
		SceneStartVelrovo start = Boot(true, "KR", 1, "Korean");
		EngineHost.Run(1f);
		PopupManager pm = PopupManager.instance();
		Assert.Equal("popupAcceptTerms", pm.curPopup.name);
		Assert.True(Globals.instance().firstRun);
		Assert.False(TouchShown(start));

		start.m_popupAcceptTerms.on_btn_accept();
		Assert.True(EngineHost.RunUntil(() => TouchShown(start), 5f));
		Assert.Null(pm.curPopup);
		Assert.False(Globals.instance().firstRun);
		// Passing 1 as the default means a missing key would fail here, so the 0 must have been
		// saved.
		Assert.Equal(0, ObscuredPrefs.GetInt("firstRun", 1));

		start.on_load_next_scene();
		EngineHost.Step();
		Assert.NotNull(SceneBuilder.Find<ScenePlay>());
	}

	[Fact]
	public void Stage6_star_shows_more_games_once_a_day_before_touch_to_start()
	{
		PlayerPrefs.SetString("more_game_day", "");
		SceneStartVelrovo start = Boot(false, "US", 1, stage6Stars: 1);
		EngineHost.Run(1f);
		Assert.Equal("popupMoreGame", PopupManager.instance().curPopup.name);
		Assert.False(TouchShown(start));
		start.m_popupMoreGame.on_btn_start();
		Assert.True(EngineHost.RunUntil(() => TouchShown(start), 5f));

		// Later the same day it closes by itself and the cross promotion is checked (nothing cached here).
		start = Boot(false, "US", 1, stage6Stars: 1);
		Assert.True(EngineHost.RunUntil(() => TouchShown(start), 5f));
		Assert.False(start.m_popupMoreGame.isShowed);
		Assert.False(start.m_popupCrossPromotion.working);
	}

	[Fact]
	public void Cross_promotion_shows_a_cached_image_advances_and_go_or_close_end_working()
	{
		SceneStartVelrovo start = Boot(false, "US", 1);
		Assert.True(EngineHost.RunUntil(() => TouchShown(start), 5f));
		CpManager cp = CpManager.instance();
		// CpManager is a singleton shared across tests, so its list is copied here and restored in
		// finally.
		List<_CpAppData> saved = new List<_CpAppData>(cp.m_listFile);
		List<string> log = new List<string>();
		Action<string> onLog = log.Add;
		EngineHost.log += onLog;
		try
		{
			cp.m_listFile.Clear();
			foreach (string app in new[] { "a", "b" })
			{
				// Each file holds only a 640×480 PNG header, and it is named after its app,
				// matching the last part of that app's URL.
				File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "cp_" + app + ".png"), Png(640, 480));
				cp.m_listFile.Add(new _CpAppData { m_app = "com.example." + app, m_url = "http://cdn.example/cp/cp_" + app + ".png" });
			}
			cp.isCrossOn = true;
			// Starting at index 0 makes the first round show app a and the second show app b. Each
			// round moves the index by one, ending at 2.
			PlayerPrefs.SetInt("CrossPromotionIndex", 0);
			PopupCrossPromotion popup = start.m_popupCrossPromotion;
			foreach (bool go in new[] { true, false })
			{
				popup.on_check();
				Assert.True(popup.working);
				EngineHost.Run(1.1f);
				Assert.True(popup.isShowed && popup.m_root.activeSelf);
				// 640x480 covers the 1280x720 screen: scaled by 2.
				Assert.Equal(1280f, popup.m_rawCrossPromotion.rectTransform.sizeDelta.x);
				if (go)
					popup.on_btn_go_cross_promotion();
				else
					popup.on_btn_close_cross_promotion();
				// Both go and close end the popup: it stops working and is deactivated.
				Assert.False(popup.working || popup.gameObject.activeSelf);
			}
			Assert.Equal(2, PlayerPrefs.GetInt("CrossPromotionIndex"));
			// Going in the first round opens the store page of app a, and that page shows up in
			// the log.
			Assert.Contains(log, l => l.Contains("market://details?id=com.example.a"));
		}
		finally
		{
			EngineHost.log -= onLog;
			cp.isCrossOn = false;
			cp.m_listFile.Clear();
			cp.m_listFile.AddRange(saved);
		}
	}

	// The PNG signature and IHDR size header: all the stand-in's texture reads.
	static byte[] Png(int w, int h)
	{
		// Width and height are written big-endian into the last two bytes of each four-byte field,
		// so only values up to 65535 fit; 640 becomes 0x02, 0x80.
		byte[] b = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
			0, 0, (byte)(w >> 8), (byte)w, 0, 0, (byte)(h >> 8), (byte)h };
		return b;
	}

	[Fact]
	public void Popup_stack_keeps_curPopup_right_and_ok_runs_its_action()
	{
		PopupManager pm = Lobby();
		pm.on_add_popup("popupTooltip");
		pm.on_add_popup("popupItemInfo");
		Assert.Equal("popupItemInfo", pm.curPopup.name);
		// popnadd replaces the top popup. Item info is hidden and taken off the stack, so closing
		// chest info falls back to the tooltip, not to item info.
		pm.on_popnadd_popup("popupChestInfo");
		Assert.Equal("popupChestInfo", pm.curPopup.name);
		Assert.False(pm.find_popup("popupItemInfo").activeSelf);
		pm.on_close_one_popup(false);
		Assert.Equal("popupTooltip", pm.curPopup.name);

		bool ran = false;
		PopupOkCancel.instance().show_msg_popup("Quit?", SceneLobby.instance().gameObject, true, "popupAskQuit", () => ran = true);
		Assert.Equal("popupAskQuit", pm.curPopup.name);
		PopupOkCancel.instance().on_btn_ok();
		Assert.True(ran);
		// The caller's on_popup_closed_ok: the lobby quits on "popupAskQuit".
		Assert.True(EngineHost.quitRequested);
		Assert.Equal("popupTooltip", pm.curPopup.name);
		pm.on_close_one_popup(false);
		Assert.Null(pm.curPopup);
	}
}
