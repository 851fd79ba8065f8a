using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle: start, towers, waves, win and lose, through KgGameLogic and ScenePlay as the "play"
// scene of the example joins them, on the map and level BattleWorld hands in.
public class BattleTests : IDisposable
{
	readonly List<string> m_errors = new List<string>();

	public BattleTests()
	{
		EngineHost.log += on_log;
	}

	void on_log(string line)
	{
		if (line.StartsWith("Error")) m_errors.Add(line);
	}

	public void Dispose()
	{
		EngineHost.log -= on_log;
		BattleWorld.Leave();
	}

	static void Tap(Component button)
	{
		button.GetComponent<Button>().onClick.Invoke();
	}

	[Fact]
	public void Start_places_hero_1_the_start_button_and_portal_and_waits_for_the_first_wave()
	{
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1"), BattleWorld.Wave(1, "mon1", "mon1")));
		Assert.Empty(m_errors);
		Assert.Equal(10, (int)logic.m_curGameLife);
		Assert.Equal(300, (int)logic.get_game_gold());
		Assert.Equal("10", logic.m_scenePlay.m_stageLife.text);

		HeroProc hero = logic.m_curHero.GetComponent<HeroProc>();
		Assert.True(hero.gameObject.activeInHierarchy);
		Assert.Equal(BattleWorld.HERO * 1.25f, hero.transform.localPosition);
		Assert.Contains(hero, HeroProc.s_listHero);

		// A start button and a portal per path; the button of path 1, which the first wave takes, shows.
		Assert.Equal(2, logic.m_listStart.Count);
		FollowButton start = logic.m_listStart[0];
		Assert.True(start.gameObject.activeSelf);
		Assert.False(logic.m_listStart[1].gameObject.activeSelf);
		Assert.True(start.GetComponent<Button>().interactable);
		GameObject portal = logic.m_listPortal[0];
		Assert.Equal(logic.m_mapCanvas.transform.Find("imgBG/path1/0").position, portal.transform.position);
		Assert.False(portal.activeSelf);

		// No countdown before the first wave: it waits for the start button.
		EngineHost.Run(30f);
		Assert.Equal(0, (int)logic.m_idCurWave);
		Assert.Empty(BattleWorld.Monsters());
		Assert.True(start.gameObject.activeSelf);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Towers_build_for_their_gold_upgrade_reopen_a_closed_site_and_need_the_gold()
	{
		_StageLevel level = BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1"));
		level.closedSite.Add(new _StageClosedSite { id = 2, price = 50 });
		KgGameLogic logic = BattleWorld.Start(level);
		ScenePlay play = logic.m_scenePlay;
		PopupManager popups = PopupManager.instance();

		// A tap on site 1 opens the build menu; the first tap on a tower shows its range, the second builds it.
		Tap(BattleWorld.Site(1));
		Assert.Equal(play.m_popupTowerBuild.gameObject, popups.curPopup);
		play.m_popupTowerBuild.on_btn_build("AT_1");
		Assert.Empty(Agent.s_listTower);
		play.m_popupTowerBuild.on_btn_build("AT_1");
		Assert.Null(popups.curPopup);
		Assert.Equal(230, (int)logic.get_game_gold());
		ArcherTower archer = Assert.IsType<ArcherTower>(Assert.Single(Agent.s_listTower));
		Assert.Equal("AT_1", archer.m_strDataKey);
		Assert.Equal(BattleWorld.Site(1).transform.position, archer.transform.position);
		Assert.False(BattleWorld.Site(1).enabled);

		// The tower's own button opens its menu: the next grade for its price, on the same site.
		Tap(archer.m_btnTower);
		Assert.Equal(play.m_popupTowerUpgrade.gameObject, popups.curPopup);
		play.m_popupTowerUpgrade.on_btn_upgrade();
		EngineHost.Step();
		Assert.Equal(120, (int)logic.get_game_gold());
		Agent upgraded = Assert.Single(Agent.s_listTower);
		Assert.Equal("AT_2", upgraded.m_strDataKey);
		Assert.Equal(BattleWorld.Site(1).transform.position, upgraded.transform.position);
		Assert.Equal(1, upgraded.get_id_site());

		// Site 2 is closed: its menu reopens it for the stage's price.
		Assert.False(PopupTowerRepair.s_openedSite[1]);
		Tap(BattleWorld.Site(2));
		Assert.Equal(play.m_popupTowerRepair.gameObject, popups.curPopup);
		play.m_popupTowerRepair.on_btn_repair();
		Assert.True(PopupTowerRepair.s_openedSite[1]);
		Assert.Equal(70, (int)logic.get_game_gold());

		// Now it takes a tower, but 70 gold does not pay for a cannon (90).
		Tap(BattleWorld.Site(2));
		Assert.Equal(play.m_popupTowerBuild.gameObject, popups.curPopup);
		play.m_popupTowerBuild.on_btn_build("CT_1");
		play.m_popupTowerBuild.on_btn_build("CT_1");
		EngineHost.Step();
		Assert.Equal(70, (int)logic.get_game_gold());
		Assert.Single(Agent.s_listTower);
		Assert.True(BattleWorld.Site(2).enabled);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void A_wave_called_early_pays_a_bonus_its_monsters_walk_die_to_a_tower_for_gold_or_take_lives()
	{
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1").OnPath(2, "mon1"), BattleWorld.Wave(1, "mon1")));
		ScenePlay play = logic.m_scenePlay;
		Agent tower = BattleWorld.Build(play, 1, "AT_1");
		FollowButton start = logic.m_listStart[0];

		Tap(start);
		EngineHost.Step(2);
		Assert.Equal(1, (int)logic.m_idCurWave);
		Assert.Equal("1/2", play.m_waveCount.text);
		Assert.True(logic.m_listPortal[0].activeSelf);
		List<MonProc> wave1 = BattleWorld.Monsters();
		Assert.Equal(new[] { 1, 2 }, wave1.ConvertAll(m => m.m_idPath));
		// They walk from their path's start at their speed (mon1: 45 a second), near the path's line (path 2:
		// y = -280 x 1.25; the waypoints are jittered).
		Vector3 from = wave1[1].transform.localPosition;
		Assert.InRange(from.x, -520f, -480f);
		EngineHost.Run(2f);
		Vector3 to = wave1[1].transform.localPosition;
		Assert.InRange(Vector2.Distance(from, to), 89f, 91f);
		Assert.InRange(to.y, -350f - 45f, -350f + 45f);

		// The next wave counts down; called early, it pays 3 gold a second for the time left of the 20.
		Assert.True(EngineHost.RunUntil(() => start.gameObject.activeSelf, 3f));
		EngineHost.Run(3f);
		Image countdown = start.transform.Find("imgDisabled").GetComponent<Image>();
		int bonus = (int)(countdown.fillAmount * 3f * 20f);
		Assert.InRange(bonus, 49, 51);
		Tap(start);
		EngineHost.Run(1.2f);
		Assert.Equal(230 + bonus, (int)logic.get_game_gold());
		Assert.Equal(2, (int)logic.m_idCurWave);

		// The archer kills both monsters of path 1, each paying its reward (mon1: 6); path 2 has no tower, so
		// its monster reaches the goal and takes its life.
		Assert.True(EngineHost.RunUntil(() => BattleWorld.Monsters().Count == 0, 40f));
		EngineHost.Run(1.5f);
		Assert.Equal(230 + bonus + 12, (int)logic.get_game_gold());
		Assert.Equal(2, (int)logic.m_killedLife);
		Assert.Equal(2 * 6, tower.m_nExp);
		Assert.Equal(9, (int)logic.m_curGameLife);
		Assert.Equal("9", play.m_stageLife.text);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Winning_the_last_wave_gives_stars_by_lives_left_saves_them_and_the_rewards_then_the_lobby()
	{
		// Two waves of one monster each on path 2, where no tower stands: 8 of 10 lives are left, which is
		// star2 (8) but not star3 (10): 2 stars.
		_StageLevel level = BattleWorld.Level(10, 300, BattleWorld.Wave(2, "mon1"), BattleWorld.Wave(2, "mon1"));
		level.star2 = 8;
		level.firstReward.subItem = new List<_SubReward> { new _SubReward { type = "Money", id = 1, count = 100 }, new _SubReward { type = "Food", id = 5, count = 4 } };
		level.randomReward.subItem.Add(new _SubReward { type = "Food", id = 5, count = 10 });
		List<_DataIC> stages = DataManager.instance().m_userData.m_listClearedStage;
		stages.Clear();
		stages.Add(new _DataIC { id = 1, cnt = 3 });
		stages.Add(new _DataIC { id = 2, cnt = 3 });
		Globals g = Globals.instance();
		int gold = g.curGold;
		int food = (int)DataManager.instance().m_userData.find_item(5, "Food", true).cnt;
		PlayerPrefs.SetInt("star_rating", 0);

		KgGameLogic logic = BattleWorld.Start(level);
		ScenePlay play = logic.m_scenePlay;
		Tap(logic.m_listStart[1]);
		Assert.True(EngineHost.RunUntil(() => PopupManager.instance().curPopup == play.m_popupWin, 70f));
		Assert.Equal(2, (int)logic.m_idCurWave);
		Assert.Equal(8, (int)logic.m_curGameLife);
		Assert.Equal(2, (int)logic.m_cntClearStar);
		Assert.True(KgGameLogic.s_isGameOver);

		// The popup shows 2 stars and the rewards: the first clear's, and the random one at 0.7 for 2 stars.
		PopupWin win = play.m_popupWin.GetComponent<PopupWin>();
		Assert.Equal(new[] { true, true, false }, Array.ConvertAll(win.m_stars, s => s.activeSelf));
		Transform cards = win.m_rewardCard.transform.parent;
		Assert.Equal(4, cards.childCount);
		Assert.Equal("x100", cards.GetChild(1).GetComponent<ItemCard>().m_count.text);
		Assert.Equal("x7", cards.GetChild(3).GetComponent<ItemCard>().m_count.text);

		// Stars and rewards are saved.
		DataManager.instance().load_data();
		Assert.Equal(2, g.get_clear_state_star(BattleWorld.STAGE));
		Assert.Equal(gold + 100, (int)g.curGold);
		Assert.Equal(food + 4 + 7, (int)DataManager.instance().m_userData.find_item(5, "Food", false).cnt);
		Assert.True(g.m_isWinBattle);

		// Back in the lobby, a won battle asks for a rating.
		win.on_btn_lobby();
		Assert.True(EngineHost.RunUntil(() => SceneLobby.instance() != null && PopupManager.instance().curPopup != null, 5f));
		Assert.Equal("popupStarRating", PopupManager.instance().curPopup.name);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void Losing_the_last_life_stops_the_game_shows_the_lose_popup_and_records_the_infinity_best()
	{
		// Infinity mode, 1 life: the archer kills the monster of path 1 (score: its life), then the one of path 2
		// reaches the goal.
		Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString> coupons = DataManager.instance().m_userData.m_coupon;
		coupons.Remove("infinity_wave");
		coupons["infinity_score"] = "0";
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(1, 300, BattleWorld.Wave(1, "mon1").OnPath(2, "mon1"), BattleWorld.Wave(1, "mon1")), mode: "infinity");
		ScenePlay play = logic.m_scenePlay;
		BattleWorld.Build(play, 1, "AT_1");
		Tap(logic.m_listStart[0]);
		Assert.True(EngineHost.RunUntil(() => PopupManager.instance().curPopup == play.m_popupLose, 40f));
		Assert.Equal(0, (int)logic.m_curGameLife);
		Assert.Equal(1, (int)logic.m_killedLife);
		Assert.True(KgGameLogic.s_isGameOver);
		Assert.True(KgGameLogic.is_game_paused());

		// The game stands still: no next wave, no step.
		List<Vector3> at = BattleWorld.Monsters().ConvertAll(m => m.transform.localPosition);
		EngineHost.Run(40f);
		Assert.Equal(1, (int)logic.m_idCurWave);
		Assert.Equal(at, BattleWorld.Monsters().ConvertAll(m => m.transform.localPosition));

		PopupLose lose = play.m_popupLose.GetComponent<PopupLose>();
		Assert.Equal("1", lose.m_txtWave.text);
		Assert.True(lose.m_txtScore.gameObject.activeSelf);
		Assert.Equal("1", lose.m_txtScore.text);
		DataManager.instance().load_data();
		coupons = DataManager.instance().m_userData.m_coupon;
		Assert.Equal("1", (string)coupons["infinity_wave"]);
		Assert.Equal("1", (string)coupons["infinity_score"]);

		// Retry plays the level again (with hero 1: the load put back the saved team, which may name another).
		Globals.instance().firstHeroIndex = 1;
		lose.on_btn_retry();
		Assert.True(EngineHost.RunUntil(() => KgGameLogic.instance() != logic && KgGameLogic.instance() != null && KgGameLogic.instance().m_bAwakeFinished, 10f));
		Assert.Equal(1, (int)KgGameLogic.instance().m_curGameLife);
		Assert.False(KgGameLogic.is_game_paused());
		Assert.False(KgGameLogic.s_isGameOver);
		Assert.Empty(m_errors);
	}

	// ---- rules the jobs rest on ----------------------------------------------------------------------------

	static MonProc FirstMonster(KgGameLogic logic)
	{
		Tap(logic.m_listStart[0]);
		EngineHost.Step(2);
		return BattleWorld.Monsters()[0];
	}

	[Fact]
	public void Damage_shows_on_the_bar_death_pays_and_pools_the_monster_and_a_hero_revives()
	{
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1")));
		MonProc mon = FirstMonster(logic);
		// Story difficulty: hp x 0.75.
		float hp = mon.get_max_hp();
		Assert.Equal(60f * 0.75f, hp);
		Assert.True(mon.damage(null, hp / 2f));
		Assert.Equal(hp / 2f, mon.get_hp());
		Assert.True(mon.m_progBG.parent.gameObject.activeSelf);
		Assert.Equal(0.5f, mon.m_progBG.GetComponent<Image>().fillAmount);

		Assert.True(mon.damage(null, hp));
		Assert.True(mon.is_dead());
		Assert.DoesNotContain(mon, MonProc.s_listMonster);
		Assert.False(mon.damage(null, 1f));
		EngineHost.Run(1.5f);
		Assert.Equal(306, (int)logic.get_game_gold());
		Assert.Equal(1, (int)logic.m_killedLife);
		Assert.False(mon.gameObject.activeSelf);
		Assert.Equal(PrefabPool.instance().transform, mon.transform.parent);

		// A hero lies dead for its revive time, then stands again at full hp where it was sent.
		HeroProc hero = logic.m_curHero.GetComponent<HeroProc>();
		hero.damage(null, hero.get_max_hp());
		EngineHost.Step();
		Assert.True(hero.is_dead());
		Assert.DoesNotContain(hero, HeroProc.s_listHero);
		Assert.False(hero.m_btnUI.interactable);
		EngineHost.Run(hero.m_reviveTime - 0.5f);
		Assert.True(hero.is_dead());
		EngineHost.Run(1f);
		Assert.False(hero.is_dead());
		Assert.Equal(hero.get_max_hp(), hero.get_hp());
		Assert.Equal(BattleWorld.HERO * 1.25f, hero.transform.localPosition);
		Assert.Contains(hero, HeroProc.s_listHero);
		Assert.True(hero.m_btnUI.interactable);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void A_hit_rolls_up_from_the_attack_raised_by_accuracy_and_an_immune_target_takes_none_of_its_kind()
	{
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1")));
		MonProc mon = FirstMonster(logic);
		HeroProc hero = logic.m_curHero.GetComponent<HeroProc>();
		_AgentSkill sword = hero.m_unitInfo.arrSkills[0];
		_FuncParam melee = sword.funcs["melee"];

		// At full accuracy the sword always hits for the hero's top attack (ap_max), less the monster's defence.
		hero.m_curData.fAccuracy = 1f;
		float hp = mon.get_hp();
		Assert.True(hero.calc_damage(ref melee, mon, false, sword.growth));
		float top = hero.m_curData.fApMax * 100f / (100f + mon.m_curData.fDp) * (1f + hero.m_curData.fDamageBase + hero.m_curData.fDamage);
		Assert.Equal(hp - top, mon.get_hp(), 3);

		// Immune to magic, the monster takes no magic hit but deals its own; immune to blows, no sword hit.
		_FuncParam magic = new _FuncParam { param = new Dictionary<string, string[]> { { "map", new[] { "10" } }, { "map_max", new[] { "10" } } } };
		mon.m_immuneMagic = true;
		hp = mon.get_hp();
		Assert.False(hero.calc_damage(ref magic, mon, false, null));
		Assert.True(mon.calc_damage(ref magic, hero, false, null));
		Assert.True(hero.get_hp() < hero.get_max_hp());
		mon.m_immunePhysic = true;
		Assert.False(hero.calc_damage(ref melee, mon, false, sword.growth));
		Assert.Equal(hp, mon.get_hp());
		Assert.Empty(m_errors);
	}

	[Fact]
	public void A_loop_trigger_of_any_count_fires_once_and_adds_its_passive_skill_once()
	{
		// A loop trigger that is always met, with a count of 3, makes skill 1 of the monster a passive; that skill
		// levels the monster up each time it runs (its badge shows the level).
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1")));
		MonProc mon = FirstMonster(logic);
		mon.m_unitInfo.arrSkills = new[] { mon.m_unitInfo.arrSkills[0], new _AgentSkill { execFunc = "add_infinity_level", funcs = new Dictionary<string, _FuncParam>() } };
		mon.m_unitInfo.arrTrigger = new[] { new _TriggerParam { type = "Time", isLoop = true, nSkill = 1, fRemainCount = 3f, fCoolTime = new[] { 0f } } };
		EngineHost.Run(1f);
		Assert.Equal("1", mon.m_txtInfinityLevel.text);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void A_stage_event_sends_a_monster_onto_another_path_when_one_passes_its_waypoint()
	{
		_StageLevel level = BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1"));
		level.listEvents.Add(new _StageEvent { id_src_path = 1, idx_event_point = 1, id_dest_path = 2, strEventMonId = "mon2" });
		KgGameLogic logic = BattleWorld.Start(level);
		MonProc mon = FirstMonster(logic);
		Assert.True(EngineHost.RunUntil(() => BattleWorld.Monsters().Count == 2, 15f));
		// mon1 has just reached waypoint 1 of path 1 (x 0); mon2 starts at the start of path 2.
		Assert.InRange(mon.transform.localPosition.x, -25f, 25f);
		MonProc sent = BattleWorld.Monsters()[1];
		Assert.Equal("mon2", sent.m_strDataKey);
		Assert.Equal(2, sent.m_idPath);
		Assert.InRange(sent.transform.localPosition.x, -520f, -480f);
		Assert.InRange(sent.transform.localPosition.y, -350f - 45f, -350f + 45f);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void A_monster_and_a_soldier_out_of_each_others_reach_holding_each_other_do_not_stop_the_wave()
	{
		// A barrack's soldiers wait in the middle of path 1; one of them is taken 73 right and 54 up of the
		// monster walking from its start (91 away: beyond both search areas and move ranges, so neither takes the other
		// as its attacker), and each is given the other as its target.
		KgGameLogic logic = BattleWorld.Start(BattleWorld.Level(10, 300, BattleWorld.Wave(1, "mon1")));
		BarrackTower barrack = (BarrackTower)BattleWorld.Build(logic.m_scenePlay, 1, "BT_1");
		EngineHost.Run(3f);
		MonProc mon = FirstMonster(logic);
		WarriorProc soldier = barrack.m_warriors[0];
		soldier.transform.localPosition = mon.transform.localPosition + new Vector3(73f, 54f);
		mon.set_target(soldier);
		soldier.set_target(mon);
		Assert.Equal(0, mon.get_attacker_count());
		Assert.Equal(mon, soldier.get_target());

		// The monster walks on, into the soldier's reach; the soldier runs at it and, with the barrack's others,
		// kills it: the wave, the last, is won.
		Assert.True(EngineHost.RunUntil(() => BattleWorld.Monsters().Count == 0, 20f));
		Assert.True(mon.is_dead());
		Assert.Equal(10, (int)logic.m_curGameLife);
		Assert.True(EngineHost.RunUntil(() => PopupManager.instance().curPopup == logic.m_scenePlay.m_popupWin, 5f));
		Assert.Empty(m_errors);
	}
}
