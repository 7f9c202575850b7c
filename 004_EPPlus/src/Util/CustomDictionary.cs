/*
 * Dictionary whose AddIfNotNull skips entries with a null key or value; duplicate keys still
 * throw.
 */
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class CustomDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public void AddIfNotNull(TKey key, TValue value)
        {
            if (key != null && value != null)
            {
                this.Add(key, value);
            }
        }

    }
}
