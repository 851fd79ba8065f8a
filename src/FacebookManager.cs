/*
 * Sends analytics events to the Facebook SDK from one persistent component. instance() creates
 * that component on first use, and Awake and OnApplicationPause start the SDK if needed and then
 * activate the app. Each Report method silently drops its event while FB is not initialized, so
 * calls made before the asynchronous FB.Init callback fires are lost rather than queued. After the
 * component is destroyed, instance() returns null for the rest of the run, so callers must check
 * for null.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FacebookManager : StaticObject
{
	/// <summary>
	/// Set in OnDestroy and never cleared, so no new instance is created during or after shutdown.
	/// </summary>
	static bool s_appIsQuitting = false;

    static FacebookManager s_instance;
    public static FacebookManager instance()
    {
        if (s_appIsQuitting)
            return null;

        if (null == s_instance)
        {
            // AddComponent runs Awake at once, so the StaticObject name check and FB setup happen
            // before the instance is returned.
            s_instance = new GameObject("FacebookManager").AddComponent(typeof(FacebookManager)) as FacebookManager;
        }

        return s_instance;
    }

    void Awake()
    {
		// If an object with the same name already exists, this one is marked for destruction, but
		// the FB setup below still runs because _Awake does not stop this method.
		_Awake ();

        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            //Handle FB.Init
            FB.Init(() => {
                FB.ActivateApp();
            });
        }
    }
	
	void OnApplicationPause( bool pause )
	{
		// Only a resume re-activates the app; pausing does nothing.
		if( pause == false )
		{
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                //Handle FB.Init
                FB.Init(() => {
                    FB.ActivateApp();
                });
            }
		}
	}

    void OnDestroy()
    {
        s_appIsQuitting = true;
	}

	//구매 리포트
	public void ReportPurchase( string packageName, float priceAmount, string priceCurrency )
	{
        if (!FB.IsInitialized)
        {
            return;
        }

        // packageName is not passed on; only the amount and currency are logged.
        FB.LogPurchase(priceAmount, priceCurrency, null);
    }

	public void ReportSpentCredits( string storeItem, int numGold )
	{
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
        tParam["purchased_item"] = storeItem;

        // The gold count becomes the event's value under the name "spent_gems".
        FB.LogAppEvent(
		    "spent_gems",
		    (float)numGold, tParam);
	}
	
	public void ReportSpentGolds( string storeItem, int numGold )
	{
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
		tParam ["spent_for"] = storeItem;

        FB.LogAppEvent(
			"spent_golds",
		    (float)numGold, tParam);
	}

	//아이템 리포트
	public void ReportUsedItem( string usedItem, int count, string difficulty, int nLevel, int nWave )
	{
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
        tParam["item_name"] = usedItem;

        // Each call counts as one use whatever count is; only the item name is attached, and
        // difficulty, level and wave are not sent.
        FB.LogAppEvent( "used_item", 1, tParam );
	}

	//레벨 도달
	public void ReportAchievedLevel(string difficulty, int nLevel) {
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
        tParam["difficulty"] = difficulty;
        tParam["level"] = nLevel;

        FB.LogAppEvent( "achieved_level", 1, tParam );
		// Sends a second event with no parameters whose name carries the level, so nLevel 7 gives
		// "achieved_level_7" and each level can be counted by event name.
		FB.LogAppEvent( "achieved_level_" + nLevel, 1, null );
	}

	public void ReportInfinityReward(int nWave) {
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
        tParam["wave"] = nWave;

        FB.LogAppEvent("infinity_reward", 1, tParam);
    }

	//게임 실패 리포트
	public void ReportLose( string difficulty, int nLevel, int nWave )
	{
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
		tParam ["lose_difficulty"] = difficulty;
		tParam ["lose_level"] = nLevel;
		tParam ["lose_wave"] = nWave;

        // The level is both the event's value and one of its parameters.
        FB.LogAppEvent( "lose_stage", nLevel, tParam );
	}

	//저장 실패 리포트
	public void ReportSaveFail(string file, int version) {
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
        tParam["file"] = file;
        tParam["version"] = version;

        FB.LogAppEvent("fail_to_save", 1, tParam);
    }
	public void ReportSaveFailCloud(string file, string id) {
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> tParam = new Dictionary<string, object>();
        // The file argument is stored under the "platform" key.
        tParam["platform"] = file;
        tParam["userID"] = id;

        FB.LogAppEvent("fail_to_save_cloud", 1, tParam);
    }
}
