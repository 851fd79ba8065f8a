/*
 * Drives the start scene. Awake fixes a 1280-wide resolution, then Start runs its steps in order,
 * each waiting for the one before: cross-promotion fetch, loading visuals, first-run terms and
 * level load, country preference, GDPR check, Play Games sign-in, ad readiness with a reward-video
 * request, optional promotion popups, and finally the touch prompt. on_load_next_scene goes to
 * play on a first run and to the lobby otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GooglePlayGames;
using GooglePlayGames.BasicApi;


public class SceneStartVelrovo : MonoBehaviour
{
	private static SceneStartVelrovo s_instance = null;

	public RawImage m_loadingImage;
	public GameObject m_gauge;
	public Transform m_bar;
	public Text m_txtVersion;
	public Button m_touch;
	public Text m_txtTouch;

	public PopupAcceptTerms m_popupAcceptTerms;
	public PopupCrossPromotion m_popupCrossPromotion;
	public PopupMoreGame m_popupMoreGame;

	bool m_wait = true;
	bool m_play;
	[HideInInspector] public int m_newHeight = 720;

    public static SceneStartVelrovo instance()
    {
        return s_instance;
    }

    void Awake()
	{
		s_instance = this;

		Application.targetFrameRate = Globals.instance().APP_FPS;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Height keeps the screen aspect at width 1280: a 2340x1080 screen gives 1382400 / 2340 =
		// 590 after integer division. Using half of it as orthographic size makes one world unit
		// one layout pixel.
		m_newHeight = (1280 * Screen.height) / Screen.width;
		Screen.SetResolution(1280, m_newHeight, true);
		int halfHeight = m_newHeight / 2;
		Camera.main.orthographicSize = halfHeight;

		DataManager.instance();
		FacebookManager.instance();
	}

	System.Collections.IEnumerator Start()
	{
		// cross promotion
		CpManager.instance().setCrossKind("row", "png", "720");

		RectTransform rtImage = m_loadingImage.GetComponent<RectTransform>();
		// Grows the loading image to 80% of the height while keeping its aspect: 400x300 at height
		// 720 becomes 768x576.
		if (m_newHeight * 0.8f > rtImage.sizeDelta.y )
		{
			float newWidth = rtImage.sizeDelta.x * (m_newHeight * 0.8f) / rtImage.sizeDelta.y;
			rtImage.sizeDelta = new Vector2(newWidth, m_newHeight * 0.8f);
		}

		m_gauge.gameObject.SetActive(true);
		m_bar.DORotate(new Vector3(0.0f, 0.0f, 360.0f), 1.0f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental);

		m_txtVersion.text = "Ver " + CurrentBundleVersion.version;
	
		yield return null;

		if( Globals.instance().firstRun )
		{
			if( Application.systemLanguage == SystemLanguage.Korean )
			{
				PopupManager.instance().on_add_popup("popupAcceptTerms");
				while( m_popupAcceptTerms.accepted == false )
					yield return null;
				PopupManager.instance().on_close_one_popup(false);
			}

			Globals.instance().m_level = 1;
			yield return StartCoroutine(StageInfoLoader.instance().co_load(Globals.instance().m_level, Globals.instance().m_eDifficulty, true));
			// m_play sends the first touch straight to the play scene with the level just loaded.
			m_play = true;
			Globals.instance().firstRun = false;
		}

		// Stored lowercase, with "empty" for an unknown country, for CpManager's request on later
		// launches.
		if (PlayerPrefs.GetString("country") == string.Empty)
		{
			string country = Helper.get_country_code();
			if (country == string.Empty)
			{
				country = "empty";
			}
			PlayerPrefs.SetString("country", country.ToLower());
		}

		PopupGDPR1.instance().on_check_eu_gdpr();
		while (PopupGDPR1.instance().isShow)
		{
			yield return null;
		}

		// google play register request
		m_wait = true;
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
				.Build();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();
		// The callback clears m_wait whether sign-in succeeds or fails, so the wait below ends
		// once it answers.
		Social.localUser.Authenticate(OnAuthenticateHandler);

		while (GoogleAdMob.instance().isStarted() == false)
		{
			yield return null;
		}

		// ## RewardVideoAD Init
		request_reward_vedio();

		while (m_wait)
		{
			yield return null;
		}

		// cross promotion
		if(Globals.instance().get_clear_state_star(6) > 0 )
		{
			// Promotions run only when get_clear_state_star(6) is above zero, and the
			// cross-promotion popup appears only if the more-games popup did not show.
			m_popupMoreGame.m_checkRate = true;
			PopupManager.instance().on_add_popup("popupMoreGame");
			while (m_popupMoreGame.working)
			{
				yield return null;
			}

			if (m_popupMoreGame.isShowed == false)
			{
				m_popupCrossPromotion.on_check();
				while (m_popupCrossPromotion.working)
				{
					yield return null;
				}
			}
		}

		m_gauge.gameObject.SetActive(false);
		m_touch.gameObject.SetActive(true);
		m_txtTouch.DOFade(0.5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
	}

	void Update()
	{
		// Back closes the cross-promotion popup first; otherwise it starts from the more-games
		// popup.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if( m_popupCrossPromotion.working )
			{
				m_popupCrossPromotion.on_btn_close_cross_promotion();
			}
			else if( m_popupMoreGame.working )
			{
				m_popupMoreGame.on_btn_start();
			}
		}
	}
 
	void OnAuthenticateHandler(bool result, string errorMessage)
	{
		if (result)
		{
			Debug.Log("pgs logined~");
		}
		else
		{
			Debug.Log("pgs login failed! : " + errorMessage);
		}

		m_wait = false;
	}

	/// <summary>
	/// Both paths load tower and fighter info, and the play path also loads the stage bundle for
	/// m_level.
	/// </summary>
	public void on_load_next_scene()
	{
		if (m_play == true)
		{
			m_touch.gameObject.SetActive(false);
			TowerInfoLoader.instance().load();
			FighterInfoLoader.instance().load();
			BundleManager.instance().load_stage("stage/stage" + Globals.instance().m_level);

			SceneManager.LoadSceneAsync("play");

		}
		else
		{
			m_touch.gameObject.SetActive(false);
			TowerInfoLoader.instance().load();
			FighterInfoLoader.instance().load();
			SceneManager.LoadSceneAsync("lobbyVelrovo");
		}
	}
	private void request_reward_vedio()
	{
		// only when an ad can be requested
		if (GoogleAdMob.instance().HasRequestRewardVideo == false && GoogleAdMob.instance().showRewardVideo == false)
		{
			GoogleAdMob.instance().RequestRewardBasedVideo();
		}
	}
}
