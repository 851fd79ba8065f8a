/*
 * Tests the hero room (hero stats, feeding, soul and mercenary upgrades) and the upgrade room
 * (tower and unit skill levels), both opened in the lobby. The constructor copies the items, units
 * and currencies, loads the lobby and hooks the log; each test then calls Own to give the player
 * an exact inventory and saves it. Controls are pressed through Tap, which first asserts that they
 * are interactable. Handlers are also called directly to show they refuse when funds or cards are
 * short. Dispose restores the lists and currencies, sets every skill level in the six trees back
 * to 0, saves, swaps to an empty scene and fails on any "Error" line logged along the way.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The hero room and the upgrade room, opened in the lobby of the example's scene list.
public class RoomsTests : IDisposable
{
	/// <summary>
	/// Dispose sets skills 0 to 2 of each of these trees to level 0; it does not restore earlier
	/// levels.
	/// </summary>
	static readonly string[] s_trees = { "Barrack", "Archer", "Cannon", "Magic", "Hon", "Meteor" };

	readonly List<ItemUserData> m_items;
	readonly List<UnitUserData> m_units;
	readonly int m_gold, m_gems, m_star;
	readonly List<string> m_errors = new List<string>();

	public RoomsTests()
	{
		SceneBuilder.RegisterAll();
		UserData u = DataManager.instance().m_userData;
		// Copies are made so that changes during a test do not reach the snapshot; item copies
		// keep only id, type and count, with 0 as the last argument.
		m_items = u.m_listItem.ConvertAll(i => new ItemUserData(i.id, i.type, (int)i.cnt, 0));
		m_units = u.m_listUnit.ConvertAll(x => new UnitUserData(x.id, x.type, (int)x.gExp, (int)x.gLv));
		Globals g = Globals.instance();
		m_gold = g.curGold;
		m_gems = g.curGems;
		m_star = g.curStar;
		SceneManager.LoadScene(LobbyScene.NAME);
		EngineHost.Step(2);
		// The text table is a hidden resource: its loader logs once that it cannot read it.
		LocalTextLoader.instance();
		// Hooked after the text loader's expected failure, so only errors that come later are
		// counted.
		EngineHost.log += on_log;
	}

	void on_log(string line)
	{
		if (line.StartsWith("Error"))
			m_errors.Add(line);
	}

	public void Dispose()
	{
		EngineHost.log -= on_log;
		DataManager dm = DataManager.instance();
		// The copied lists replace the live ones, then the dirty flag is set before save_etc, just
		// as Own does when it saves.
		dm.m_userData.m_listItem = m_items;
		dm.m_userData.m_listUnit = m_units;
		dm.m_userData.m_dirty5 = true;
		dm.save_etc();
		foreach (string tree in s_trees)
			for (int i = 0; i < 3; ++i)
				dm.add_upgrade_user_data(i, tree, 0);
		// Upgrade levels are written with save_etc_data6 after the reset loop, so the zeroed
		// levels are stored.
		dm.save_etc_data6(true);
		Globals g = Globals.instance();
		g.curGold = m_gold;
		g.curGems = m_gems;
		g.curStar = m_star;
		EngineHost.RegisterScene("RoomsTestsEmpty", () => { });
		SceneManager.LoadScene("RoomsTestsEmpty");
		EngineHost.Step();
		// The assert is placed in Dispose, so an error logged during the test or the teardown
		// fails that test.
		Assert.Empty(m_errors);
	}

	/// <summary>The player owns exactly these units and items (type, id, level or count, exp), saved.</summary>
	static void Own(int gold, params (string type, int id, int n, int exp)[] owned)
	{
		UserData u = DataManager.instance().m_userData;
		u.m_listUnit = new List<UnitUserData>();
		u.m_listItem = new List<ItemUserData>();
		foreach (var o in owned)
		{
			// Hero, Hon and Mercenary entries become units, with n as level and exp as exp;
			// anything else becomes an item with n as its count.
			if (o.type == "Hero" || o.type == "Hon" || o.type == "Mercenary")
				u.m_listUnit.Add(new UnitUserData(o.id, o.type, o.exp, o.n));
			else
				u.m_listItem.Add(new ItemUserData(o.id, o.type, o.n, 0));
		}
		u.m_dirty5 = true;
		DataManager.instance().save_etc();
		Globals.instance().curGold = gold;
	}

	static PopupHeroRoom HeroRoom(int tab)
	{
		PopupManager.instance().on_add_popup("popupHeroRoom");
		// Runs 1.5 simulated seconds so the popup is built before update_ui picks a tab: 1 heroes,
		// 2 food, 3 souls, 4 mercenaries.
		EngineHost.Run(1.5f);
		PopupHeroRoom room = SceneBuilder.Find<PopupHeroRoom>();
		room.update_ui(tab);
		return room;
	}

	static PopupUpgradeRoom UpgradeRoom()
	{
		PopupManager.instance().on_add_popup("popupUpgradeRoom");
		EngineHost.Step(3);
		return SceneBuilder.Find<PopupUpgradeRoom>();
	}

	static Transform Child(Component c, string path) { return c.transform.Find(path); }

	// A tap reaches the handlers only on an interactable control.
	static void Tap(Selectable s)
	{
		// Fails the test with the control's name when it is locked; any Selectable other than a
		// Toggle is cast to Button, and the two frames let the UI refresh.
		Assert.True(s.interactable, s.name + " is not interactable");
		if (s is Toggle)
			((Toggle)s).isOn = true;
		else
			((Button)s).onClick.Invoke();
		EngineHost.Step(2);
	}

	/// <summary>
	/// Returns the name of the popup now on top, or null when none is open; a request for more gold
	/// or a limit warning shows up here.
	/// </summary>
	static string AskedFor() { GameObject p = PopupManager.instance().curPopup; return p ? p.name : null; }

	static UnitUserData Unit(int id, string type) { return DataManager.instance().get_unit_user_data(id, type); }
	static int Count(int id, string type) { return (int)DataManager.instance().m_userData.find_item(id, type, true).cnt; }
	/// <summary>
	/// A missing upgrade record counts as level 0.
	/// </summary>
	static int Level(int skill, string tree) { UpgradeUserData d = DataManager.instance().get_upgrade_user_data(skill, tree); return d == null ? 0 : (int)d.lv; }

	[Fact]
	public void Browse_heroes_shows_owned_stats_locks_the_rest_and_the_skill_detail()
	{
		Own(0, ("Hero", 1, 2, 300), ("Hero", 2, 0, 0));
		PopupHeroRoom room = HeroRoom(1);

		// hero1 at gLv 2: base stats plus the growth at 2 (hp 420+80, ap 22+6 ~ 30+8, arrow 10+4 ~ 16+4, dp 40+4).
		Assert.Equal("Lv.3", room.m_level.text);
		Assert.Equal("500", room.m_hp.text);
		Assert.Equal("28~38", room.m_attack.text);
		Assert.Equal("14~20", room.m_attackBow.text);
		Assert.Equal("30%", room.m_defence.text);
		Assert.Equal("Lv.1", Child(room.m_selectHero, "2/Image_Level/Text").GetComponent<Text>().text);
		foreach (string locked in new[] { "3", "4" })
		{
			// Heroes 3 and 4 are not owned, so both show a lock and cannot be picked.
			Assert.True(Child(room.m_selectHero, locked + "/lock").gameObject.activeSelf);
			Assert.False(Child(room.m_selectHero, locked).GetComponent<Toggle>().interactable);
		}

		Tap(Child(room.m_selectHero, "2").GetComponent<Toggle>());
		Assert.Equal("Lv.1", room.m_level.text);
		Assert.Equal("320", room.m_hp.text);
		Tap(Child(room.m_selectHero, "1").GetComponent<Toggle>());
		Assert.Equal("500", room.m_hp.text);

		Assert.False(room.m_heroDetail.activeSelf);
		room.on_btn_skill_detail("_s1");
		Assert.True(room.m_heroDetail.activeSelf);
	}

	[Fact]
	public void Feeding_charges_gold_raises_exp_and_level_uses_the_foods_and_saves()
	{
		Own(1000, ("Hero", 1, 0, 0), ("Food", 1, 3, 0), ("Food", 3, 1, 0));
		PopupHeroRoom room = HeroRoom(2);

		// Three of food 1 (50 exp, 100 gold each), then food 3 (400 exp, 600 gold) moves up to row 0.
		for (int i = 0; i < 4; ++i)
			Tap(room.m_foodList.m_scrollContent.transform.GetChild(0).Find("imgBG").GetComponent<Button>());
		Assert.Equal("900", room.m_txtNeedGold.text);
		Tap(room.m_btnEatFoods);

		DataManager.instance().load_data();
		// 1000 − 900 leaves 100 gold; exp is 3 × 50 + 400 = 550, which is enough for gLv 2 and
		// shows as "Lv.3".
		Assert.Equal(100, (int)Globals.instance().curGold);
		Assert.Equal(550, (int)Unit(1, "Hero").gExp);
		Assert.Equal(2, (int)Unit(1, "Hero").gLv);
		Assert.Equal(0, Count(1, "Food"));
		Assert.Equal(0, Count(3, "Food"));
		Assert.Equal("Lv.3", room.m_level.text);
		// Every food was eaten, so the list has no rows left.
		Assert.Equal(0, room.m_foodList.m_scrollContent.transform.childCount);
	}

	[Fact]
	public void Feeding_with_too_little_gold_asks_and_changes_nothing()
	{
		Own(50, ("Hero", 1, 0, 0), ("Food", 1, 2, 0));
		PopupHeroRoom room = HeroRoom(2);
		room.on_click_food(0);
		// 50 gold is short of the 100 that food 1 costs, so the room asks for more gold and
		// charges nothing.
		room.on_btn_eat_food();

		Assert.Equal("moreGold", AskedFor());
		Assert.Equal(50, (int)Globals.instance().curGold);
		Assert.Equal(0, (int)Unit(1, "Hero").gExp);
		Assert.Equal(2, Count(1, "Food"));
	}

	[Fact]
	public void At_most_six_kinds_of_food_are_picked_and_a_picked_one_goes_back()
	{
		Own(100000, ("Hero", 1, 0, 0), ("Food", 1, 1, 0), ("Food", 2, 1, 0), ("Food", 3, 1, 0), ("Food", 4, 1, 0),
			("Food", 5, 1, 0), ("Food", 6, 1, 0), ("Food", 7, 1, 0));
		PopupHeroRoom room = HeroRoom(2);
		// Each kind has count 1, so every pick takes row 0 out of the list and the next kind moves
		// up; six picks fill all six slots.
		for (int i = 0; i < 6; ++i)
			room.on_click_food(0);
		Assert.Equal("popupHeroRoom", AskedFor());
		// The seventh kind is refused with the limit warning, which on_btn_ok then closes.
		room.on_click_food(0);
		Assert.Equal("select_food_limit", AskedFor());
		PopupOkCancel.instance().on_btn_ok();

		Tap(room.m_itemSelectedFoods[5].transform.Find("imgBG").GetComponent<Button>());
		Assert.False(room.m_itemSelectedFoods[5].gameObject.activeSelf);
		// Returning the sixth pick leaves two rows: food 7, which was never picked, and the
		// returned one.
		Assert.Equal(2, room.m_foodList.m_scrollContent.transform.childCount);
	}

	[Fact]
	public void Souls_unlock_and_upgrade_with_cards_and_gold_and_stop_when_cards_run_short()
	{
		// Soul 1 is the first slot's, owned from the start; soul 2 (list row 1) is not.
		Own(600, ("Hon", 1, 1, 0), ("HonPiece", 2, 4, 0));
		PopupHeroRoom room = HeroRoom(3);
		Tap(room.m_honList.m_scrollContent.transform.GetChild(1).Find("Image_Card").GetComponent<Button>());
		Assert.Equal("Lv.0", room.m_honLevel.text);

		// Unlocking takes 1 card and no gold; level 1 -> 2 takes 3 cards and 500 gold.
		Tap(room.m_btnHonUpgrade);
		Assert.Equal("Lv.1", room.m_honLevel.text);
		Tap(room.m_btnHonUpgrade);
		Assert.Equal("Lv.2", room.m_honLevel.text);
		Assert.False(room.m_btnHonUpgrade.interactable);
		room.on_btn_upgrade_hon();

		DataManager.instance().load_data();
		Assert.Equal(2, (int)Unit(2, "Hon").gLv);
		// gExp records the 4 cards used, and gold is 600 − 500 = 100.
		Assert.Equal(4, (int)Unit(2, "Hon").gExp);
		Assert.Equal(0, Count(2, "HonPiece"));
		Assert.Equal(100, (int)Globals.instance().curGold);
	}

	[Fact]
	public void A_mercenary_upgrades_with_gold_up_to_level_10()
	{
		Own(30000, ("Mercenary", 1, 1, 0), ("Mercenary", 2, 1, 0));
		PopupHeroRoom room = HeroRoom(4);
		Tap(room.m_mercenaryList.m_scrollContent.transform.GetChild(1).Find("Image_Card").GetComponent<Button>());

		Tap(room.m_btnMercenaryUpgrade);
		// The first upgrade from level 1 costs 1500, so 30000 becomes 28500.
		Assert.Equal(28500, (int)Globals.instance().curGold);
		Assert.Equal("Lv.2", room.m_mercenaryLevel.text);
		// Tapped until the button turns off at level 10; the direct call afterwards must not
		// charge anything.
		while (room.m_btnMercenaryUpgrade.interactable)
			Tap(room.m_btnMercenaryUpgrade);
		room.on_btn_upgrade_mercenary();

		DataManager.instance().load_data();
		// 1500 + 2000 + 2500 + 2500 + 3000 + 3000 + 3500 + 3500 + 4000 from level 1 to 10.
		Assert.Equal(10, (int)Unit(2, "Mercenary").gLv);
		// gExp records the total gold spent, 25500, and 30000 − 25500 leaves 4500 gold; mercenary
		// 1 is left at level 1.
		Assert.Equal(25500, (int)Unit(2, "Mercenary").gExp);
		Assert.Equal(4500, (int)Globals.instance().curGold);
		Assert.Equal(1, (int)Unit(1, "Mercenary").gLv);
		Assert.Equal("Lv.10", room.m_mercenaryLevel.text);
	}

	[Fact]
	public void Upgrade_room_buys_tower_and_unit_levels_and_refuses_short_funds()
	{
		Own(2000, ("Material", 1, 1, 0));
		Globals.instance().curStar = 10;
		Globals.instance().curGems = 100;
		// Meteor skill 2 starts at level 2, one short of its last level, 3.
		DataManager.instance().add_upgrade_user_data(2, "Meteor", 2);
		PopupUpgradeRoom room = UpgradeRoom();
		MenuUpgradeUnit barrack = room.m_upgradeTowers[0];
		// The Barrack tower shows two skills; skill 0 is selected when the room opens.
		Assert.Equal(2, barrack.m_upgradeSkills.Length);

		// Barrack skill 0 (shown first): material 1 and 500 gold.
		Tap(room.m_towerUpgrade);
		Assert.Equal(1, Level(0, "Barrack"));
		Assert.Equal("1/3", barrack.m_upgradeSkills[0].m_txtLevel.text);
		// The next level's price of 1000 is shown, but it needs material 2, which the player does
		// not own.
		Assert.Equal("1000", room.m_towerSkillGold.text);
		Assert.False(room.m_towerUpgrade.interactable);	// level 2 needs material 2
		room.on_btn_tower_upgrade();					// pressed anyway: nothing is charged or granted
		Assert.Equal(1, Level(0, "Barrack"));
		Assert.Equal(1500, (int)Globals.instance().curGold);

		// Skill 1 through its own button: 800 gold and a star; the next level's 1600 gold is short.
		// With the stars gone since the panel showed, the button refuses.
		Tap(barrack.m_upgradeSkills[1].GetComponent<Button>());
		// Stars are taken away after the panel has been drawn, so the direct call must check the
		// funds again and not trust the shown state.
		Globals.instance().curStar = 0;
		room.on_btn_tower_upgrade();
		Assert.Equal(0, Level(1, "Barrack"));
		Assert.Equal(0, (int)Globals.instance().curStar);
		Assert.Equal(1500, (int)Globals.instance().curGold);
		Globals.instance().curStar = 10;
		// With 10 stars back, the tap buys skill 1 (1500 − 800 = 700 gold, 9 stars); the second
		// tap wants 1600 gold and asks for more.
		Tap(room.m_towerUpgrade);
		Tap(room.m_towerUpgrade);
		Assert.Equal("moreGold", AskedFor());
		PopupOkCancel.instance().on_btn_cancel();

		// The unit tab: Meteor skill 2 at level 2 sells its last level for 20 gems and 3 stars.
		Tap(room.m_unitBody.transform.parent.Find("Tabs/Unit").GetComponent<Toggle>());
		Assert.True(room.m_unitBody.activeSelf);
		Assert.False(room.m_unitUpgrade.interactable);	// Hon skill 0 shown: no material 1 left
		Tap(room.m_upgradeUnits[1].m_upgradeSkills[0].GetComponent<Button>());
		room.on_btn_unit_upgrade();						// Meteor skill 0: no material 1
		Assert.Equal(0, Level(0, "Meteor"));
		Tap(room.m_upgradeUnits[1].m_upgradeSkills[2].GetComponent<Button>());
		Globals.instance().curStar = 2;
		// The last Meteor level costs 3 stars and 2 are too few, so both the level and the gems
		// stay unchanged.
		room.on_btn_unit_upgrade();						// a star short
		Assert.Equal(2, Level(2, "Meteor"));
		Assert.Equal(100, (int)Globals.instance().curGems);
		Globals.instance().curStar = 9;
		// With 9 stars the purchase goes through: 100 − 20 = 80 gems and 9 − 3 = 6 stars.
		Tap(room.m_unitUpgrade);

		// Reloading proves every accepted purchase was saved and every refused one left no trace.
		DataManager.instance().load_data();
		Assert.Equal(1, Level(0, "Barrack"));
		Assert.Equal(1, Level(1, "Barrack"));
		Assert.Equal(3, Level(2, "Meteor"));
		Assert.Equal(0, Count(1, "Material"));
		Assert.Equal(700, (int)Globals.instance().curGold);
		Assert.Equal(6, (int)Globals.instance().curStar);
		Assert.Equal(80, (int)Globals.instance().curGems);
		Assert.Equal("3/3", room.m_upgradeUnits[1].m_upgradeSkills[2].m_txtLevel.text);
	}
}
