/*
 * Keeps one object per GameObject name across scene loads. The first instance to run _Awake is
 * registered and survives; later ones with a matching name destroy their GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class StaticObject : MonoBehaviour {

    static List<StaticObject> s_listStaticObject = new List<StaticObject>();

    // Use this for initialization
    void Awake()
    {
        _Awake();
    }

    protected void _Awake()
    {
        for (int i = 0; i < s_listStaticObject.Count; ++i)
        {
            // Names are compared, not types, so any registered object with the same name counts as
            // a duplicate.
            if (this.name == s_listStaticObject[i].name)
            {
                Destroy(this.gameObject);
                return;
            }
        }

        DontDestroyOnLoad(this);
        s_listStaticObject.Add(this);
    }
}
