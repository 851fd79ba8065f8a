/*
 * Checks loaded tables and helpers against their results. A chest roll is matched against the
 * leaves of its reward tree and then granted, and growth is added to a copy of a fighter's stats.
 * An upgrade count is read back through a popup, the empty text and stage tables are probed, and
 * the prefab pool's timed return is run on EngineHost frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

// Tables, assets and helpers: item, fighter and upgrade tables, hidden resources, the prefab pool.
public class TablesTests
{
	/// <summary>
	/// This collects the non-Group leaves under a node by recursing into each Group. The node
	/// itself is never added, and a node with a null subItem adds nothing.
	/// </summary>
	static void leaves(_SubReward node, List<_SubReward> list)
	{
		if (null == node.subItem)
			return;
		foreach (_SubReward sub in node.subItem)
		{
			if (sub.type == "Group")
				leaves(sub, list);
			else
				list.Add(sub);
		}
	}

	[Fact]
	public void Gold_chest_roll_grants_rewards_from_its_row()
	{
		_ItemInfo chest = ItemInfoLoader.instance().m_items["Gacha"][2];
		List<_SubReward> possible = new List<_SubReward>();
		leaves(chest.reward, possible);

		List<ItemUserData> rewards = chest.get_reward();
		Assert.NotEmpty(rewards);
		foreach (ItemUserData r in rewards)
		{
			// Each roll must match a leaf of the same type and id, with a count between its count
			// and the larger of count and max. A max below count therefore allows only the fixed
			// count.
			Assert.Contains(possible, p => p.type == r.type && p.id == r.id && p.count <= (int)r.cnt && (int)r.cnt <= Math.Max(p.count, p.max));
		}

		UserData user = DataManager.instance().m_userData;
		int gold = Globals.instance().curGold;
		Dictionary<string, int> expected = new Dictionary<string, int>();
		int addGold = 0;
		foreach (ItemUserData r in rewards)
		{
			if (r.type == "Money") { addGold += r.cnt; continue; }
			string key = r.type + r.id;
			// The first time a key appears, its expected value starts from what the user already
			// holds. Repeated rewards of one item then add up on the same key.
			if (!expected.ContainsKey(key))
				expected[key] = (int)user.find_item(r.id, r.type, true).cnt;
			expected[key] += r.cnt;
		}

		user.add_item(rewards);

		Assert.Equal(gold + addGold, (int)Globals.instance().curGold);
		foreach (ItemUserData r in rewards)
		{
			if (r.type != "Money")
				Assert.Equal(expected[r.type + r.id], (int)user.find_item(r.id, r.type, false).cnt);
		}

		// Calendar rows give the same list every time.
		Func<_ItemInfo, string> list = d => string.Join(",", d.get_reward().ConvertAll(r => r.type + r.id + ":" + (int)r.cnt));
		foreach (_ItemInfo day in ItemInfoLoader.instance().m_items["GachaDaily"])
			Assert.Equal(list(day), list(day));
		Assert.Equal(30, ItemInfoLoader.instance().m_items["GachaDaily"].Count);
	}

	[Fact]
	public void Hero_stats_at_growth_level_2_are_base_plus_growth()
	{
		_Fighter hero = FighterInfoLoader.instance().get_data("hero1");
		_UnitStat stat = hero.stat;
		// stat is a copy of the fighter's stats, and growth step 2 is added to that copy; the
		// asserts below show the original arrays are untouched.
		hero.add_growth_data(ref stat, 2);

		Assert.Equal(420f + 80f, stat.fHp[0]);
		Assert.Equal(hero.stat.fAp[0] + hero.growth["ap"][2], stat.fAp[0]);
		Assert.Equal(hero.stat.fApMax[0] + hero.growth["ap_max"][2], stat.fApMax[0]);
		Assert.Equal(hero.stat.fDp[0] + hero.growth["dp"][2], stat.fDp[0]);
		Assert.Equal(420f, hero.stat.fHp[0]);		// the copy has its own arrays
		Assert.Null(stat.fMapMax);					// a physical attacker

		// A soul at level 3 shows its growth step 2 at 30 %.
		_Fighter soul = FighterInfoLoader.instance().get_data("mon3");
		_UnitStat us = new _UnitStat();
		// Starting from an empty stat, the 0.3 factor scales only the growth part, so hp is the
		// base plus 30 % of step 2.
		soul.add_growth_data(ref us, 2, 0.3f);
		Assert.Equal(soul.stat.fHp[0] + soul.growth["hp"][2] * 0.3f, us.fHp[0], 3);
	}

	[Fact]
	public void Hon_slot_upgrades_feed_the_soul_slot_count_of_map_select()
	{
		DataManager.instance().add_upgrade_user_data(0, "Hon", 2);

		GameObject go = new GameObject("popupMapSelect_tables");
		go.SetActive(false);
		PopupMapSelect popup = go.AddComponent<PopupMapSelect>();
		EngineHost.FillBlanks(go);
		go.SetActive(true);		// OnEnable sums the owned "HonSlot" buffs

		FieldInfo field = typeof(PopupMapSelect).GetField("m_honSoltCount", BindingFlags.NonPublic | BindingFlags.Instance);
		// The private count is boxed as an ObscuredInt, so it is unboxed to that type before
		// converting to int; with 2 upgrades the expected count is 1 + 2 = 3.
		Assert.Equal(1 + 2, (int)(ObscuredInt)field.GetValue(popup));
		UnityEngine.Object.Destroy(go);
		EngineHost.Step();
		DataManager.instance().add_upgrade_user_data(0, "Hon", 0);
	}

	[Fact]
	public void Hidden_resources_give_an_empty_text_table_and_no_hell_mode()
	{
		List<string> lines = new List<string>();
		Action<string> onLog = lines.Add;
		EngineHost.log += onLog;
		GameObject go = new GameObject("LocalTextLoader_tables");
		LocalTextLoader texts = go.AddComponent<LocalTextLoader>();
		// The handler is attached only around AddComponent, where the loader reads its table and
		// logs the resource path.
		EngineHost.log -= onLog;

		Assert.Empty(texts.m_localTexts);
		Assert.Equal(string.Empty, texts.get_string("ui_gem"));
		Assert.Contains(lines, l => l.Contains("common/Data/localText"));

		// The key rules, on a table the test fills.
		texts.m_localTexts["ui_hon"] = new _LocalText() { strText = "Soul" };
		texts.m_localTexts["mon3.name"] = new _LocalText() { strText = "Bat" };
		texts.m_localTexts["Chest3.name"] = new _LocalText() { strText = "Gold chest" };
		// HonPiece joins the ui_hon text and the mon<id>.name text, so id 3 gives "Soul: Bat". Hon
		// gives ui_hon alone, and Chest uses Chest<id>.name, which is empty when missing.
		Assert.Equal("Soul: Bat", texts.get_item_name("3", "HonPiece"));
		Assert.Equal("Soul", texts.get_item_name("4", "Hon"));
		Assert.Equal("Gold chest", texts.get_item_name("3", "Chest"));
		Assert.Equal(string.Empty, texts.get_item_name("9", "Chest"));

		// Stage definitions: an empty level, and the Hell mode check finds no level data.
		IEnumerator load = StageInfoLoader.instance().co_load(1, Globals.DIFFICULTY.Story, false);
		while (load.MoveNext()) { }
		Assert.NotNull(StageInfoLoader.instance().m_stage);
		Assert.Empty(StageInfoLoader.instance().m_stage.listWaves);
		Assert.Empty(StageInfoLoader.instance().m_dicName);
		Assert.False(Helper.checkTextFromEncryptedResource2("common/Data/levelData_1HE"));
	}

	[Fact]
	public void Unknown_item_ids_give_an_entry_with_no_id()
	{
		Assert.True(ItemInfoLoader.instance().find_item_by_id(99).id <= 0);
		Assert.True(ItemInfoLoader.instance().find_item_by_id(1, "NoSuchTable").id <= 0);
		Assert.Equal(ItemInfoLoader.ITEM_ID.BIG_BOMB, ItemInfoLoader.instance().find_item_by_id(4).id);
	}

	[Fact]
	public void Pool_takes_an_object_back_after_its_delay_and_hands_it_out_again()
	{
		GameObject prefab = new GameObject("Eff_TablesTest");
		prefab.SetActive(false);
		EngineHost.RegisterAsset("prefab/Effect/Eff_TablesTest", prefab);
		PrefabPool pool = PrefabPool.instance();
		// Speed scales the pool's timers: at 0 a pending return stands still, and at 1 it counts
		// real time.
		pool.set_update_speed(1f);

		GameObject fx = pool.pop_unit("Eff_TablesTest");
		Assert.Equal("Eff_TablesTest(Clone)", fx.name);
		fx.SetActive(true);
		pool.return_to_pool("Eff_TablesTest", fx, 1f);

		pool.set_update_speed(0f);		// paused: the timer stands still
		EngineHost.Run(2f);
		Assert.True(fx.activeSelf);

		pool.set_update_speed(1f);
		EngineHost.Run(0.5f);
		Assert.True(fx.activeSelf);
		// At speed 1, 0.5 + 0.6 = 1.1 seconds passes the one-second delay, so only now is the
		// object deactivated and back in the pool.
		EngineHost.Run(0.6f);
		Assert.False(fx.activeSelf);
		Assert.Same(fx, pool.pop_unit("Eff_TablesTest"));
	}
}
