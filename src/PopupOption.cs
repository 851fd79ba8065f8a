/*
 * Drives the options popup. OnEnable copies the sound and music settings into the toggles, with
 * m_bSkip guarding the handlers, and fills in the version and user ID. It then runs two
 * coroutines: one waits for the update check to finish before setting up the cloud buttons, and
 * the other builds the tip list a frame later. Cloud save and load are interactable only when
 * signed in, online and idle. While a cloud operation runs, a waiting cover shows and a polling
 * coroutine reports the result, then re-evaluates the buttons. The remaining handlers open child
 * popups, platform achievement and leaderboard screens, external pages and interstitial ads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.signal.impl;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using DG.Tweening;
using UnityEngine.Networking;

using UnityEngine.Video;

public class PopupOption : PopupBase 
{
	#region UI-Variable
	public Transform m_root;

	public Toggle m_btnToggleSound;
	public Toggle m_btnToggleMusic;
    public Button m_btnCloudSave;
    public Button m_btnCloudLoad;

    public GameObject m_waiting;
    public GameObject m_cover;

    public GameObject m_coupon;
    public GameObject m_btnGdpr;
    public Text m_id;
    public Text m_version;

    public GameObject m_popupLanguage;
    public GameObject m_popupHelp;
    public DynamicScrollView m_tipList;

    public RectTransform m_nativeExpressAdArea;
	#endregion

	#region Variable
    /// <summary>
    /// Setting Toggle.isOn from code fires its value-changed event. The flag stops the toggle
    /// handlers from flipping Globals while OnEnable syncs the toggles.
    /// </summary>
    bool m_bSkip = false;
    /// <summary>
    /// Language the tip list was last built for; on_btn_help rebuilds the list when the selected
    /// language differs.
    /// </summary>
    private int m_curLanguage = -1;
    #endregion

    void Start()
	{
        if(m_coupon)
            m_coupon.SetActive(true);
    }

	void OnEnable()
	{
        // Shown only in the lobby, and only when the "eu_gdpr" preference is nonzero.
        if (SceneLobby.instance() && m_btnGdpr)
            m_btnGdpr.SetActive(PlayerPrefs.GetInt("eu_gdpr", 0) != 0);

        m_bSkip = true;
        m_btnToggleMusic.isOn = Globals.instance().musicOn;
        // Icons are white when the setting is on and black when it is off; the toggle handlers
        // apply the same rule.
        var image = m_btnToggleMusic.transform.Find("Icon_Music").GetComponent<RawImage>();
        if (m_btnToggleMusic.isOn)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = Color.black;
        }

        m_btnToggleSound.isOn = Globals.instance().soundOn;
        image = m_btnToggleSound.transform.Find("Icon_Sound").GetComponent<RawImage>();
        if (m_btnToggleSound.isOn)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = Color.black;
        }
        m_bSkip = false;

        m_version.text = "Version: " + CurrentBundleVersion.version;
        m_id.text = "ID: " + (string)DataManager.instance().m_secureData.name;

        StartCoroutine(co_enable());
        StartCoroutine(co_enable_2());
    }

    private IEnumerator co_enable()
    {
        if (PopupUpdateApp.instance())
        {
            PopupUpdateApp.instance().check_update_reward();
        }

        // Waits while the update check is still running, so check_cloud_button reads a settled
        // m_network value.
        while (PopupUpdateApp.m_try)
            yield return null;

        if (m_btnCloudSave != null && m_btnCloudLoad != null)
            check_cloud_button();
    }

    private IEnumerator co_enable_2()
    {
        yield return null;

        m_curLanguage = Globals.instance().selectedLanguage;
        refresh_tip_list();
    }

    /// <summary>
    /// Builds the enabled state in order: sign-in first, then network, then an override to false
    /// while a cloud load or save is running, in which case the waiting cover shows and polling
    /// starts.
    /// </summary>
    void check_cloud_button()
    {
        bool bActive = false;
        if (GpgsCloud.instance() != null)
            bActive = GpgsCloud.instance().Authenticated;

        if (!PopupUpdateApp.m_network)
            bActive = false;

        if (DataManager.instance().isLoadCloudData || DataManager.instance().isSaveCloudData)
        {
            m_waiting.SetActive(true);
            m_cover.SetActive(true);

            StartCoroutine(co_check_cloud_working());
            bActive = false;
        }
        else
        {
            m_waiting.SetActive(false);
            m_cover.SetActive(false);
        }

        m_btnCloudSave.interactable = bActive;
        m_btnCloudLoad.interactable = bActive;

        var image = m_btnCloudSave.transform.Find("Raw_Icon").GetComponent<RawImage>();
        if(bActive)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = Color.black;
        }

        image = m_btnCloudLoad.transform.Find("Raw_Icon").GetComponent<RawImage>();
        if (bActive)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = Color.black;
        }

        // The tooltip buttons appear only while cloud is unavailable and lead to
        // on_btn_tooltip_cloud.
        m_btnCloudSave.transform.Find("Button_Tooltip").gameObject.SetActive(!bActive);
        m_btnCloudLoad.transform.Find("Button_Tooltip").gameObject.SetActive(!bActive);
    }

    private IEnumerator co_check_cloud_working()
    {
        // Captured before waiting, because the busy flags are cleared when the operation ends. A
        // failed save shows no message.
        bool bLoad = DataManager.instance().isLoadCloudData;
        while(DataManager.instance().isLoadCloudData || DataManager.instance().isSaveCloudData)
        {
            yield return null;
        }

        if(bLoad)
        {
            if (DataManager.instance().isCloudSuccess)
            {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("loaded_data"), gameObject, false, "successLoad");
            }
            else
            {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("no_saved"), gameObject, false, "failureLoad");
            }
        }
        else if (DataManager.instance().isCloudSuccess)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("saved_data"), gameObject, false, "successSave");
        }

        check_cloud_button();
        // Re-read after the operation, since a cloud load may replace the stored name.
        m_id.text = "ID: " + (string)DataManager.instance().m_secureData.name;
    }

    private void OnDisable()
	{
        if(GoogleAdMob.instance())
            GoogleAdMob.instance().HideNativeExpressAdView();
    }

	public void on_btn_show_option()
	{
		this.gameObject.SetActive(true);
	}

	public void on_btn_close_option()
	{
		this.gameObject.SetActive(false);
	}

	public void on_btn_toggle_music(bool value)
	{
        if (m_bSkip)
            return;

        // Flips the global instead of using value, which relies on OnEnable having synced the
        // toggle with Globals.
        Globals.instance().musicOn = !Globals.instance().musicOn;

        var image = m_btnToggleMusic.transform.Find("Icon_Music").GetComponent<RawImage>();
        if (m_btnToggleMusic.isOn)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = Color.black;
        }

        // Background music is the AudioSource on the main camera.
        if (Globals.instance().musicOn)
			Camera.main.GetComponent<AudioSource>().Play();
		else
			Camera.main.GetComponent<AudioSource>().Stop();
	}

	public void on_btn_toggle_sound(bool value)
	{
        if (m_bSkip)
            return;

        Globals.instance().soundOn = !Globals.instance().soundOn;
        var image = m_btnToggleSound.transform.Find("Icon_Sound").GetComponent<RawImage>();
        if (m_btnToggleSound.isOn)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = Color.black;
        }

        if (SoundPool.instance())
            SoundPool.instance().play_sound("ui_memu_click2");
    }

    public void on_btn_show_language()
    {
        on_show_child(m_popupLanguage);
    }

    public void on_btn_hide_language()
    {
        on_close_child();
    }

    public void on_btn_set_language()
    {
        on_close_child();
    }

    public void on_btn_help()
    {
        // Tips are rebuilt only when the language changed since the last build, then the help
        // child opens.
        if(m_curLanguage != Globals.instance().selectedLanguage)
        {
            refresh_tip_list(0);
            m_curLanguage = Globals.instance().selectedLanguage;
        }

        on_show_child(m_popupHelp);
    }

    public void on_btn_gpgs_cloud_save()
	{
        // The cloud save starts only when the player confirms. The follow-up check_cloud_button
        // shows the cover and starts polling once the save reports itself as busy.
        PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_warning_cloud_save"), gameObject, true, "waringLoad", delegate
        {
            DataManager.instance().save_to_cloud();
            check_cloud_button();
        });
	}

	public void on_btn_gpgs_cloud_load()
	{
        PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_warning_cloud_load"), gameObject, true, "waringLoad", delegate
        {
            DataManager.instance().load_from_cloud();
            check_cloud_button();
        });
    }

    public void on_btn_tooltip_cloud(Transform _pos)
    {
        // The tooltip is fetched as the current popup right after being added, and placed 150
        // units above the pressed button.
        PopupManager.instance().on_add_popup("popupTooltip");

        var p = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
        if (p)
        {
            p.set_key(LocalTextLoader.instance().get_string("need_login_for_cloud"), _pos.position, new Vector3(0, 150), false);
        }
    }

    public void on_btn_google_achievement()
    {
        Social.ShowAchievementsUI();
    }

    public void on_btn_google_leaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void on_btn_service_center()
    {
        // The help-center page opens in Korean for Korean and in English for every other language.
        switch (Globals.instance().selectedLanguage)
        {
            case (int)SystemLanguage.Korean:
                Application.OpenURL("https://velrovo.zendesk.com/hc/ko");
                break;
            default:
                Application.OpenURL("https://velrovo.zendesk.com/hc/en-us");
                break;
        }
    }

    public void on_btn_service_reward()
    {
    }

    public void on_btn_facebook()
    {
        Application.OpenURL("https://www.facebook.com/velrovoplayen");
    }

    public void on_btn_coupon()
    {
    }

    public void on_btn_eu_gdpr()
    {
        PopupManager.instance().on_add_popup("popupGDPR2");
    }

    void refresh_tip_list(int _position = 0)
    {
        if (null == m_tipList)
            return;

        // Collects "loading_ment_1", "loading_ment_2" and so on, stopping at the first empty text.
        // If keys 1 to 12 have text, the list holds 12 tips.
        var list = new List<string>();
        var index = 1;
        var ment = LocalTextLoader.instance().get_string("loading_ment_" + index);
        while(ment != string.Empty)
        {
            list.Add(ment);
            ++index;
            ment = LocalTextLoader.instance().get_string("loading_ment_" + index);
        }

        // The scroll view is sized and built first. The loop then expects one child per tip under
        // its content, in index order.
        m_tipList.m_noOfItems = list.Count;
        m_tipList.initialize_list();

        var items = m_tipList.m_scrollContent.transform;
        for (int i = 0; i < list.Count; ++i)
        {
            var item = items.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;

            item.m_index = i;

            var text = item.transform.Find("Text").GetComponent<Text>();
            if (null != text)
            {
                text.text = list[i];
            }
        }
    }

    public void on_btn_show_ads()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        StartCoroutine(co_show_ads_test());
    }

    IEnumerator co_show_ads_test()
    {
        // An interstitial shows only when ads are enabled and one is loaded. After a 0.4 s delay
        // the coroutine waits until the ad reports it has closed.
        if(GoogleAdMob.instance().isShow())
        {
            if (!GoogleAdMob.instance().IsLoadedInterstitial)
                yield break;

            yield return new WaitForSeconds(0.4f);

            GoogleAdMob.instance().ShowInterstitial();

            while (GoogleAdMob.instance().showInterstitial)
                yield return null;
        }
    }

    public void on_btn_hide_ads()
    {
        SoundPool.instance().play_sound("ui_memu_click2");

        // Hiding destroys the interstitial rather than just hiding it.
        GoogleAdMob.instance().DestoryInterstitial();
    }
}
