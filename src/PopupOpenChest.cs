/*
 * Plays a chest-opening sequence and grants the rewards of a "Gacha" item. on_start validates the
 * index, resets the card slots, chooses a title and box animation, looks up the rewards and starts
 * the entrance coroutine. Chest 0 opens itself after one second. Other chests enable the box
 * button, and a finger hint appears after two more seconds if the box is still unopened. Opening
 * grants the rewards through the callback or directly to user data, then co_open_box deals one
 * card per reward along an arc. The close button returns only after the last card.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using LitJson;


using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

using Spine;
using Spine.Unity;

public class PopupOpenChest : PopupBase
{
    #region UI-Variables
    public TextMeshProUGUI m_title;
    public Transform m_body;
    public GameObject m_btnClose;

    public SkeletonGraphic m_spineBox;
    public Button m_btnBox;
    public SkeletonGraphic[] m_spineCard;

    public ItemCard[] m_itemCard;

    public GameObject m_spineFinger;
    #endregion

    #region Other-Variables
    /// <summary>
    /// -1 means no chest is loaded; OnDisable restores it so on_btn_open_box ignores presses after
    /// the popup closes.
    /// </summary>
    [HideInInspector]
    public ObscuredInt m_itemIndex = -1;
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one returned.
    /// </summary>
    private static PopupOpenChest s_instance = null;

    /// <summary>
    /// Indexed by chest_index, which is always 1 to 5, so entry 0 is never read.
    /// </summary>
    string[] m_names = { string.Empty, "box_lv1", "box_lv2", "box_lv3", "box_lv4-2", "box_lv4-3" };

    /// <summary>
    /// Checked after the hint delay so the finger hint stays hidden once the box has been opened.
    /// </summary>
    private bool m_isOpened = false;
    private List<ItemUserData> m_rewards;
    private UnityAction<List<ItemUserData>> m_callback;
    #endregion

    public static PopupOpenChest instance()
    {
        return s_instance;
    }

    private void Awake()
    {
        s_instance = this;
    }

    // Use this for initialization
    void Start ()
    {

    }

    private void OnEnable()
    {

    }

    private void OnDisable()
    {
        m_itemIndex = -1;
    }

    public void on_start(ObscuredInt _index, UnityAction<List<ItemUserData>> _callback)
    {
        if(_index < 0)
        {
            gameObject.SetActive(false);
            return;
        }

        m_itemIndex = _index;
        m_callback = _callback;
        gameObject.SetActive(true);
        m_isOpened = false;

        m_spineFinger.SetActive(false);
        m_btnClose.SetActive(true);
        for (int i = 0; i < m_spineCard.Length; ++i)
        {
            // Each card holder returns to (0, 80), the start of the dealing path, hidden until its
            // reward is dealt.
            m_spineCard[i].transform.parent.localPosition = new Vector3(0f, 80f);
            m_spineCard[i].transform.parent.gameObject.SetActive(false);
        }

        // Example: item index 0 uses "chest_1" and "box_lv1", and index 7 caps to 5. Rewards are
        // still read from Gacha entry 7.
        int chest_index = (int)m_itemIndex + 1;
        if (chest_index > 5)
            chest_index = 5;

        m_title.text = LocalTextLoader.instance().get_string("chest_" + chest_index);

        string spineBox = m_names[chest_index];

        m_spineBox.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("common", spineBox, "/Ani_Spine/UI/");
        m_spineBox.Initialize(true);

        _ItemInfo _item = ItemInfoLoader.instance().m_items["Gacha"][(int)m_itemIndex];
        m_rewards = _item.get_reward();

        // The box button stays disabled until the entrance finishes, so it cannot be opened
        // mid-animation.
        m_btnBox.enabled = false;
        StartCoroutine(co_start());
    }

    IEnumerator co_start()
    {
        // The box is hidden for one frame at a raised position, shown with "enter", and moved back
        // to the origin a frame later. "idle" then loops after "enter".
        m_spineBox.transform.localPosition = new Vector3(-6f, 1400f);
        m_spineBox.gameObject.SetActive(false);

        yield return null;

        m_spineBox.gameObject.SetActive(true);

        m_spineBox.AnimationState.SetAnimation(0, "enter", false);

        yield return null;

        m_spineBox.transform.localPosition = Vector3.zero;
        m_spineBox.AnimationState.AddAnimation(0, "idle", true, 0);

        yield return new WaitForSeconds(1);

        if (m_itemIndex == 0)
        {
            on_btn_open_box();
        }
        else
        {
            m_btnBox.enabled = true;

            yield return new WaitForSeconds(2);

            if (!m_isOpened)
            {
                m_spineFinger.SetActive(true);
            }
        }
    }

    public void on_btn_open_box()
    {
        if (m_itemIndex < 0)
            return;

        m_btnBox.enabled = false;
        m_isOpened = true;

        m_spineFinger.SetActive(false);
        m_btnClose.SetActive(false);

        // When a callback is given, it takes over granting the rewards. Clearing it makes sure it
        // runs only once.
        if (m_callback == null)
        {
            DataManager.instance().m_userData.add_item(m_rewards);
            DataManager.instance().save_etc();
        }
        else
        {
            m_callback(m_rewards);
            m_callback = null;
        }

        // Opening the free chest restarts the lobby's free-chest timer and stores "0" under
        // "FreeChest".
        if(m_itemIndex == 0)
        {
            SceneLobby.instance().m_freeChestTime.on_save();

            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3(true);
        }

        StartCoroutine(co_open_box());
    }

    IEnumerator co_open_box()
    {
        m_spineBox.AnimationState.SetAnimation(0, "open", false);
        SoundPool.instance().play_sound("UI_item_BOX_1-1");
        yield return new WaitForSeconds(0.5f);

        int count = m_rewards.Count;

        // Slot layout: for 3 rewards, gap is 72 and fStart is -1, so x is -172, 0 and 172. For 6
        // rewards, spacing is 100. m_itemCard and m_spineCard need at least count entries.
        int gap = (6 - count) * 24;
        float fStart = -(count - 1) * 0.5f;
        for (int i = 0; i < count; ++i)
        {
            ItemUserData _item = m_rewards[i];
            _ItemInfo _info = ItemInfoLoader.instance().find_item_by_id(_item.id, _item.type);

            // A reward with no item definition is skipped. Its slot stays hidden, but later cards
            // keep their index-based positions.
            if (_info.id <= 0)
            {
                continue;
            }

            m_spineBox.AnimationState.SetAnimation(0, "hit", false);
            m_itemCard[i].gameObject.SetActive(false);

            m_spineCard[i].transform.parent.gameObject.SetActive(true);
            m_spineCard[i].AnimationState.SetAnimation(0, "enter", false);
            SoundPool.instance().play_sound("UI_item_BOX_1-2");

            yield return null;

            // The item card appears one frame after its spine card's "enter" animation starts.
            m_itemCard[i].gameObject.SetActive(true);

            float nx = (100 + gap) * (fStart + i);
            Vector3[] aPath = new Vector3[3];
            aPath[0] = new Vector3(0f, 80f);
            // The card arcs from the box mouth through a midpoint raised to y 240 and lands on its
            // slot over 0.45 s.
            aPath[1] = new Vector3(nx * 0.5f, 240f);
            aPath[2] = new Vector3(nx, 0f);

            m_spineCard[i].transform.parent.DOLocalPath(aPath, 0.45f, PathType.Linear, PathMode.Full3D, 10);

            m_itemCard[i].init(_item);
            yield return new WaitForSeconds(0.5f);
        }

        m_spineBox.AnimationState.SetAnimation(0, "open_idle", true);

        yield return new WaitForSeconds(0.5f);
        m_btnClose.SetActive(true);
    }

    public void on_btn_close()
    {
        if (m_itemIndex == 0)
            PopupShop.m_isOpenFreeChest = false;

        PopupManager.instance().on_close_one_popup(false);
    }
}
