/*
 * Runs a countdown that persists across sessions by storing a UTC timestamp under a key in the
 * user data's m_seure table. init with a name fetches the current time from a web endpoint,
 * falling back to the device UTC clock. It subtracts the stored timestamp and sets the remaining
 * seconds from that. Update counts down each frame and refreshes up to two labels once per whole
 * second. At zero it writes the done message once. save_time and on_save restart the full period
 * only after it has expired, and is_done reports expiry unless set_done has suppressed it.
 */
using UnityEngine;
using System;
using System.Collections;

using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Networking;

public class EventPeriodTime : MonoBehaviour
{
	/// <summary>
	/// Whole-second value last written to the label, so the text is rebuilt only when the integer
	/// part changes.
	/// </summary>
	private int m_prevTime = 0;
	private TextMeshProUGUI m_text;
    private TextMeshProUGUI m_text2;
    /// <summary>
    /// One-shot flag: set when a countdown is (re)started, and consumed by Update at zero to write
    /// m_doneMessage exactly once.
    /// </summary>
    private bool m_done = false;
    /// <summary>
    /// Set by set_done to make is_done return false; only save_time or co_save clears it.
    /// </summary>
    private bool m_set = false;
    public bool m_saved = false;
    private string m_name = string.Empty;
    private ObscuredFloat m_period  = 0;
    private ObscuredFloat m_leftTime = 0;
    private string m_doneMessage = string.Empty;

	void Update ()
    {
        if ((float)m_leftTime > 0)
        {
            m_leftTime -= Time.deltaTime;

            // Truncation groups frames by second: 59.98 and 59.02 both give 59, so the label
            // changes about once per second.
            if (m_text != null && (int)(float)m_leftTime != m_prevTime)
            {
                m_prevTime = (int)(float)m_leftTime;
                m_text.text = left_time_string();

                if(m_text2)
                {
                    m_text2.text = m_text.text;
                }
            }
        }
        else if (m_done)
        {
            m_done = false;
            if (m_text)
            {
                m_text.text = m_doneMessage;
            }

            if (m_text2)
            {
                m_text2.text = m_doneMessage;
            }
        }
	}

    /// <summary>
    /// Both branches start at the full period; with a name, co_init later replaces it with the
    /// persisted remainder. m_text2 is reset, so set_text2 must follow init.
    /// </summary>
    public void init(ObscuredFloat _period, string _name = "", TextMeshProUGUI _text = null, string _message = "")
    {
        m_doneMessage = _message;
        m_text = _text;
        m_text2 = null;
        m_name = _name;

        if(_name != string.Empty)
        {
            m_period = _period;
            m_leftTime = m_period;

            StartCoroutine(co_init());
        }
        else
        {
            m_period = _period;
            m_leftTime = _period;
        }
    }

    IEnumerator co_init()
    {
        UnityWebRequest request = UnityWebRequest.Get("http://www.dallarel.kr/HDKing/gettime.php");
        yield return request.Send();

        string serverTime = string.Empty;
        if (request.isError)
        {
            Debug.Log(request.error);
            serverTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }
        else 
        {
            serverTime = request.downloadHandler.text;
        }
        request.Dispose();

        System.DateTime curTime = System.DateTime.UtcNow;
        // A reply that is not a date is replaced by the device UTC clock, as a network error is.
        if (!System.DateTime.TryParse(serverTime, out curTime))
        {
            curTime = System.DateTime.UtcNow;
        }

        // If no entry exists under m_name or it fails to parse, TryParse sets savedTime to
        // DateTime.MinValue, the difference becomes enormous and the countdown clamps to zero.
        System.DateTime savedTime = curTime;

        string _data = string.Empty;
        if (DataManager.instance().m_userData.m_seure.ContainsKey(m_name))
        {
            _data = (string)DataManager.instance().m_userData.m_seure[m_name];
        }

        System.DateTime.TryParse(_data, out savedTime);

        Debug.Log("Time : cur =" + curTime.ToString() + ", saved=" + savedTime.ToString());

        TimeSpan diffTime = curTime - savedTime;
        Debug.Log("diff : " + diffTime.ToString() + ", sec=" + diffTime.TotalSeconds);

        // Example: period 3600 and 1000 s elapsed since the stored time gives 2600 left; 5000 s
        // elapsed gives -1400, clamped to 0.
        m_leftTime = (float)m_period - (float)diffTime.TotalSeconds;

        if ((float)m_leftTime < 0)
            m_leftTime = 0;

        m_done = true;
    }

