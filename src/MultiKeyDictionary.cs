/*
 * Nests a dictionary under each outer key so values are reached by two keys; the indexer creates
 * an empty inner dictionary the first time an outer key is read.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!this.ContainsKey(key))
            {
                this.Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> value;
            TryGetValue(key, out value);
            return value;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> value1;
        TryGetValue(key1, out value1);
        // Unlike the indexer, a missing outer key adds nothing here.
        if (value1 == null)
            return false;
        return value1.ContainsKey(key2);
    }
}
