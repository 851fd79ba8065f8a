using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle controls: items, heroes, reinforcements, thunderbolt, souls, speed and pause, and the
// new mercenary of stages 10/20/30, through ScenePlay's handlers and taps on the map that ScenePlay.Update
// hands to KgGameLogic.onTouchEnded, on the map and levels BattleWorld hands in.
public class ControlsTests : IDisposable
{
	readonly List<string> m_errors = new List<string>();
	// What a test changed in the player's data, put back when it ends.
	readonly List<Action> m_restore = new List<Action>();

	public ControlsTests()
	{
		LocalTextLoader.instance();		// its table is hidden: it logs that error once, before the log is watched
		EngineHost.log += on_log;
	}

	void on_log(string line)
	{
		if (line.StartsWith("Error")) m_errors.Add(line);
	}

	public void Dispose()
	{
		EngineHost.log -= on_log;
		EngineHost.SetTouches();
		BattleWorld.Leave();
		m_restore.ForEach(a => a());
	}

	// The player's upgrade skill of a unit ("Meteor", "Hon") at a level, for this test.
	void Upgrade(string unit, int skill, int level)
	{
		DataManager data = DataManager.instance();
		int was = data.get_upgrade_user_data(skill, unit) == null ? 0 : data.get_upgrade_user_data(skill, unit).lv;
		data.add_upgrade_user_data(skill, unit, level);
		m_restore.Add(() => data.add_upgrade_user_data(skill, unit, was));
	}

	static void Tap(Component button)
	{
		button.GetComponent<Button>().onClick.Invoke();
	}

	// A finger lifted over a battle-local point of the map: ScenePlay.Update turns the screen point into the
	// world point KgGameLogic.onTouchEnded takes.
	static void TapMap(Vector2 local)
	{
		Camera cam = Camera.main;
		float unitsPerPixel = 2f * cam.orthographicSize / Screen.height;
		Vector3 world = (Vector3)KgGameLogic.instance().world_position(local) - cam.transform.position;
		Vector2 screen = new Vector2(world.x / unitsPerPixel + Screen.width / 2f, world.y / unitsPerPixel + Screen.height / 2f);
		EngineHost.SetTouches(new Touch { position = screen, phase = TouchPhase.Ended });
		EngineHost.Step();
		EngineHost.SetTouches();
	}

	static Vector2 At(Component unit)
	{
		return unit.transform.localPosition;
	}

	static MonProc OnPath(int path)
	{
		return BattleWorld.Monsters().Find(m => m.m_idPath == path);
	}

	// Calls the first wave (the start button of its path) and waits for its first monsters.
	static void FirstWave(KgGameLogic logic, int path, int monsters = 1)
	{
		Tap(logic.m_listStart[path - 1]);
		Assert.True(EngineHost.RunUntil(() => BattleWorld.Monsters().Count >= monsters, 3f));
	}

	static Image Fill(Transform button)
	{
		return button.Find("imgProg").GetComponent<Image>();
	}

	// ---- in-battle items -------------------------------------------------------------------------------

	static ScrollViewItem Row(ScenePlay play, int itemId)
	{
		int i = Array.FindIndex(ScenePlay.s_itemList, id => (int)id == itemId);
		return play.m_inventory.m_scrollContent.transform.GetChild(i).GetComponent<ScrollViewItem>();
	}

	static int Count(int itemId)
	{
		return (int)DataManager.instance().m_userData.get_item_user_data(itemId, "InGame").cnt;
	}

