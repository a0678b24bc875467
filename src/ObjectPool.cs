using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inactive copies of the prefab loaded by name; Give hands out a free one, making a new copy when
/// none is free.
/// </summary>
public class ObjectPool<T> where T : PooledObject
{
    private T prefab;
    private List<T> copies = new List<T>();

    public ObjectPool(string prefabName, int count)
    {
        prefab = Resources.Load<T>(prefabName);
        for (int i = 0; i < count; i++)
        {
            AddCopy();
        }
    }

    private T AddCopy()
    {
        T copy = Object.Instantiate(prefab);
        copy.gameObject.SetActive(false);
        copies.Add(copy);
        return copy;
    }

    public T Give()
    {
        T copy = copies.Find(c => !c.gameObject.activeSelf);
        if (copy == null)
        {
            copy = AddCopy();
        }
        copy.gameObject.SetActive(true);
        copy.OnGive();
        return copy;
    }
}
