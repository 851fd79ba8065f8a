/*
 * Shows one cached promotion image from CpManager as a full-screen popup and opens its store page
 * when asked. on_check starts co_check, which waits one second, picks the current rotation entry,
 * loads its file, scales it and reveals m_root, then advances the rotation. working stays true
 * until the popup closes or is disabled, and the start scene polls it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class PopupCrossPromotion : PopupBase
{
    public GameObject m_root;

    public RawImage m_rawCrossPromotion;
    private bool m_isShowed = false;
    public bool isShowed { get { return m_isShowed; } }

    private string m_crossPromotionID = string.Empty;
    [HideInInspector]public bool m_showed = false;

    private bool m_working = false;
    public bool working { get { return m_working; } }

    void Start()
    {
    }

    /// <summary>
    /// Clearing working here also ends the start scene's wait if the object is deactivated some
    /// other way.
    /// </summary>
    void OnDisable()
	{
        m_working = false;
    }

    public void on_check()
    {	
        m_root.SetActive(false);
    	// The object must be active before StartCoroutine, since Unity cannot start coroutines on
    	// an inactive object; m_root stays hidden until an image is ready.
    	gameObject.SetActive(true);
        m_isShowed = false;
        m_working = true;
    	StartCoroutine(co_check());
    }

	System.Collections.IEnumerator co_check()
	{
        yield return new WaitForSeconds(1.0f);

        if (CpManager.instance().isCrossOn)
        {
            int maxSize = CpManager.instance().m_listFile.Count;
            int index = CpManager.instance().getCrossIndex();
            string strURL = CpManager.instance().m_listFile[index].m_url;
            m_crossPromotionID = CpManager.instance().m_listFile[index].m_app;
            string strFileName = strURL.Substring(strURL.LastIndexOf("/") + 1);
            string strFilePath = null;

            strFilePath = Application.persistentDataPath;
            strFilePath = string.Format("{0}/{1}", strFilePath, strFileName);

            if (File.Exists(strFilePath))
            {
                if (!CpManager.instance().isCrossPush)
                {
                    m_rawCrossPromotion.texture = Helper.LoadPNG(strFilePath);
					if( m_rawCrossPromotion.texture == null )
					{
						Invoke("on_btn_close_cross_promotion", 0.0f);
						yield break;
					}
					m_rawCrossPromotion.SetNativeSize();
					// Scales by the larger ratio so the image covers 1280 by m_newHeight: a
					// 1000x1000 image with m_newHeight 720 gives 1.28 and 0.72, so it becomes
					// 1280x1280.
					float wRatio = 1280.0f / m_rawCrossPromotion.rectTransform.sizeDelta.x;
					float hRatio = SceneStartVelrovo.instance().m_newHeight / m_rawCrossPromotion.rectTransform.sizeDelta.y;
					float ratio = wRatio;
					if( hRatio > wRatio )
						ratio = hRatio;

					m_rawCrossPromotion.rectTransform.sizeDelta = m_rawCrossPromotion.rectTransform.sizeDelta * ratio;

					m_root.SetActive(true);
                    m_isShowed = true;
                }
            }

            // The rotation advances whenever isCrossOn is true, even if the file was missing or
            // isCrossPush blocked display.
            CpManager.instance().nextCrossIndex();
        }

        if (!m_isShowed)
        {
            Invoke("on_btn_close_cross_promotion", 0.0f);
        }
    }

    public void on_btn_close_cross_promotion()
    {
        gameObject.SetActive(false);
        m_working = false;
    }

    public void on_btn_go_cross_promotion()
    {
        Application.OpenURL("market://details?id="+m_crossPromotionID);

        gameObject.SetActive(false);
        m_working = false;
    }
}
