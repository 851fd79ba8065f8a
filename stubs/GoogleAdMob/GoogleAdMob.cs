// Stand-in for the game's AdMob wrapper (ad service, not rebuilt). Written from its callers: the SDK
// is ready at once, a requested interstitial or rewarded video loads at once, and a shown ad is on
// screen for one frame and then closes by itself (a video with its reward earned). Nothing fails.
// Closing an interstitial early with DestoryInterstitial (spelled so by the game) counts as
// cancelled. Banners are not shown, so hiding one only logs.
using System.Collections;
using UnityEngine;

public class GoogleAdMob : MonoBehaviour
{
	static GoogleAdMob s_instance;
	public static GoogleAdMob instance()
	{
		if (s_instance == null)
		{
			GameObject obj = new GameObject("GoogleAdMob");
			DontDestroyOnLoad(obj);
			s_instance = obj.AddComponent(typeof(GoogleAdMob)) as GoogleAdMob;
		}
		return s_instance;
	}

	Coroutine m_closing;

	// Interstitial: requested (pending or loaded), loaded, on screen, last load failed, closed early.
	public bool HasRequestInterstitial { get; private set; }
	public bool IsLoadedInterstitial { get; private set; }
	public bool showInterstitial { get; private set; }
	public bool HasError { get; private set; }
	public bool HasCanceled { get; private set; }

	// Rewarded video: requested, loaded, on screen, last load failed, last one earned its reward.
	public bool HasRequestRewardVideo { get; private set; }
	public bool IsLoadedRewardVideo { get; private set; }
	public bool showRewardVideo { get; private set; }
	public bool HasErrorRewardVideo { get; private set; }
	public bool enableReward { get; private set; }

	public bool isStarted()
	{
		return true;
	}

	// Ads are enabled.
	public bool isShow()
	{
		return true;
	}

	public void RequestInterstitial(bool flag = false)
	{
		HasRequestInterstitial = true;
		IsLoadedInterstitial = true;
		HasError = false;
	}

	public void ShowInterstitial()
	{
		if (!IsLoadedInterstitial || showInterstitial)
			return;
		Debug.Log("GoogleAdMob: interstitial shown");
		IsLoadedInterstitial = false;
		HasCanceled = false;
		showInterstitial = true;
		m_closing = StartCoroutine(co_close_interstitial());
	}

	IEnumerator co_close_interstitial()
	{
		yield return null;
		m_closing = null;
		close_interstitial();
	}

	void close_interstitial()
	{
		showInterstitial = false;
		HasRequestInterstitial = false;
		IsLoadedInterstitial = false;
	}

	public void DestoryInterstitial()
	{
		if (showInterstitial)
		{
			HasCanceled = true;
			if (m_closing != null)
				StopCoroutine(m_closing);
			m_closing = null;
		}
		close_interstitial();
	}

	public void RequestRewardBasedVideo()
	{
		HasRequestRewardVideo = true;
		IsLoadedRewardVideo = true;
		HasErrorRewardVideo = false;
	}

	public void ShowRewardBasedVideo()
	{
		if (!IsLoadedRewardVideo || showRewardVideo)
			return;
		Debug.Log("GoogleAdMob: reward video shown");
		IsLoadedRewardVideo = false;
		enableReward = false;
		showRewardVideo = true;
		StartCoroutine(co_close_reward_video());
	}

	IEnumerator co_close_reward_video()
	{
		yield return null;
		enableReward = true;
		showRewardVideo = false;
		HasRequestRewardVideo = false;
	}

	public void HideNativeExpressAdView()
	{
		Debug.Log("GoogleAdMob: HideNativeExpressAdView");
	}
}
