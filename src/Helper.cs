using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// Small shared helpers: device country, number and scale tweens, tween speed by tag, button
/// wiring, PNG loading, the cascade opacity extensions of Transform, and the reader of the game's
/// encrypted text resources.
/// </summary>
public static class Helper
{
    /// <summary>
    /// Device country as a two-letter code (e.g. "KR"), taken from the setting DEVICE_COUNTRY.
    /// Anything else, or no setting, counts as unknown and gives string.Empty.
    /// </summary>
    public static string get_country_code()
    {
        string code = Environment.GetEnvironmentVariable("DEVICE_COUNTRY");
        if (string.IsNullOrEmpty(code))
            return string.Empty;

        code = code.Trim();
        if (code.Length != 2 || !char.IsLetter(code[0]) || !char.IsLetter(code[1]))
            return string.Empty;

        return code.ToUpperInvariant();
    }

    /// <summary>
    /// The encrypted text resources ("common/Data/localText", "common/Data/levelData_...") are not
    /// decoded here: this logs that the resource cannot be read and returns an empty string.
    /// </summary>
    public static string getTextFromEncryptedResource(string _path, string _name)
    {
        Debug.LogWarning("Helper: encrypted resource " + _path + " (" + _name + ") cannot be read here");
        return string.Empty;
    }

    /// <summary>
    /// Whether the encrypted resource exists among the loadable assets. None ships, so a stage's
    /// "HE" level data is never found.
    /// </summary>
    public static bool checkTextFromEncryptedResource2(string _path)
    {
        return Resources.Load<TextAsset>(_path) != null;
    }

    public static void assert(bool _condition)
    {
        if (!_condition)
            Debug.LogError("Helper.assert failed\n" + Environment.StackTrace);
    }

    /// <summary>
    /// Counts the label from one number to another. An empty format shows the number with
    /// thousands separators ("n0"), as the Set_cur* setters of Globals do; otherwise the number is
    /// put into the format. A newer tween on the same label replaces the running one.
    /// </summary>
    public static void tween_number(TextMeshProUGUI _label, long _from, long _to, float _duration = 0.3f, string _format = "", Ease _ease = Ease.Linear)
    {
        if (null == _label)
            return;

        tween_number(_label, s => _label.text = s, _from, _to, _duration, _format, _ease);
    }

    public static void tween_number(Text _label, long _from, long _to, float _duration = 0.3f, string _format = "", Ease _ease = Ease.Linear)
    {
        if (null == _label)
            return;

        tween_number(_label, s => _label.text = s, _from, _to, _duration, _format, _ease);
    }

    static void tween_number(UnityEngine.Object _label, Action<string> _setText, long _from, long _to, float _duration, string _format, Ease _ease)
    {
        DOTween.Kill(_label);
        _setText(format_number(_from, _format));

        // The tween runs over 0..1 and the value is computed in long, so large counts end exactly
        // on the target.
        DOVirtual.Float(0f, 1f, _duration, t => {
            long value = _from + (long)Math.Round((_to - _from) * (double)t);
            _setText(format_number(value, _format));
        }).SetEase(_ease).SetId(_label).OnComplete(() => _setText(format_number(_to, _format)));
    }

    static string format_number(long _value, string _format)
    {
        if (string.IsNullOrEmpty(_format))
            return _value.ToString("n0");

        return string.Format(_format, _value);
    }

    /// <summary>
    /// Pops a label: it jumps to scale _from and eases back to scale _to.
    /// </summary>
    public static void tween_scale(Transform _target, float _from, float _to, float _duration, Ease _ease)
    {
        if (null == _target)
            return;

        _target.DOKill();
        _target.localScale = new Vector3(_from, _from, 1f);
        _target.DOScale(_to, _duration).SetEase(_ease);
    }

    /// <summary>
    /// Sets timeScale on every tween tagged with _tweenId (SetId). Only playing tweens change unless
    /// _includePaused is true, which also reaches tweens that are paused at the moment.
    /// </summary>
    public static void tween_time_scale(int _tweenId, float _timeScale, bool _includePaused = false)
    {
        List<Tween> tweens = DOTween.TweensById(_tweenId, !_includePaused);
        if (null == tweens)
            return;

        for (int i = 0; i < tweens.Count; ++i)
        {
            tweens[i].timeScale = _timeScale;
        }
    }

    /// <summary>
    /// Wires every Button under _root (inactive ones included) so a click calls _callback with that
    /// button. Earlier runtime listeners are removed first, because pooled towers are wired again on
    /// every build.
    /// </summary>
    public static void alloc_callback(GameObject _root, UnityAction<Component> _callback)
    {
        if (null == _root)
            return;

        Button[] buttons = _root.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; ++i)
        {
            Button button = buttons[i];
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => _callback(button));
        }
    }

    /// <summary>
    /// Reads a PNG file into a texture; null when the file is missing or is not an image.
    /// </summary>
    public static Texture LoadPNG(string _filePath)
    {
        if (!File.Exists(_filePath))
            return null;

        byte[] data;
        try
        {
            data = File.ReadAllBytes(_filePath);
        }
        catch (IOException e)
        {
            Debug.LogWarning("LoadPNG: " + e.Message);
            return null;
        }

        Texture2D tex = new Texture2D(2, 2);
        if (!tex.LoadImage(data))
            return null;

        return tex;
    }

    /// <summary>
    /// Sets the alpha of every UI graphic and sprite under the transform, inactive ones included.
    /// </summary>
    public static void set_cascade_opacity(this Transform _root, float _alpha)
    {
        foreach (Graphic g in _root.GetComponentsInChildren<Graphic>(true))
        {
            Color c = g.color;
            c.a = _alpha;
            g.color = c;
        }

        foreach (SpriteRenderer sr in _root.GetComponentsInChildren<SpriteRenderer>(true))
        {
            Color c = sr.color;
            c.a = _alpha;
            sr.color = c;
        }
    }

    /// <summary>
    /// Fades every UI graphic and sprite under the transform to _alpha over _duration seconds;
    /// _includeInactive also fades the ones that are hidden now.
    /// </summary>
    public static void tween_cascade_opacity(this Transform _root, float _alpha, float _duration, bool _includeInactive)
    {
        foreach (Graphic g in _root.GetComponentsInChildren<Graphic>(_includeInactive))
        {
            Graphic graphic = g;
            float from = graphic.color.a;
            DOVirtual.Float(from, _alpha, _duration, a => {
                Color c = graphic.color;
                c.a = a;
                graphic.color = c;
            });
        }

        foreach (SpriteRenderer s in _root.GetComponentsInChildren<SpriteRenderer>(_includeInactive))
            s.DOFade(_alpha, _duration);
    }
}
