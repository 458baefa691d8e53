/*
 * Instantiates prefabs under a parent and strips the "(Clone)" suffix from their names. Because
 * the instance keeps the prefab's own name, Find and FindOrCreate can look up an existing child by
 * the last segment of a Resources path, such as "Dialog" for "UI/Dialog". FindOrCreate makes the
 * instance only when no such child exists. A null parent makes both lookups return default.
 */
using UnityEngine;

public class PrefabUtil
{

    static public T Create<T>(GameObject prefab, Transform parent, bool worldPositionStays = false)
    {
        Transform m = GameObject.Instantiate(prefab).transform;
        // Every "(Clone)" in the name is removed, not only the suffix.
        m.name = m.name.Replace("(Clone)", string.Empty);
        m.SetParent(parent, worldPositionStays);

        // Returns null if the instance lacks a T component.
        return m.GetComponent<T>();
    }

    static public Transform Create(GameObject prefab, Transform parent, bool worldPositionStays = false)
    {
        Transform m = GameObject.Instantiate(prefab).transform;
        m.name = m.name.Replace("(Clone)", string.Empty);
        m.SetParent(parent, worldPositionStays);

        return m;
    }

    static public Transform Create(Transform prefab, Transform parent, bool worldPositionStays = false)
    {
        Transform m = GameObject.Instantiate(prefab);
        m.name = m.name.Replace("(Clone)", string.Empty);
        m.SetParent(parent, worldPositionStays);

        return m;
    }

    static public T Create<T>(string prefabName, Transform parent, bool worldPositionStays = false)
    {
        // Resources.Load returns null for a missing path, and Instantiate then throws.
        GameObject o = Resources.Load<GameObject>(prefabName);

        return PrefabUtil.Create<T>(o, parent, worldPositionStays);
    }

    static public Transform Create(string prefabName, Transform parent, bool worldPositionStays = false)
    {
        Transform o = Resources.Load<Transform>(prefabName);

        return PrefabUtil.Create(o, parent, worldPositionStays);
    }

    static public T FindOrCreate<T>(string prefabName, Transform parent, bool worldPositionStays = false)
    {
        if (parent == null)
        {
            return default(T);
        }

        string[] buff = prefabName.Split('/');
        // Find searches only direct children by exact name, so a differently named instance is not
        // found and a new one is made.
        Transform m = parent.Find(buff[buff.Length-1]);
        if (m == null)
        {
            return PrefabUtil.Create<T>(prefabName, parent, worldPositionStays);
        }

        return m.GetComponent<T>();
    }

    static public T Find<T>(string prefabName, Transform parent)
    {
        if (parent == null)
        {
            return default(T);
        }

        string[] buff = prefabName.Split('/');
        Transform m = parent.Find(buff[buff.Length-1]);
        if (m == null)
        {
            return default(T);
        }

        return m.GetComponent<T>();
    }

}
