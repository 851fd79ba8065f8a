using UnityEngine;

/// <summary>
/// Click sound of a button; added as an extra onClick listener where the button has one.
/// </summary>
public class PlaySound : MonoBehaviour
{
    public string m_sound = "ui_memu_click2";

    public void Play()
    {
        SoundPool.instance().play_sound(m_sound);
    }
}