    public void set_text(TextMeshProUGUI _text)
    {
        m_text = _text;
    }

    public void set_text2(TextMeshProUGUI _text)
    {
        m_text2 = _text;

        if (m_text2 && m_text)
            m_text2.text = m_text.text;
    }

    /// <summary>
    /// Returns false and changes nothing while time remains. Unlike co_save it stamps the device
    /// clock directly, with no network round trip.
    /// </summary>
    public bool save_time()
    {
        if ((float)m_leftTime > 0)
            return false;

        m_set = false;

        // Stored as UTC in the form co_save uses, since co_init reads it against server or UTC time.
        DataManager.instance().m_userData.m_seure[m_name] = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        DataManager.instance().save_etc_data3(true);
        m_leftTime = m_period;

        if(m_text != null)
        {
            m_text.text = left_time_string();

            if (m_text2)
                m_text2.text = m_text.text;
        }

        m_done = true;

        return true;
    }

    public void on_save()
    {
        StartCoroutine(co_save());
    }

    /// <summary>
    /// m_saved is false on entry and becomes true only after a successful restart, so callers can
    /// poll it; an early exit leaves it false.
    /// </summary>
    IEnumerator co_save()
    {
        m_saved = false;
        if ((float)m_leftTime > 0)
            yield break;

        UnityWebRequest request = UnityWebRequest.Get("http://www.dallarel.kr/HDKing/gettime.php");
        yield return request.Send();

        string serverTime = string.Empty;
        if (request.isError)
        {
            Debug.Log(request.error);
            serverTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }
        else
        {
            serverTime = request.downloadHandler.text;
        }
        request.Dispose();

        System.DateTime curTime = System.DateTime.UtcNow;
        if (!System.DateTime.TryParse(serverTime, out curTime))
        {
            curTime = System.DateTime.UtcNow;
        }

        m_set = false;

        // Written in the format co_init parses back on the next start.
        DataManager.instance().m_userData.m_seure[m_name] = curTime.ToString("yyyy-MM-dd HH:mm:ss");
        DataManager.instance().save_etc_data3(true);
        m_leftTime = m_period;

        if (m_text != null)
        {
            m_text.text = left_time_string();

            if (m_text2)
                m_text2.text = m_text.text;
        }

        m_done = true;
        m_saved = true;
    }

    public float get_left_time()
    {
        return (float)m_leftTime;
    }

	/// <summary>
	/// Example traces: 90061 s gives "1D 1:01:01", 3725 s gives "1:02:05", 125 s gives "2:05". The
	/// days and hours parts are dropped when zero.
	/// </summary>
	public string left_time_string()
	{
		int iTime = (int)(float)m_leftTime;
		int iSeconds = iTime % 60;
		iTime /= 60;
		int iMinutes = iTime % 60;
		iTime /= 60;
		int iHours = iTime % 24;
        int iDays = iTime / 24;

        if (iDays > 0)
            return string.Format("{0:0}D {1:0}:{2:00}:{3:00}", iDays, iHours, iMinutes, iSeconds);

		if (iHours > 0)
			return string.Format("{0:0}:{1:00}:{2:00}", iHours, iMinutes, iSeconds);

		return string.Format("{0:0}:{1:00}", iMinutes, iSeconds);
	}

    /// <summary>
    /// Expired means no time remains and set_done has not been called since the last restart.
    /// </summary>
    public bool is_done()
    {
        if (m_set)
            return false;

        return (float)m_leftTime <= 0;
    }

    public void set_done()
    {
        m_set = true;
    }
}
