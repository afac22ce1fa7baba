/*
 * Keeps at most a fixed number of key/value pairs and evicts the least recently used pair when a
 * new key arrives at capacity. A dictionary maps each key to its node in a linked list ordered
 * from most recently used at the head to least recently used at the tail, and every mutator
 * updates both so they hold the same keys. Reads through TryGetValue or the indexer getter move
 * the node to the head, while ContainsKey, Contains and enumeration leave the order unchanged.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Collections
{
    internal class LRUCache<K, V> : IDictionary<K, V>
    {
        /// <summary>
        /// Entry limit; Add evicts once the count reaches it.
        /// </summary>
        private readonly int _capacity;
        private readonly LinkedList<KeyValuePair<K, V>> _values;
        private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> _dict;

        public LRUCache(int capacity)
        {
            _capacity = capacity;
            _values = new LinkedList<KeyValuePair<K, V>>();
            _dict = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>(capacity);
        }

        /// <summary>
        /// Relinks the existing node at the head, marking it most recently used without allocating
        /// a new node.
        /// </summary>
        void Touch(LinkedListNode<KeyValuePair<K, V>> node)
        {
            _values.Remove(node);
            _values.AddFirst(node);
        }

        public void Add(K key, V value)
        {
            // At capacity the tail pair goes first, e.g. capacity 2 holding B then A: adding C
            // drops A, leaving C then B.
            if (_dict.Count == _capacity)
            {
                // The key is read from the tail before RemoveLast discards that node.
                _dict.Remove(_values.Last.Value.Key);
                _values.RemoveLast();
            }

            _dict.Add(key, _values.AddFirst(new KeyValuePair<K, V>(key, value)));
        }

        public bool ContainsKey(K key)
        {
            return _dict.ContainsKey(key);
        }

        public ICollection<K> Keys { get { return _dict.Keys; } }

        public bool Remove(K key)
        {
            LinkedListNode<KeyValuePair<K, V>> val;
            if (_dict.TryGetValue(key, out val))
            {
                // Find walks the list from the head looking for an equal pair.
                _values.Remove(_values.Find(val.Value));
                _dict.Remove(key);
                return true;
            }

            return false;
        }

        public bool TryGetValue(K key, out V value)
        {
            LinkedListNode<KeyValuePair<K, V>> val;
            if (_dict.TryGetValue(key, out val))
            {
                Touch(val);
                value = val.Value.Value;
                return true;
            }

            value = default(V);
            return false;
        }

        /// <summary>
        /// Filled in list order, so the most recently used value comes first.
        /// </summary>
        public ICollection<V> Values { get { var values = new V[_dict.Count]; var i = 0; foreach (var kv in _values) values[i++] = kv.Value; return values; } }

        public V this[K key]
        {
            get
            {
                var val = _dict[key];
                Touch(val);
                return val.Value.Value;
            }

            set
            {
                LinkedListNode<KeyValuePair<K, V>> val;
                // An existing key leaves both structures first, so Add sees a count below
                // capacity, evicts nothing and puts the new value at the head.
                if (_dict.TryGetValue(key, out val))
                {
                    _values.Remove(val);
                    _dict.Remove(key);
                    Add(key, value);
                }
                else
                    Add(key, value);
            }
        }

        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _dict.Clear();
            _values.Clear();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            // Only the key is checked; the value in item is ignored.
            return _dict.ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            // Pairs are copied in recency order, most recent first.
            foreach (var n in _values)
                array[arrayIndex++] = n;
        }

        public int Count { get { return _dict.Count; } }

        public bool IsReadOnly { get { return false; } }

        public bool Remove(KeyValuePair<K, V> item)
        {
            return Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
