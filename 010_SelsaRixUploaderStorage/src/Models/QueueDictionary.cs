using System.Collections.Generic;

namespace SelsaRix.UploaderStorage.Models
{
    /// <summary>
    /// Small cache that keeps at most the given number of entries; adding past the capacity drops
    /// the entry added first. Adding an existing key replaces its value and makes it the newest.
    /// Safe to use from several threads.
    /// </summary>
    public class QueueDictionary<TKey, TValue>
    {
        private readonly int capacity;
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        private readonly LinkedList<TKey> order = new LinkedList<TKey>();

        public QueueDictionary(int capacity)
        {
            this.capacity = capacity;
        }

        public void Add(TKey key, TValue value)
        {
            lock (items)
            {
                if (items.ContainsKey(key))
                {
                    order.Remove(key);
                }

                items[key] = value;
                order.AddLast(key);

                while (order.Count > capacity)
                {
                    items.Remove(order.First.Value);
                    order.RemoveFirst();
                }
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (items)
            {
                return items.TryGetValue(key, out value);
            }
        }
    }
}
