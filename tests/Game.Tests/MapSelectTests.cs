/*
 * Tests the map select popup and the infinity popup as the lobby opens them: stars, difficulty
 * modes, the drop list, team slots, playing a stage and infinity wave rewards. The constructor
 * copies the cleared stages, units, coupon entries, team indexes and soul slot upgrade level, then
 * sets a fixed player (stage 1 with 5 stars and stage 2 with 3; heroes, mercenaries and souls 1
 * and 2; story difficulty; no mode) and loads the lobby. Each Open call asks the lobby for a stage
 * and then hands StageInfoLoader a _StageLevel built here, so the drop rewards are known in
 * advance. Dispose puts every copy back and loads an empty scene.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Map select and infinity: the two popups as the lobby opens them. Stage definitions are hidden, so
// each test hands its level in while the popup loads it.
public class MapSelectTests : IDisposable
{
	/// <summary>
	/// Field initializers run before the constructor body, so this refers to the live user data
	/// object and every edit below goes straight into DataManager.
	/// </summary>
	readonly UserData m_user = DataManager.instance().m_userData;
	readonly List<_DataIC> m_stages;
	readonly List<UnitUserData> m_units;
	readonly Dictionary<string, ObscuredString> m_coupon;
	/// <summary>
	/// Six indexes in the order Team takes them: first hero, second hero, mercenary, then three
	/// soul slots.
	/// </summary>
	readonly int[] m_team;
	readonly int m_honUpgrade;

	public MapSelectTests()
	{
		SceneBuilder.RegisterAll();
		Globals g = Globals.instance();
		m_stages = new List<_DataIC>(m_user.m_listClearedStage);
		m_units = new List<UnitUserData>(m_user.m_listUnit);
		m_coupon = new Dictionary<string, ObscuredString>(m_user.m_coupon);
		m_team = new[] { g.firstHeroIndex, g.secondHeroIndex, g.firstMercenaryIndex, g.firstHonIndex, g.secondHonIndex, g.thirdHonIndex };
		UpgradeUserData hon = DataManager.instance().get_upgrade_user_data(0, "Hon");
		// A missing upgrade record counts as level 0, and Dispose writes that level back.
		m_honUpgrade = null == hon ? 0 : (int)hon.lv;
		DataManager.instance().add_upgrade_user_data(0, "Hon", 0);	// one soul slot open

		// Stage 1 cleared with 5 stars, stage 2 with 3; heroes 1-2, mercenaries 1-2 and souls 1-2 owned.
		m_user.m_listClearedStage.Clear();
		m_user.m_listClearedStage.Add(new _DataIC { id = 1, cnt = 5 });
		m_user.m_listClearedStage.Add(new _DataIC { id = 2, cnt = 3 });
		m_user.m_listUnit.Clear();
		foreach (string type in new[] { "Hero", "Mercenary", "Hon" })
			for (int id = 1; id <= 2; ++id)
				m_user.m_listUnit.Add(new UnitUserData(id, type, 0, type == "Hero" ? 0 : 1));
		// Hero 1 in the first slot, no second hero, mercenary 1, and soul 1 in the first of three
		// soul slots.
		Team(1, 0, 1, 1, 0, 0);
		g.m_eDifficulty = Globals.DIFFICULTY.Story;
		g.m_mode = string.Empty;

		SceneManager.LoadScene(LobbyScene.NAME);
		// Two frames let the lobby scene finish loading before any test calls
		// SceneLobby.instance().
		EngineHost.Step(2);
	}

	public void Dispose()
	{
		Reset(m_user.m_listClearedStage, m_stages);
		Reset(m_user.m_listUnit, m_units);
		m_user.m_coupon.Clear();
		foreach (KeyValuePair<string, ObscuredString> kv in m_coupon)
			m_user.m_coupon[kv.Key] = kv.Value;
		Team(m_team);
		DataManager.instance().add_upgrade_user_data(0, "Hon", m_honUpgrade);
		Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Story;
		Globals.instance().m_mode = string.Empty;
		EngineHost.RegisterScene("MapSelectTestsEmpty", () => { });
		SceneManager.LoadScene("MapSelectTestsEmpty");
		EngineHost.Step();
	}

	/// <summary>
	/// Refills the same list object instead of assigning a new one, so anything holding a reference
	/// to it sees the restored contents.
	/// </summary>
	static void Reset<T>(List<T> list, List<T> saved)
	{
		list.Clear();
		list.AddRange(saved);
	}

	/// <summary>
	/// Expects exactly six values; fewer throws IndexOutOfRangeException.
	/// </summary>
	static void Team(params int[] t)
	{
		Globals g = Globals.instance();
		g.Set_firstHeroIndex(t[0]);
		g.Set_secondHeroIndex(t[1]);
		g.Set_firstMercenaryIndex(t[2]);
		g.Set_firstHonIndex(t[3]);
		g.Set_secondHonIndex(t[4]);
		g.Set_thirdHonIndex(t[5]);
	}

	static _SubReward Reward(string type, int id, int count, params _SubReward[] sub)
	{
		// A leaf gets a null subItem; only groups carry a sub-list.
		return new _SubReward { type = type, id = id, count = count, subItem = sub.Length > 0 ? new List<_SubReward>(sub) : null };
	}

	static _SubReward Root(params _SubReward[] sub)
	{
		// A root holds only its sub-list and has no type, id or count.
		return new _SubReward { subItem = new List<_SubReward>(sub) };
	}

	// First clear: 300 gold; default: 100 gold; random: a food and a group of soul cards.
	static _StageLevel Level(int firstGold = 300)
	{
		_StageLevel level = new _StageLevel();
		level.firstReward = Root(Reward("Money", 1, firstGold));
		level.defaultReward = Root(Reward("Money", 1, 100));
		level.randomReward = Root(Reward("Food", 2, 1), Reward("Group", 0, 1, Reward("HonPiece", 1, 1), Reward("HonPiece", 2, 1)));
		return level;
	}

	// The lobby opens the stage (0: the last one played to), its hidden definition loads empty and the test's
	// level is handed in instead.
	static PopupMapSelect Open(int stage, _StageLevel level)
	{
		// Stage 0 asks for the last stage played to, which is stage 3 with this player.
		if (stage == 0)
			SceneLobby.instance().on_show_map_select_last();
		else
			SceneLobby.instance().on_show_map_selected(stage);
		// Handed in after the open call, while the popup is still loading, so the popup shows this
		// level.
		StageInfoLoader.instance().set_stage(level);
		PopupMapSelect popup = SceneLobby.instance().m_popupMapSelect;
		Assert.True(EngineHost.RunUntil(() => popup.m_objMainDlg.activeSelf, 2f));
		return popup;
	}

	static Transform Row(DynamicScrollView list, int i)
	{
		return list.m_scrollContent.transform.GetChild(i);
	}

	// The drop list as "<price or count>" per row, "?" for a reward group.
	static string Drops(PopupMapSelect popup)
	{
		List<string> rows = new List<string>();
		for (int i = 0; i < popup.m_dropItemList.m_scrollContent.transform.childCount; ++i)
		{
			Transform row = Row(popup.m_dropItemList, i);
			Transform price = row.Find("Price");
			// "UI_Question" marks a reward group, a row with an active Price shows its text, and
			// any other row shows x plus its count; for example, the default 100 gold, food x1 and
			// the group read "100 x1 ?".
			rows.Add(row.Find("imgItem").GetComponent<Image>().sprite.name == "UI_Question" ? "?"
				: price.gameObject.activeSelf ? price.Find("Text").GetComponent<Text>().text
				: "x" + row.GetComponent<ScrollViewItem>().m_count);
		}
		return string.Join(" ", rows);
	}

	static int Checked(PopupMapSelect popup)
	{
		// Returns -1 when no mode check is active.
		return Array.FindIndex(popup.m_modeCheck, c => c.activeSelf);
	}

	// A tap on a picker entry turns its toggle on and hands it to the handler.
	static Toggle Tap(ToggleGroup list, int id)
	{
		// Entries are found by id in their name; setting isOn inside a ToggleGroup can switch
		// another entry off.
		Toggle toggle = list.transform.Find(id.ToString()).GetComponent<Toggle>();
		toggle.isOn = true;
		return toggle;
	}

	static bool Interactable(Transform t)
	{
		return t.GetComponent<Button>().interactable;
	}

	[Fact]
	public void Opening_a_stage_shows_its_stars_modes_and_drops()
	{
		// Hard is set beforehand to check whether the popup keeps it or drops back to story for
		// this stage.
		Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Hard;	// remembered from a 5-star stage
		PopupMapSelect popup = Open(2, Level());

		// Stage 2 was cleared with 3 stars, so exactly the first three of the six star objects are
		// on.
		Assert.Equal(new[] { true, true, true, false, false, false }, Array.ConvertAll(popup.m_star, s => s.activeSelf));
		Assert.Equal(0, Checked(popup));	// hard needs 4 stars: back to story
		Assert.True(Interactable(popup.m_modes[1]));
		Assert.False(Interactable(popup.m_modes[2]));
		// Mode 3 stays hidden here, as it does for the 5-star stage in the next test.
		Assert.False(popup.m_modes[3].gameObject.activeSelf);
		// Cleared at story: the default reward, then the random ones.
		Assert.Equal("100 x1 ?", Drops(popup));
	}

	[Fact]
	public void Five_stars_keep_hard_but_hell_needs_its_hidden_level_and_a_new_stage_lists_first_clear_drops()
	{
		Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Hard;
		PopupMapSelect popup = Open(1, Level());
		// Stage 1 has 5 stars, so the remembered hard mode (index 2) stays checked.
		Assert.Equal(2, Checked(popup));
		Assert.True(Interactable(popup.m_modes[2]));
		Assert.False(popup.m_modes[3].gameObject.activeSelf);
		Assert.Equal("100 x1 ?", Drops(popup));

		popup = Open(0, Level());		// stage 3, not played yet
		// Trimmed, because the label text may carry padding around the number.
		Assert.Equal("3", popup.m_txtStageLevel.text.Trim());
		Assert.Equal(0, Checked(popup));
		Assert.False(popup.m_star[0].activeSelf);
		Assert.False(Interactable(popup.m_modes[1]));
		Assert.Equal("300 x1 ?", Drops(popup));
	}

	[Fact]
	public void A_difficulty_is_refused_below_its_stars_and_an_accepted_one_reloads_the_stage()
	{
		PopupMapSelect popup = Open(2, Level());
		// Hard on a 3-star stage is refused and the check stays on story.
		popup.on_btn_difficulty(popup.m_modeCheck[2]);
		Assert.Equal(0, Checked(popup));

		List<string> log = new List<string>();
		Action<string> onLog = log.Add;
		EngineHost.log += onLog;
		try
		{
			popup.on_btn_difficulty(popup.m_modeCheck[1]);
			// Loading the challenge level shows the wait cover; the new level with 700 first-clear
			// gold is handed in while it loads.
			StageInfoLoader.instance().set_stage(Level(700));
			Assert.True(popup.m_objWait.activeSelf);
			Assert.True(EngineHost.RunUntil(() => !popup.m_objWait.activeSelf, 2f));
		}
		finally { EngineHost.log -= onLog; }
		Assert.Equal(1, Checked(popup));
		// The level file asked for carries the stage number and the mode suffix, which shows the
		// reload used challenge mode.
		Assert.Contains(log, l => l.Contains("levelData_2CH"));
		// Challenge is not cleared yet (4 stars): its first-clear reward.
		Assert.Equal("700 x1 ?", Drops(popup));
	}

	[Fact]
	public void Team_slots_take_owned_units_once_and_are_saved()
	{
		Globals g = Globals.instance();
		_StageLevel noSummon = Level();
		noSummon.disableSummon = true;
		// A level with summoning disabled locks the mercenary slot.
		Assert.False(Interactable(Open(2, noSummon).m_mercenarySlot));
		PopupMapSelect popup = Open(1, Level());
		Assert.True(Interactable(popup.m_mercenarySlot));

		popup.on_btn_show_change_hero();
		popup.on_btn_select_slot(1);
		popup.on_btn_select_hero(Tap(popup.m_tgHeroList, 2));
		Assert.Equal(2, g.secondHeroIndex);
		// Putting hero 1 into slot 1 moves it out of slot 0, leaving index 0 there and 1 in slot
		// 1.
		popup.on_btn_select_hero(Tap(popup.m_tgHeroList, 1));		// hero 1 leaves slot 1
		Assert.Equal(new[] { 0, 1 }, new[] { g.firstHeroIndex, g.secondHeroIndex });
		Toggle hero1 = popup.m_tgHeroList.transform.Find("1").GetComponent<Toggle>();
		hero1.isOn = false;					// the group turns it off as hero 3 is tapped
		popup.on_btn_select_hero(Tap(popup.m_tgHeroList, 3));		// not owned: locked
		Assert.Equal(1, g.secondHeroIndex);
		Assert.True(hero1.isOn);				// the refusal turns the last choice back on
		popup.on_btn_select_slot(0);
		popup.on_btn_select_hero(Tap(popup.m_tgHeroList, 2));
		Assert.Equal(2, g.firstHeroIndex);

		popup.on_btn_show_change_mercenary();
		popup.on_btn_select_mercenary(Tap(popup.m_tgMercenaryList, 2));
		// Mercenary 3 is not owned, so the mercenary stays 2.
		popup.on_btn_select_mercenary(Tap(popup.m_tgMercenaryList, 3));	// not owned
		Assert.Equal(2, g.firstMercenaryIndex);

		popup.on_btn_show_change_hon();
		popup.on_btn_select_hon_slot(0);
		// Soul list positions start at 0, so position 1 is soul 2 and position 2 is soul 3.
		popup.on_click_hon_list(1);			// soul 2
		popup.on_click_hon_list(2);			// soul 3, not owned
		Assert.Equal(2, g.firstHonIndex);
		Assert.False(Interactable(popup.m_selectHonSlot2[1]));	// no slot upgrade: one soul slot

		// The team choices are saved straight away in user_data1, as JSON-like fields.
		string saved = ObscuredPrefs.GetString("user_data1", "");
		foreach (string field in new[] { "\"firstHero\":2", "\"secondHero\":1", "\"firstMercenary\":2", "\"firstHon\":2" })
			Assert.Contains(field, saved);
	}

	[Fact]
	public void Play_leaves_the_stage_in_Globals_for_the_battle_scene()
	{
		PopupMapSelect popup = Open(1, Level());
		// Picks hard, then hands in the reloaded level and waits for the wait cover to go; the
		// result of the wait is not asserted.
		popup.on_btn_difficulty(popup.m_modeCheck[2]);
		StageInfoLoader.instance().set_stage(Level());
		EngineHost.RunUntil(() => !popup.m_objWait.activeSelf, 2f);

		popup.on_btn_play_level();
		Globals g = Globals.instance();
		// The battle scene's game logic exists and has loaded stage 1, which shows the selection
		// reached the battle.
		Assert.True(EngineHost.RunUntil(() => KgGameLogic.instance() != null && KgGameLogic.instance().get_stage_level() == 1, 2f));
		Assert.NotNull(SceneBuilder.Find<ScenePlay>());
		Assert.Equal(string.Empty, (string)g.m_mode);
		Assert.Equal(1, (int)g.m_level);
		Assert.Equal(Globals.DIFFICULTY.Hard, g.m_eDifficulty);
	}

	static int Field(object o, string name)
	{
		// Reads a private instance field by reflection as ObscuredInt and converts it to int; it
		// throws if the field is missing or has another type.
		return (ObscuredInt)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
	}

	[Fact]
	public void Infinity_shows_the_record_pays_each_passed_wave_once_and_plays_infinity()
	{
		// Only the record entries are kept, so no wave reward has been claimed yet.
		m_user.m_coupon.Clear();
		m_user.m_coupon["infinity_wave"] = "12";
		m_user.m_coupon["infinity_score"] = "3400";
		SceneLobby.instance().on_btn_infinity_mode();
		PopupInfinity popup = SceneLobby.instance().m_popupInfinity;
		EngineHost.Run(0.5f);
		Assert.Equal(new[] { 12, 3400 }, new[] { Field(popup, "m_waveRecord"), Field(popup, "m_score") });
		// Waves 1, 5 and 10 are passed; wave 15 is not.
		Func<int, Transform> row = i => Row(popup.m_rewardList, i);
		// Rows 0 to 3 are waves 1, 5, 10 and 15; with a record of 12 only the first three show a
		// Get button.
		Assert.Equal(new[] { true, true, true, false }, Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => row(i).Find("Button_Get").gameObject.activeSelf));

		int gems = Globals.instance().curGems;
		popup.on_btn_get_reward(row(1));		// wave 5: 100 gems
		Assert.Equal(gems + 100, (int)Globals.instance().curGems);
		// A claim is stored under the wave number with the wave as its value, and saved in
		// etc_data4.
		Assert.Equal("5", (string)m_user.m_coupon["infinity_reward_5"]);
		Assert.Contains("\"infinity_reward_5\":\"5\"", ObscuredPrefs.GetString("etc_data4", ""));
		Assert.True(row(1).Find("Image_ItemBG/Raw_Check").gameObject.activeSelf);
		Assert.False(row(1).Find("Button_Get").GetComponent<Button>().interactable);
		Assert.Equal("popupItemInfo", PopupManager.instance().curPopup.name);
		// A second claim on the same row pays nothing.
		popup.on_btn_get_reward(row(1));
		Assert.Equal(gems + 100, (int)Globals.instance().curGems);

		popup.on_btn_play_level();
		Assert.Equal("infinity", (string)Globals.instance().m_mode);
		Assert.True(EngineHost.RunUntil(() => SceneBuilder.Find<ScenePlay>() != null, 2f));
	}
}
