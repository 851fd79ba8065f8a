using UnityEngine;
using System.Collections;

/// <summary>
/// Loads the game's assets by bundle, folder and name. Every asset lives at the resource path
/// "&lt;bundle&gt;&lt;folder&gt;&lt;name&gt;", e.g. ("image", "Icon_Gem", "/03_Item/") is
/// "image/03_Item/Icon_Gem" and ("s_play", "portal", "/Prefabs/") is "s_play/Prefabs/portal".
/// A stage bundle ("stage/stage3", "stage/stage_infinity") holds its assets under that path:
/// "stage/stage3/Battle_BG_3", "stage/stage3/CanvasLevel_3".
/// </summary>
public class BundleManager : StaticObject
{
    private static BundleManager s_instance = null;
    private static bool s_appIsQuitting = false;

    public static BundleManager instance()
    {
        if (s_appIsQuitting) return null;
        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "BundleManager";
            s_instance = obj.AddComponent(typeof(BundleManager)) as BundleManager;
        }
        return s_instance;
    }

    /// <summary>
    /// True once the stage bundle asked for by load_stage is ready; false while it loads.
    /// </summary>
    [HideInInspector]
    public bool m_isLoaded = false;

    private string m_stagePath = string.Empty;

    void Awake()
    {
        _Awake();
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    /// <summary>
    /// The asset itself, not an instance; null when there is none of that type (a missing texture
    /// is null, so callers can try another folder).
    /// </summary>
    public T load_resource<T>(string _bundle, string _name, string _folder) where T : Object
    {
        return Resources.Load<T>(_bundle + _folder + _name);
    }

    /// <summary>
    /// A new instance of the prefab: the GameObject itself, or the component T on it. A prefab that
    /// is not among the assets comes back as a blank object, which then gets the component T.
    /// </summary>
    public T instantiate_resource<T>(string _bundle, string _name, string _folder) where T : Object
    {
        return instantiate<T>(_bundle + _folder + _name);
    }

    /// <summary>
    /// Starts loading a stage bundle. m_isLoaded drops to false at once and is true a frame later,
    /// when the bundle's assets can be taken with load_stage_resource / stage_resource.
    /// </summary>
    public void load_stage(string _path)
    {
        m_isLoaded = false;
        m_stagePath = _path;
        StartCoroutine(co_load_stage(_path));
    }

    IEnumerator co_load_stage(string _path)
    {
        yield return null;

        // A later load_stage call wins; this one only finishes if it is still the current one.
        if (m_stagePath == _path)
            m_isLoaded = true;
    }

    public T load_stage_resource<T>(string _name) where T : Object
    {
        return Resources.Load<T>(m_stagePath + "/" + _name);
    }

    public T stage_resource<T>(string _name) where T : Object
    {
        return instantiate<T>(m_stagePath + "/" + _name);
    }

    T instantiate<T>(string _path) where T : Object
    {
        GameObject prefab = Resources.Load<GameObject>(_path);
        if (null == prefab)
            return null;

        GameObject obj = Object.Instantiate(prefab);
        if (typeof(T) == typeof(GameObject))
            return obj as T;

        T comp = obj.GetComponent<T>();
        if (null == comp && typeof(Component).IsAssignableFrom(typeof(T)))
            comp = obj.AddComponent(typeof(T)) as T;

        return comp;
    }
}