	[Fact]
	public void Items_bought_with_gems_are_used_one_a_tap_for_gold_lives_freeze_and_bomb_damage_in_their_radius()
	{
		// One of each item but the freeze, which the item book sells for 15 gems.
		UserData user = DataManager.instance().m_userData;
		for (int id = 1; id <= 7; id++)
			user.get_item_user_data(id, "InGame").cnt = id == ItemInfoLoader.ITEM_ID.FREEZE ? 0 : 1;
		Globals.instance().curGems = 20;
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon20").OnPath(2, "mon20")));
		ScenePlay play = logic.m_scenePlay;

		// The first wave unlocks the book; its button opens it.
		FirstWave(logic, 1, 2);
		MonProc a = OnPath(1), b = OnPath(2);
		float hp = a.get_max_hp();
		Assert.True(play.m_btnItemBook.GetComponent<Toggle>().interactable);
		play.on_btn_open_slot();
		EngineHost.Run(0.3f);
		Assert.True(play.m_inventory.gameObject.activeSelf);

		ScrollViewItem freeze = Row(play, ItemInfoLoader.ITEM_ID.FREEZE);
		Text freezeCount = freeze.transform.Find("btnItem/imgIcon/imgNumBG/txtVal").GetComponent<Text>();
		Assert.Equal("15", freezeCount.text);
		play.on_btn_buy_item(freeze);
		Assert.Equal(5, (int)Globals.instance().curGems);
		Assert.Equal(1, Count(ItemInfoLoader.ITEM_ID.FREEZE));
		Assert.Equal("1", freezeCount.text);
		// 5 gems do not pay for another.
		play.on_btn_buy_item(freeze);
		Assert.Equal(5, (int)Globals.instance().curGems);
		Assert.Equal(1, Count(ItemInfoLoader.ITEM_ID.FREEZE));

		// Add gold (100) from its row and add life (5, not in the book) from its own handler land where tapped.
		play.on_btn_use_item(Row(play, ItemInfoLoader.ITEM_ID.ADD_GOLD));
		TapMap(new Vector2(0f, 200f));
		logic.on_btn_add_life_item();
		TapMap(new Vector2(0f, 200f));
		EngineHost.Run(1.2f);
		Assert.Equal(400, (int)logic.get_game_gold());
		Assert.Equal(15, (int)logic.m_curGameLife);

		// The freeze holds every monster for its 5 seconds (from half a second after the tap).
		play.on_btn_use_item(freeze);
		TapMap(new Vector2(0f, 200f));
		EngineHost.Run(0.6f);
		Vector2 held = At(a);
		Assert.True(a.is_paused() && b.is_paused());
		EngineHost.Run(4f);
		Assert.Equal(held, At(a));
		EngineHost.Run(0.6f);
		Assert.False(a.is_paused() || b.is_paused());
		Assert.NotEqual(held, At(a));

		// The big bomb (300, radius 150) and the small one (150, radius 100) hit the monster of path 1 where
		// they land; the super bomb's plane drops 500 a bomb along its way; the one of path 2 stays out of reach.
		play.on_btn_use_item(Row(play, ItemInfoLoader.ITEM_ID.BIG_BOMB));
		TapMap(At(a) + new Vector2(25f, 0f));
		EngineHost.Run(1.3f);
		Assert.Equal(hp - 300f, a.get_hp());
		play.on_btn_use_item(Row(play, ItemInfoLoader.ITEM_ID.SMALL_BOMB));
		TapMap(At(a) + new Vector2(25f, 0f));
		EngineHost.Run(1.3f);
		Assert.Equal(hp - 450f, a.get_hp());
		play.on_btn_use_item(Row(play, ItemInfoLoader.ITEM_ID.SUPER_BOMB));
		TapMap(At(a));
		Assert.True(EngineHost.RunUntil(() => a.is_dead(), 3f));
		Assert.Equal(hp, b.get_hp());

		// The mega bomb (800) falls on every monster on the field.
		logic.on_btn_mega_bomb_item();
		TapMap(new Vector2(0f, 200f));
		Assert.True(EngineHost.RunUntil(() => b.is_dead(), 8f));

		// Each use took one item and saved the count.
		BattleWorld.Leave();
		DataManager.instance().load_data();
		Assert.Equal(5, (int)Globals.instance().curGems);
		for (int id = 1; id <= 7; id++)
			Assert.Equal(0, Count(id));
		Assert.Empty(m_errors);
	}

	// ---- heroes ----------------------------------------------------------------------------------------

