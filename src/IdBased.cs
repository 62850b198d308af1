using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the table rows that are looked up by their Id column.
/// </summary>
public abstract class IdBased
{
    public int Id;
}

/// <summary>
/// Table rows in file order. The indexer and Count work by position; Get and Find work by Id.
/// Get is for ids the game expects to exist and logs a warning when the row is missing, Find is a
/// silent probe. Both return null for a missing id.
/// </summary>
public class IdBasedList<T> : List<T> where T : IdBased
{
    public T Get(int id)
    {
        T item = Find(id);
        if (item == null)
            Debug.LogWarning(typeof(T).Name + ": no row with Id " + id);
        return item;
    }

    public T Find(int id)
    {
        for (int i = 0; i < Count; i++)
        {
            if (this[i].Id == id)
                return this[i];
        }
        return null;
    }
}
