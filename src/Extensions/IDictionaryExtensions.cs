/*
 * Extension methods that insert a key or overwrite its existing value, returning the same
 * dictionary so calls can be chained.
 */
using System.Collections.Generic;

namespace NorvoTro.Extensions
{
    public static class IDictionaryExtensions
    {
        public static IDictionary<TKey, TValue> AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> input, TKey key, TValue value)
        {
            if (input.ContainsKey(key))
            {
                input[key] = value;
            }
            else
            {
                input.Add(key, value);
            }

            return input;
        }
        /// <summary>
        /// Forwards to the key and value overload, so both behave alike.
        /// </summary>
        public static IDictionary<TKey, TValue> AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> input, KeyValuePair<TKey, TValue> keyValue)
        {
            input.AddOrUpdate(keyValue.Key, keyValue.Value);

            return input;
        }
    }
}
