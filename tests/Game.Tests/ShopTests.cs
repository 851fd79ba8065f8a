/*
 * Drives the shop popup through the lobby scene and checks that each purchase charges the right
 * currency, grants the goods and persists them across a reload. The constructor snapshots gems,
 * gold, items, units and m_seure, and Dispose restores and saves them after unloading the scene,
 * so tests on the shared singletons leave no trace; Dispose also fails any test whose engine log
 * gained a line starting with "Error". OpenStore is the common entry: it sets the balance, loads
 * the lobby, opens the store and returns the popup, row handlers then take a row transform, and
 * Asked closes the message box a purchase put up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

// Shop and chests: buying with gems and gold, gem purchases, chests and the free bomb, through
// the store as the lobby opens it (PopupShop.on_btn_s_go_shop_gems) and the rows' own handlers.
public class ShopTests : IDisposable
{
	/// <summary>
	/// Player state captured before each test and written back by Dispose.
	/// </summary>
	readonly int m_gems, m_gold;
	readonly List<ItemUserData> m_items = new List<ItemUserData>();
	readonly List<UnitUserData> m_units = new List<UnitUserData>();
	readonly Dictionary<string, ObscuredString> m_seure;
	readonly List<string> m_log = new List<string>();

	public ShopTests()
	{
		SceneBuilder.RegisterAll();
		Globals g = Globals.instance();
		UserData u = DataManager.instance().m_userData;
		m_gems = g.curGems;
		m_gold = g.curGold;
		// New objects are copied in, so later changes to the live lists never reach the snapshot.
		u.m_listItem.ForEach(i => m_items.Add(new ItemUserData(i.id, i.type, i.cnt, 0)));
		u.m_listUnit.ForEach(i => m_units.Add(new UnitUserData(i.id, i.type, i.gExp, i.gLv)));
		m_seure = new Dictionary<string, ObscuredString>(u.m_seure);
		LocalTextLoader.instance();		// its table is hidden: it logs that error once, before the log is watched
		EngineHost.log += m_log.Add;
	}

	public void Dispose()
	{
		EngineHost.log -= m_log.Add;
		// The static flags are reset so the next test starts unpaid and with the free bomb closed.
		BillingHost.answerPaid = false;
		PopupShop.m_isOpenFreeBomb = false;
		// Loading an empty scene tears down the lobby and store before the saved data is restored
		// underneath them.
		EngineHost.RegisterScene("ShopTestsEmpty", () => { });
		SceneManager.LoadScene("ShopTestsEmpty");
		EngineHost.Step();

		DataManager dm = DataManager.instance();
		dm.m_userData.m_listItem = m_items;
		dm.m_userData.m_listUnit = m_units;
		dm.m_userData.m_seure = m_seure;
		// The restored lists are marked dirty and written with both save calls so storage matches
		// the snapshot.
		dm.m_userData.m_dirty5 = true;
		dm.save_etc();
		dm.save_etc_data3(true);
		Globals.instance().curGems = m_gems;
		Globals.instance().curGold = m_gold;
		Assert.DoesNotContain(m_log, l => l.StartsWith("Error"));
	}

	static PopupShop OpenStore(int gems, int gold)
	{
		Globals.instance().curGems = gems;
		Globals.instance().curGold = gold;
		SceneManager.LoadScene(LobbyScene.NAME);
		// Time is run so the lobby can start and the store popup can finish opening before its
		// name is checked.
		EngineHost.Run(1f);
		PopupShop.on_btn_s_go_shop_gems();
		EngineHost.Run(1.5f);
		Assert.Equal("popupStore", PopupManager.instance().curPopup.name);
		return PopupShop.instance();
	}

	static Transform Row(DynamicScrollView list, int i)
	{
		// Row i is the i-th child of the list's scroll content.
		return list.m_scrollContent.transform.GetChild(i);
	}

	static int Count(int id, string type)
	{
		ItemUserData item = DataManager.instance().m_userData.find_item(id, type, false);
		// An item the player does not own counts as 0.
		return null == item ? 0 : (int)item.cnt;
	}

	// The message box the shop opened, closed again.
	static void Asked(string name)
	{
		Assert.Equal(name, PopupManager.instance().curPopup.name);
		PopupOkCancel.instance().on_btn_cancel();
	}

	[Fact]
	public void Gold_for_gems_charges_nSale_adds_gold_and_bonus_and_saves()
	{
		PopupShop shop = OpenStore(100, 0);
		// Gems become 100 - 45 = 55 and gold 5000 + 500 = 5500; the reload proves both were saved.
		shop.on_btn_shop_gold_list(Row(shop.m_goldList, 1));	// 5000 + 500 gold for 45 gems
		Asked("popupGoldBuy");
		DataManager.instance().load_data();
		Assert.Equal(55, (int)Globals.instance().curGems);
		Assert.Equal(5500, (int)Globals.instance().curGold);

		// Only 55 gems remain for a 100-gem row, so the shop asks for more and nothing changes.
		shop.on_btn_shop_gold_list(Row(shop.m_goldList, 2));	// 100 gems: too few
		Asked("moreJade");
		Assert.Equal(55, (int)Globals.instance().curGems);
		Assert.Equal(5500, (int)Globals.instance().curGold);
	}

	[Fact]
	public void In_game_item_for_gems_adds_the_rows_quantity_and_saves()
	{
		PopupShop shop = OpenStore(100, 0);
		int had = Count(1, "InGame");
		shop.on_btn_shop_item_list(Row(shop.m_itemList, 1));	// five of item 1 for 40 gems
		Asked("popupItemBuy");
		DataManager.instance().load_data();
		Assert.Equal(had + 5, Count(1, "InGame"));
		// Gems become 100 - 40 = 60.
		Assert.Equal(60, (int)Globals.instance().curGems);
	}

	[Fact]
	public void Hero_for_gems_is_owned_its_buy_button_hides_and_it_is_saved()
	{
		// Heroes above 1 are removed so the hero 2 row starts with its Buy button shown.
		DataManager.instance().m_userData.m_listUnit.RemoveAll(u => u.type == "Hero" && u.id > 1);
		PopupShop shop = OpenStore(400, 0);
		Transform row = Row(shop.m_heroList, 0);				// hero 2 for 300 gems
		Assert.True(row.Find("Buy").gameObject.activeSelf);
		shop.on_btn_shop_hero_list(row);
		Asked("popupHeroBuy");
		Assert.False(row.Find("Buy").gameObject.activeSelf);
		shop.on_btn_shop_hero_list(Row(shop.m_heroList, 1));	// hero 3 for 500: too few
		Asked("moreJade");

		DataManager.instance().load_data();
		Assert.NotNull(DataManager.instance().get_unit_user_data(2, "Hero"));
		Assert.Null(DataManager.instance().get_unit_user_data(3, "Hero"));
		// Gems become 400 - 300 = 100; the failed buy left hero 3 unsaved.
		Assert.Equal(100, (int)Globals.instance().curGems);
	}

	[Fact]
	public void Gems_for_money_credit_nothing_unpaid_and_the_rows_gems_once_when_paid()
	{
		PopupShop shop = OpenStore(10, 0);
		Assert.NotNull(IapManager.instance().GetProductInfo("gem_500"));
		shop.on_btn_shop_gem_list(Row(shop.m_gemList, 1));		// "gem_500": 500 + 50 gems
		// The billing host answers unpaid by default, so the balance stays 10 and a "Not paid"
		// line is logged.
		Assert.Equal(10, (int)Globals.instance().curGems);
		Assert.Contains(m_log, l => l.StartsWith("Not paid for gem_500"));

		BillingHost.answerPaid = true;
		shop.on_btn_shop_gem_list(Row(shop.m_gemList, 1));
		// The steps let the paid purchase complete; gems become 10 + 500 + 50 = 560, credited
		// once.
		EngineHost.Step(5);
		DataManager.instance().load_data();
		Assert.Equal(560, (int)Globals.instance().curGems);
		Assert.Contains(m_log, l => l.StartsWith("FB.LogPurchase"));
	}

	static List<ItemUserData> Rewards()
	{
		// Reflection reads the chest popup's private reward list, which is already filled before
		// the box is opened.
		FieldInfo f = typeof(PopupOpenChest).GetField("m_rewards", BindingFlags.NonPublic | BindingFlags.Instance);
		return (List<ItemUserData>)f.GetValue(PopupOpenChest.instance());
	}

	// Opens the chest the shop put up; the rolled rewards must be granted and saved on top of the price.
	static void OpenChestAndCheck(int gems, int gold)
	{
		Assert.Equal("popupOpenChest", PopupManager.instance().curPopup.name);
		EngineHost.Run(1.1f);
		List<ItemUserData> rewards = Rewards();
		Dictionary<string, int> expected = new Dictionary<string, int>();
		foreach (ItemUserData r in rewards)
		{
			// Money adds to the expected gold and Cash to the expected gems; any other reward
			// expects its current count plus the reward, added up when the same item appears
			// twice.
			if (r.type == "Money") gold += r.cnt;
			else if (r.type == "Cash") gems += r.cnt;
			else expected[r.type + r.id] = (expected.ContainsKey(r.type + r.id) ? expected[r.type + r.id] : Count(r.id, r.type)) + r.cnt;
		}
		PopupOpenChest.instance().on_btn_open_box();
		EngineHost.Run(4f);
		PopupOpenChest.instance().on_btn_close();
		Assert.Equal("popupStore", PopupManager.instance().curPopup.name);

		DataManager.instance().load_data();
		Assert.Equal(gems, (int)Globals.instance().curGems);
		Assert.Equal(gold, (int)Globals.instance().curGold);
		foreach (ItemUserData r in rewards)
			if (expected.ContainsKey(r.type + r.id))
				Assert.Equal(expected[r.type + r.id], Count(r.id, r.type));
	}

	[Fact]
	public void Silver_chests_cost_1000_2000_3000_gold_three_a_day_and_the_count_resets_next_day()
	{
		UserData u = DataManager.instance().m_userData;
		// The last silver day is set to yesterday with the daily limit used up, so opening the
		// store must reset the count to 0.
		u.m_seure["silverTime"] = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
		u.m_seure["silverCount"] = "3";
		PopupShop shop = OpenStore(0, 2500);
		Assert.Equal(0, (int)SceneLobby.instance().m_silverChestCount);

		// Closing the chest before opening it costs nothing.
		shop.on_btn_silver_chest();
		EngineHost.Run(1.1f);
		PopupOpenChest.instance().on_btn_close();
		Assert.Equal(2500, (int)Globals.instance().curGold);

		shop.on_btn_silver_chest();
		// The first chest costs 1000: 2500 - 1000 = 1500 gold, plus any gold rolled.
		OpenChestAndCheck(0, 1500);
		Globals.instance().curGold = 1999;
		shop.on_btn_silver_chest();								// the second costs 2000
		Asked("moreGold");
		Assert.Equal(1999, (int)Globals.instance().curGold);
		Globals.instance().curGold = 5000;
		shop.on_btn_silver_chest();
		// The second chest costs 2000: 5000 - 2000 = 3000.
		OpenChestAndCheck(0, 3000);
		Globals.instance().curGold = 5000;
		shop.on_btn_silver_chest();
		// The third chest costs 3000: 5000 - 3000 = 2000.
		OpenChestAndCheck(0, 2000);

		Assert.Equal("3", (string)DataManager.instance().m_userData.m_seure["silverCount"]);
		Assert.False(shop.m_btnSilverChest.interactable);
		shop.on_btn_silver_chest();								// a fourth today: nothing opens
		Assert.Equal("popupStore", PopupManager.instance().curPopup.name);
	}

	[Theory]
	[InlineData(true, 600)]
	[InlineData(false, 1300)]
	public void Gold_and_ghost_chests_charge_their_gems_and_grant_the_rolled_rewards(bool goldChest, int price)
	{
		// One gem short of the price, the shop asks for more gems and charges nothing.
		PopupShop shop = OpenStore(price - 1, 0);
		Action open = goldChest ? shop.on_btn_gold_chest : shop.on_btn_ghost_chest;
		open();
		Asked("moreJade");
		Assert.Equal(price - 1, (int)Globals.instance().curGems);

		Globals.instance().curGems = price + 5;
		open();
		// With price + 5 gems, 5 remain after the charge, plus any gems rolled.
		OpenChestAndCheck(5, 0);
	}

	[Fact]
	public void Free_bomb_when_its_timer_is_done_grants_item_7_restarts_the_timer_then_shows_the_ad()
	{
		// With no FreeBomb entry the timer counts as done, so the button becomes available.
		DataManager.instance().m_userData.m_seure.Remove("FreeBomb");
		PopupShop shop = OpenStore(0, 0);
		EventPeriodTime timer = SceneLobby.instance().m_freeBombTime;
		// RunUntil returns false if the condition is not met within the time given.
		Assert.True(EngineHost.RunUntil(() => timer.get_left_time() <= 0f && shop.m_btnFreeBomb.interactable, 5f));
		int had = Count(7, "InGame");

		shop.on_btn_free_bomb();
		Assert.True(EngineHost.RunUntil(() => timer.m_saved, 5f));
		Assert.Equal("popupGetItem", PopupManager.instance().curPopup.name);
		// The timer restarted, so over 590 seconds are left.
		Assert.True(timer.get_left_time() > 590f);
		// The ad must wait until the reward message is dismissed.
		Assert.DoesNotContain(m_log, l => l.Contains("interstitial shown"));

		PopupOkCancel.instance().on_btn_ok();
		EngineHost.Step(5);
		Assert.Contains(m_log, l => l.Contains("interstitial shown"));
		Assert.False(PopupShop.m_isOpenFreeBomb);
		Assert.False(shop.m_btnFreeBomb.interactable);

		DataManager.instance().load_data();
		Assert.Equal(had + 1, Count(7, "InGame"));
		Assert.True(DataManager.instance().m_userData.m_seure.ContainsKey("FreeBomb"));

		// The store closed while the message is up: the button still comes back with its timer.
		DataManager.instance().m_userData.m_seure.Remove("FreeBomb");
		// Removing the entry and refreshing the lobby readies the bomb again for the second half.
		SceneLobby.instance().update_ui();
		Assert.True(EngineHost.RunUntil(() => shop.m_btnFreeBomb.interactable, 5f));
		shop.on_btn_free_bomb();
		Assert.True(EngineHost.RunUntil(() => timer.m_saved, 5f));
		shop.on_btn_close_store();
		PopupOkCancel.instance().on_btn_ok();
		DataManager.instance().m_userData.m_seure.Remove("FreeBomb");
		SceneLobby.instance().update_ui();
		// Reopening the store after closing it while the message was up must still bring the
		// button back.
		PopupShop.on_btn_s_go_shop_gems();
		Assert.True(EngineHost.RunUntil(() => shop.m_btnFreeBomb.interactable, 5f));
	}
}
