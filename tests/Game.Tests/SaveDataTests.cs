/*
 * Checks that player progress written through DataManager and Globals survives a reload, and pins
 * down the rules for saving stars, unit records, scaled rewards, deleting food and an iCloud load
 * with nothing fetched. All tests share the singleton instances, so each one first resets the
 * fields it asserts on instead of expecting a fresh state.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

// Save data: DataManager and the player's records persist.
public class SaveDataTests
{
	[Fact]
	public void Progress_persists_across_a_fresh_load()
	{
		Globals g = Globals.instance();
		DataManager dm = DataManager.instance();
		// The starting Food count is read first because the shared save may already hold food, so
		// the final check is relative.
		int food = (int)dm.m_userData.find_item(5, "Food", true).cnt;

		g.curGems = 1234;
		g.curGold = 567;
		UnitUserData hero = dm.get_unit_user_data(1, "Hero", true);
		hero.gLv = 3;
		// The dirty flag is raised before save_etc, as the shop teardown also does when it writes
		// units and items back.
		dm.m_userData.m_dirty5 = true;
		dm.m_userData.add_item(5, "Food", 4);
		dm.save_etc();

		// Unsaved local values must not survive the load.
		g.Set_curGems(0);
		g.Set_curGold(0);
		hero.gLv = 0;

		// The zeros set above are unsaved, so the values after this call can only have come from
		// storage.
		dm.load_data();

		Assert.True(dm.m_isLoaded);
		Assert.Equal(1234, (int)g.curGems);
		Assert.Equal(567, (int)g.curGold);
		Assert.Equal(3, (int)dm.get_unit_user_data(1, "Hero").gLv);
		// The 4 food were added before save_etc, so the reloaded count is the starting count plus
		// 4.
		Assert.Equal(food + 4, (int)dm.m_userData.find_item(5, "Food", false).cnt);
	}

	[Fact]
	public void Save_star_records_first_clears_and_better_replays()
	{
		Globals g = Globals.instance();
		DataManager.instance().m_userData.m_listClearedStage.Clear();
		g.Set_curStar(0);
		g.Set_curTrophy(0);

		g.m_level = 1;
		g.save_star(3);			// first clear at 3: +3 stars and a trophy
		g.m_level = 2;
		g.save_star(1);			// first clear at 1: +1 star
		g.save_star(2);			// better replay: only the difference
		g.m_level = 4;
		g.save_star(3);			// two past the list: ignored

		// Stars are 3 + 1 + (2 - 1) = 5; only the first clear at 3 stars gave a trophy.
		Assert.Equal(5, (int)g.curStar);
		Assert.Equal(1, (int)g.curTrophy);
		// Two stages are cleared, so the next map is 3, and set_last_map_id moves m_level there.
		Assert.Equal(3, g.get_last_map_id());
		g.set_last_map_id();
		Assert.Equal(3, (int)g.m_level);

		DataManager.instance().load_data();
		List<_DataIC> stages = DataManager.instance().m_userData.m_listClearedStage;
		// Level 4 was ignored, so only two records exist, and level 2 keeps its best replay of 2.
		Assert.Equal(2, stages.Count);
		Assert.Equal(2, (int)stages[1].cnt);
		Assert.Equal(5, (int)g.curStar);
	}

	[Fact]
	public void Get_unit_user_data_creates_an_empty_record_only_when_asked()
	{
		DataManager dm = DataManager.instance();
		// Any leftover Pet 9 from an earlier run is removed so the first lookup can return null.
		dm.m_userData.m_listUnit.RemoveAll(u => u.id == 9 && u.type == "Pet");

		Assert.Null(dm.get_unit_user_data(9, "Pet"));
		UnitUserData made = dm.get_unit_user_data(9, "Pet", true);
		Assert.Equal(0, (int)made.gLv);
		Assert.Same(made, dm.get_unit_user_data(9, "Pet"));

		// A record at gLv 0 is not owned: add_unit replaces it.
		dm.m_userData.add_unit(new UnitUserData(9, "Pet", 0, 1));
		Assert.Equal(1, (int)dm.get_unit_user_data(9, "Pet").gLv);
	}

	[Fact]
	public void Add_item_scales_reward_counts_by_the_rate()
	{
		UserData ud = DataManager.instance().m_userData;
		ItemUserData material = ud.find_item(3, "Material", true);
		material.cnt = 0;
		Globals.instance().Set_curGold(0);
		List<ItemUserData> rewards = new List<ItemUserData> {
			new ItemUserData(3, "Material", 3, 0), new ItemUserData(1, "Money", 1000, 0) };

		ud.add_item(rewards, 0.5f);

		// Material gets 3 × 0.5 = 1.5, rounded up to 2; Money goes to gold as 1000 × 0.5 = 500.
		Assert.Equal(2, (int)material.cnt);		// 1.5 rounds up
		Assert.Equal(500, (int)Globals.instance().curGold);
		// The reward list passed in keeps its unscaled counts.
		Assert.Equal(3, (int)rewards[0].cnt);
	}

	[Fact]
	public void Delete_food_takes_the_picked_counts_from_owned_food()
	{
		UserData ud = DataManager.instance().m_userData;
		ud.find_item(1, "Food", true).cnt = 5;
		ud.find_item(2, "Food", true).cnt = 2;

		// The hero room works on copies until it commits.
		ud.get_item_list("Food").Find(f => f.id == 1).cnt = 0;
		// get_item_list hands out copies, so zeroing one leaves the stored count at 5.
		Assert.Equal(5, (int)ud.find_item(1, "Food", false).cnt);

		ud.delete_food(new List<ItemUserData> { new ItemUserData(1, "Food", 3, 0), new ItemUserData(2, "Food", 2, 0) });

		// Food 1 drops from 5 to 5 - 3 = 2; food 2 reaches 0 and leaves the list.
		Assert.Equal(2, (int)ud.find_item(1, "Food", false).cnt);
		Assert.DoesNotContain(ud.get_item_list("Food"), f => f.id == 2);
	}

	[Fact]
	public void ICloud_load_of_a_save_not_fetched_answers_with_no_data_and_no_later_key_reply_reaches_it()
	{
		GameObject obj = new GameObject("iCloud");
		iOS_iCloud cloud = obj.AddComponent<iOS_iCloud>();
		// One engine step lets the new component start before it is used.
		EngineHost.Step();
		cloud.save_data("other_key", Encoding.UTF8.GetBytes("other"));
		List<string> got = new List<string>();

		cloud.Load("never_fetched", d => got.Add(null == d ? "none" : Encoding.UTF8.GetString(d)));
		// A reply for another key must not reach the load that already answered, so got holds
		// exactly one "none".
		iCloudManager.Instance.RequestDataForKey("other_key");

		Assert.Equal(new[] { "none" }, got);
		Assert.False(cloud.m_isWorking);
		Object.Destroy(obj);
		EngineHost.Step();
	}
}
