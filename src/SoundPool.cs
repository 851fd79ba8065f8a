using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sound effects by name through one AudioSource. Clips are loaded once from
/// "sound/&lt;name&gt;" and kept. Nothing plays while the sound option (Globals.soundOn) is off.
/// </summary>
public class SoundPool : StaticObject
{
    private static SoundPool s_instance = null;
    private static bool s_appIsQuitting = false;

    public static SoundPool instance()
    {
        if (s_appIsQuitting) return null;
        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "SoundPool";
            s_instance = obj.AddComponent(typeof(SoundPool)) as SoundPool;
        }
        return s_instance;
    }

    private AudioSource m_source = null;
    private Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();

    void Awake()
    {
        _Awake();
        m_source = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    /// <summary>
    /// The position is not used: every effect plays at the listener, as the game's sounds are 2D.
    /// </summary>
    public void play_sound(string _name, Transform _at = null, float _volume = 1f)
    {
        if (string.IsNullOrEmpty(_name))
            return;

        AudioClip clip;
        if (!m_clips.TryGetValue(_name, out clip))
        {
            clip = Resources.Load<AudioClip>("sound/" + _name);
            m_clips[_name] = clip;
        }

        play_sound(clip, _at, _volume);
    }

    public void play_sound(AudioClip _clip, Transform _at, float _volume = 1f)
    {
        if (null == _clip || null == m_source)
            return;

        if (null == Globals.instance() || !Globals.instance().soundOn)
            return;

        m_source.PlayOneShot(_clip, _volume);
    }
}
