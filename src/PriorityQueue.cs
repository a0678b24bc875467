using System;
using System.Collections.Generic;

/// <summary>
/// Keeps its items ordered by priority, highest first; among equal priorities the earlier added
/// comes first.
/// </summary>
public class PriorityQueue<T>
{
    private List<T> items = new List<T>();
    private List<float> priorities = new List<float>();

    public int Count { get { return items.Count; } }

    public void Add(T item, float priority)
    {
        int index = priorities.FindIndex(p => p < priority);
        if (index < 0)
        {
            index = items.Count;
        }
        items.Insert(index, item);
        priorities.Insert(index, priority);
    }

    public T Peek()
    {
        return items[0];
    }

    public bool Contains(Predicate<T> match)
    {
        return items.Exists(match);
    }

    /// <summary>
    /// Calls match once for each item and takes out every item that matches; onRemoved is then
    /// called for each removed item, so it sees the queue without them.
    /// </summary>
    public void Remove(Predicate<T> match, Action<T> onRemoved)
    {
        List<T> removed = new List<T>();
        for (int i = 0; i < items.Count; i++)
        {
            if (match(items[i]))
            {
                removed.Add(items[i]);
                items.RemoveAt(i);
                priorities.RemoveAt(i);
                i--;
            }
        }
        foreach (T item in removed)
        {
            onRemoved(item);
        }
    }
}
