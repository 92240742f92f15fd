using System.Collections.Generic;

namespace IxdaVel.Util
{
    /// <summary>
    /// Pairs of two keys, looked up by the second key. A second key may repeat; its lookup keeps
    /// the first pair added.
    /// </summary>
    public class BiDirectionalDictionary<TKey1, TKey2>
    {
        private Dictionary<TKey2, TKey1> _byKey2;

        /// <summary>
        /// A null comparer takes the type's default comparer.
        /// </summary>
        public BiDirectionalDictionary(IEqualityComparer<TKey1> Key1Comparer, IEqualityComparer<TKey2> Key2Comparer)
        {
            _byKey2 = new Dictionary<TKey2, TKey1>(Key2Comparer);
        }

        public void Add(TKey1 Key1, TKey2 Key2)
        {
            if (!_byKey2.ContainsKey(Key2))
                _byKey2.Add(Key2, Key1);
        }

        public bool TryGetValueByKey2(TKey2 Key2, out TKey1 Key1)
        {
            return _byKey2.TryGetValue(Key2, out Key1);
        }
    }
}