	[Fact]
	public void Hero_1_selected_moves_where_tapped_but_not_onto_a_site_and_its_active_skill_fires_at_a_tap_then_cools_down()
	{
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(2, "mon20")));
		ScenePlay play = logic.m_scenePlay;
		HeroProc hero = logic.m_curHero.GetComponent<HeroProc>();

		// A tap on the hero selects it (a tenth of a second later); a tap on a tower site is refused.
		Tap(hero.transform.Find("btnSelect"));
		EngineHost.Run(0.2f);
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE, logic.get_touch_mode());
		Assert.True(play.m_btnHero1X.gameObject.activeSelf);
		Vector2 from = At(hero);
		TapMap(logic.local_position(BattleWorld.Site(1).transform.position));
		EngineHost.Run(1f);
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE, logic.get_touch_mode());
		Assert.Equal(from, At(hero));

		// Elsewhere it walks there at its speed (60) and the selection ends.
		Vector2 to = new Vector2(-300f, 150f);
		TapMap(to);
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, logic.get_touch_mode());
		Assert.False(play.m_btnHero1X.gameObject.activeSelf);
		EngineHost.Run(1f);
		Assert.InRange(Vector2.Distance(from, At(hero)), 55f, 65f);
		Assert.True(EngineHost.RunUntil(() => At(hero) == to, 5f));

		// The first wave starts the active skill's cooldown (active_time: 20, less with the hero's grade);
		// meanwhile its button does nothing.
		FirstWave(logic, 2);
		float cool = logic.m_activeTime1;
		Button active = play.m_btnActive1.GetComponent<Button>();
		Image cooldown = Fill(play.m_btnHero1);
		Assert.InRange(cooldown.fillAmount, 0.99f, 1f);
		Assert.False(active.interactable);
		play.on_btn_hero_active();
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, logic.get_touch_mode());
		EngineHost.Run(cool + 0.5f);
		Assert.Equal(0f, cooldown.fillAmount);
		Assert.True(active.interactable);

		// Ready, it waits for a tap: its arrow flies at the monster there, far from the hero, and the cooldown
		// starts again.
		play.on_btn_hero_active();
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE, logic.get_touch_mode());
		MonProc mon = OnPath(2);
		Assert.True(Vector2.Distance(At(hero), At(mon)) > 400f);
		TapMap(At(mon));
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, logic.get_touch_mode());
		Assert.InRange(cooldown.fillAmount, 0.99f, 1f);
		Assert.False(active.interactable);
		Assert.True(EngineHost.RunUntil(() => mon.get_hp() < mon.get_max_hp(), 3f));
		EngineHost.Run(cool - 3.5f);
		Assert.True(cooldown.fillAmount > 0f);
		EngineHost.Run(4f);
		Assert.True(active.interactable);
		Assert.Empty(m_errors);
	}

	// ---- reinforcements and thunderbolt ----------------------------------------------------------------

	static List<MercenaryProc> Mercenaries(KgGameLogic logic)
	{
		return new List<MercenaryProc>(logic.m_rootBattle.GetComponentsInChildren<MercenaryProc>()).FindAll(m => !m.is_dead());
	}

	[Fact]
	public void Reinforcements_land_where_tapped_for_their_life_time_and_the_slot_comes_back_after_its_delay()
	{
		Globals.instance().firstMercenaryIndex = 1;
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(2, "mon1")));
		ScenePlay play = logic.m_scenePlay;
		Button slot = play.m_btnSlot1.GetComponent<Button>();
		Assert.False(slot.interactable);
		FirstWave(logic, 2);
		Assert.True(EngineHost.RunUntil(() => slot.interactable, 5.5f));

		// A tap on the slot waits for a point; the tap there sends mercenary 1's three (summon_count) after
		// the summon effect's one-second flight, around the point, for 20 seconds (life_time).
		play.on_btn_socket1();
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY, logic.get_touch_mode());
		Assert.True(play.m_btnSlot1X.gameObject.activeSelf);
		Vector2 point = new Vector2(200f, 150f);
		TapMap(point);
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, logic.get_touch_mode());
		Assert.False(slot.interactable);
		Assert.Empty(Mercenaries(logic));
		EngineHost.Run(1.4f);
		List<MercenaryProc> mercs = Mercenaries(logic);
		Assert.Equal(3, mercs.Count);
		Assert.All(mercs, m => Assert.InRange(Vector2.Distance(At(m), point), 40f, 45f));
		Assert.All(mercs, m => Assert.Equal("mer1", m.m_strDataKey));

		// The slot comes back after REINFORCE_DELAY (15); the mercenaries go when their time is up.
		EngineHost.Run(13.4f);
		Assert.False(slot.interactable);
		EngineHost.Run(0.4f);
		Assert.True(slot.interactable);
		Assert.Equal(0f, Fill(play.m_btnSlot1).fillAmount);
		Assert.Equal(3, Mercenaries(logic).Count);
		EngineHost.Run(5.5f);
		Assert.Equal(3, Mercenaries(logic).Count);
		EngineHost.Run(1f);
		Assert.Empty(Mercenaries(logic));
		Assert.Empty(m_errors);
	}

	[Fact]
	public void The_thunderbolt_strikes_the_tapped_point_with_the_upgrades_damage_range_and_stun_then_comes_back()
	{
		// Upgrades: damage 180 + 30, range 100 + 5 %, stun 0.5 s, cooldown 30 - 10 %.
		Upgrade("Meteor", 0, 1);
		Upgrade("Meteor", 1, 1);
		Upgrade("Meteor", 2, 1);
		Upgrade("Meteor", 3, 1);
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon20").OnPath(2, "mon20")));
		ScenePlay play = logic.m_scenePlay;
		Button slot = play.m_btnSlot2.GetComponent<Button>();
		Transform icon = play.m_btnSlot2.Find("ThunderBolt_Icon");

		// The first wave starts its cooldown.
		FirstWave(logic, 1, 2);
		EngineHost.Run(26.5f);
		Assert.False(slot.interactable);
		EngineHost.Run(0.6f);
		Assert.True(slot.interactable);

		// The bolt falls a quarter second after the tap: the monster of path 1, 103 from the point (out of the
		// plain range), takes 210 and stands stunned for half a second; the one of path 2 is out of reach.
		play.on_btn_socket2();
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT, logic.get_touch_mode());
		Assert.True(icon.gameObject.activeSelf && play.m_btnSlot2X.gameObject.activeSelf);
		MonProc a = OnPath(1), b = OnPath(2);
		float hp = a.get_max_hp();
		TapMap(At(a) + new Vector2(0f, 103f));
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, logic.get_touch_mode());
		Assert.False(slot.interactable || icon.gameObject.activeSelf);
		EngineHost.Run(0.3f);
		Assert.Equal(hp - 210f, a.get_hp());
		Assert.Equal(hp, b.get_hp());
		Assert.True(a.is_paused());
		Vector2 stunned = At(a);
		EngineHost.Run(0.4f);
		Assert.Equal(stunned, At(a));
		EngineHost.Run(0.2f);
		Assert.False(a.is_paused());
		Assert.NotEqual(stunned, At(a));

		// It comes back after its 27 seconds.
		EngineHost.Run(25.5f);
		Assert.False(slot.interactable);
		EngineHost.Run(1f);
		Assert.True(slot.interactable);
		Assert.Empty(m_errors);
	}

	// ---- souls -----------------------------------------------------------------------------------------

	[Fact]
	public void Soul_energy_fills_to_7_and_a_soul_slot_sends_its_soul_from_the_chosen_path_end_for_its_cost()
	{
		// Soul 1 (mon1, cost 2) owned and chosen for the first slot; the other two slots stay locked.
		Globals g = Globals.instance();
		UnitUserData soul = DataManager.instance().get_unit_user_data(1, "Hon", true);
		int[] was = { g.firstHonIndex, g.secondHonIndex, g.thirdHonIndex, soul.gLv };
		m_restore.Add(() => { g.firstHonIndex = was[0]; g.secondHonIndex = was[1]; g.thirdHonIndex = was[2]; soul.gLv = was[3]; });
		soul.gLv = 1;
		Upgrade("Hon", 0, 0);		// no more slots
		Upgrade("Hon", 1, 0);		// no faster energy
		g.firstHonIndex = 1;
		g.secondHonIndex = 0;
		g.thirdHonIndex = 0;
		// Four waves of one slow monster: the battle lasts past the 92 seconds this test takes.
		_StageWave wave = BattleWorld.Wave(1, "mon20");
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, wave, wave, wave, wave));
		ScenePlay play = logic.m_scenePlay;
		HonSlot slot = play.m_honSlot[0];
		Button button = slot.GetComponent<Button>();
		Assert.Equal("mon1", slot.m_hon);
		Assert.Equal("2", slot.m_txtCost.text);
		Assert.False(slot.m_lock.activeSelf);
		Assert.True(play.m_honSlot[1].m_lock.activeSelf && play.m_honSlot[2].m_lock.activeSelf);

		// The energy starts at 0 with the first wave: the slot sends nothing.
		FirstWave(logic, 1);
		play.on_btn_summon_hon(0);
		Assert.Empty(logic.m_selectedHon);
		Assert.False(button.interactable);

		// A point every 10 seconds (9.3 + 0.7), up to 7.
		Func<float, string> energyAfter = t => { EngineHost.Run(t); return play.m_txtHonCost.text; };
		Assert.Equal("0", energyAfter(9.5f));
		Assert.Equal("1", energyAfter(1f));
		Assert.False(button.interactable);
		Assert.Equal("2", energyAfter(10f));
		Assert.True(button.interactable);
		Assert.Equal("7", energyAfter(50f));
		Assert.False(play.m_spineHonCost.gameObject.activeSelf);
		Assert.Equal("7", energyAfter(10f));

		// The slot takes its cost and queues its soul; the back key cancels and gives the energy back.
		play.on_btn_summon_hon(0);
		Assert.Equal("5", play.m_txtHonCost.text);
		EngineHost.PressKey(KeyCode.Escape);
		Assert.Equal("7", energyAfter(0.05f));
		Assert.Empty(logic.m_selectedHon);
		// Left queued while a point fills, the refund stops at 7.
		play.on_btn_summon_hon(0);
		Assert.Equal("6", energyAfter(10.5f));
		EngineHost.PressKey(KeyCode.Escape);
		Assert.Equal("7", energyAfter(0.05f));

		// Queued again, the path ends show their buttons.
		play.on_btn_summon_hon(0);
		Assert.Equal("5", play.m_txtHonCost.text);
		Assert.Equal(1, logic.m_selectedHon["mon1"]);
		Assert.Equal("1", slot.m_txtCount.text);
		List<Button> ends = new List<Button>(logic.m_boundary.GetComponentsInChildren<Button>()).FindAll(b => b.name.StartsWith("Button_HonPath"));
		Assert.Equal(2, ends.Count);

		// The end of path 2 sends it from there (x 500) toward the start, on the player's side.
		Tap(ends[1]);
		Assert.Empty(logic.m_selectedHon);
		Assert.False(slot.m_txtCount.gameObject.activeSelf || ends[0].gameObject.activeSelf);
		MonProc sent = Array.Find(logic.m_rootBattle.GetComponentsInChildren<MonProc>(), m => m.m_idPath == 2);
		Assert.Equal("mon1", sent.m_strDataKey);
		Assert.DoesNotContain(sent, MonProc.s_listMonster);
		Assert.Contains(sent, Agent.s_listAlly);
		float x = At(sent).x;
		Assert.InRange(x, 460f, 540f);
		EngineHost.Run(1f);
		Assert.True(At(sent).x < x - 40f);
		Assert.Empty(m_errors);
	}

	// ---- speed and pause -------------------------------------------------------------------------------

	[Fact]
	public void The_speed_button_cycles_1_2_3_units_and_tweens_follow_pause_holds_them_and_resume_goes_on()
	{
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1", "mon1")));
		ScenePlay play = logic.m_scenePlay;
		HeroProc hero = logic.m_curHero.GetComponent<HeroProc>();
		Assert.Equal("X1", play.m_game_speed.text);
		// The first monster comes at once, the second a second later (a delayed call); the first wave also
		// starts the thunderbolt's 30-second cooldown (a tween).
		FirstWave(logic, 1);
		MonProc mon = OnPath(1);
		Image cooldown = Fill(play.m_btnSlot2);

		play.on_btn_play_speed();
		Assert.Equal("X2", play.m_game_speed.text);
		Assert.Equal(1.75f, mon.timeScale);
		Assert.Equal(1.75f, mon.m_skeletonUnit.timeScale);
		Assert.Equal(1.75f, hero.timeScale);

		// The pause popup holds the monster, the cooldown and the coming monster; closing it goes on.
		play.on_btn_game_pause();
		PopupPause pause = play.m_canvasPopup.transform.Find("popupPause").GetComponent<PopupPause>();
		Assert.Equal(pause.gameObject, PopupManager.instance().curPopup);
		Assert.True(KgGameLogic.is_game_paused() && mon.is_paused() && hero.is_paused());
		Vector2 at = At(mon);
		float fill = cooldown.fillAmount;
		EngineHost.Run(2f);
		Assert.Equal(at, At(mon));
		Assert.Equal(fill, cooldown.fillAmount);
		Assert.Single(BattleWorld.Monsters());
		pause.on_btn_resume();
		Assert.False(KgGameLogic.is_game_paused() || mon.is_paused() || hero.is_paused());
		Assert.True(EngineHost.RunUntil(() => BattleWorld.Monsters().Count == 2, 0.6f));
		Assert.Equal(1.75f, BattleWorld.Monsters()[1].m_skeletonUnit.timeScale);

		// A stun holds the monster for its time (game time, 1.75 times as fast), through a pause and resume.
		mon.StartCoroutine(mon.co_stun(1.75f));
		EngineHost.Step();
		at = At(mon);
		logic.pause();
		logic.resume();
		Assert.True(mon.is_paused());
		EngineHost.Run(0.8f);
		Assert.Equal(at, At(mon));
		EngineHost.Run(0.4f);
		Assert.False(mon.is_paused());
		Assert.NotEqual(at, At(mon));

		// At each speed (the button goes on to 3, then back to 1) a second of play walks the monster
		// 45 x speed and runs the cooldown that many seconds.
		float[] speeds = { 1.75f, 2.5f, 1f };
		string[] labels = { "X2", "X3", "X1" };
		for (int i = 0; i < speeds.Length; i++)
		{
			if (i > 0)
				play.on_btn_play_speed();
			Assert.Equal(labels[i], play.m_game_speed.text);
			Assert.Equal(speeds[i], mon.timeScale);
			at = At(mon);
			fill = cooldown.fillAmount;
			EngineHost.Run(1f);
			Assert.InRange(Vector2.Distance(at, At(mon)), 45f * speeds[i] - 2f, 45f * speeds[i] + 2f);
			Assert.InRange((fill - cooldown.fillAmount) * 30f, speeds[i] - 0.05f, speeds[i] + 0.05f);
		}

		// A tower built at X2 takes the speed; the pause popup holds its arrows in flight.
		play.on_btn_play_speed();
		Assert.Equal(1.75f, BattleWorld.Build(play, 1, "AT_1").m_skeletonUnit.timeScale);
		Assert.True(EngineHost.RunUntil(() => logic.m_rootBattle.GetComponentsInChildren<BltArrow>().Length > 0, 10f));
		BltArrow arrow = logic.m_rootBattle.GetComponentsInChildren<BltArrow>()[0];
		play.on_btn_game_pause();
		Assert.True(arrow.is_paused());
		Vector3 arrowAt = arrow.transform.localPosition;
		EngineHost.Run(2f);
		Assert.Equal(arrowAt, arrow.transform.localPosition);
		pause.on_btn_resume();
		Assert.False(arrow.is_paused());
		Assert.Empty(m_errors);
	}

	// ---- a new mercenary -------------------------------------------------------------------------------

	[Fact]
	public void Clearing_stage_20_without_mercenary_3_grants_it_saved_and_shows_it_before_the_win_popup()
	{
		DataManager data = DataManager.instance();
		data.m_userData.m_listUnit.RemoveAll(u => u.type == "Mercenary" && u.id == 3);
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(2, "mon1")), stage: 20);
		ScenePlay play = logic.m_scenePlay;
		PopupManager popups = PopupManager.instance();
		FirstWave(logic, 2);
		GameObject popup = play.m_canvasPopup.transform.Find("popupNewMercenary").gameObject;
		Assert.True(EngineHost.RunUntil(() => popups.curPopup == popup, 30f));
		Assert.Equal(3, popup.GetComponent<PopupNewMercenary>().m_mercenaryIndex);
		Assert.Equal(1, (int)data.get_unit_user_data(3, "Mercenary").gLv);

		// The win popup waits until it is closed (the back key closes it).
		EngineHost.Run(1f);
		Assert.Equal(popup, popups.curPopup);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.Step(2);
		Assert.Equal(play.m_popupWin, popups.curPopup);

		BattleWorld.Leave();
		data.load_data();
		Assert.Equal(1, (int)data.get_unit_user_data(3, "Mercenary").gLv);
		Assert.Empty(m_errors);
	}
}
