/*
 * Wraps a Dictionary so that Add runs under a lock and keeps the first value stored for a key,
 * while TryGetValue, the indexer and enumeration read the dictionary without locking.
 */
using System.Collections.Generic;

namespace SimpleJson.Reflection
{
    public class SafeDictionary<TKey, TValue>
    {
        private readonly object _padlock = new object();
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        public void Add(TKey key, TValue value)
        {
            lock (_padlock)
            {
                // Checking inside the lock stops two racing Adds of one key from both reaching
                // Dictionary.Add, which throws on a duplicate.
                if (_dictionary.ContainsKey(key) == false)
                {
                    _dictionary.Add(key, value);
                }
            }
        }
    }
}
