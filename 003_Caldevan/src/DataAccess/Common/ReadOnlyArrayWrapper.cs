/*
 * Exposes an array as a read-only generic and non-generic collection without copying it; the
 * wrapper keeps the caller's array, so later changes to that array show through. Add, Clear and
 * Remove throw the exception returned by ErrorFactory.@as, while Contains, CopyTo, Count and
 * enumeration read the array directly.
 */
namespace DataAccess.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    sealed internal class ReadOnlyArrayWrapper<T> : ICollection, IEnumerable, ICollection<T>, IEnumerable<T>
    {
        private T[] items;

        internal ReadOnlyArrayWrapper(T[] source) { items = source; }

        public void CopyTo(T[] array, int arrayIndex) { Array.Copy(items, 0, array, arrayIndex, items.Length); }

        public IEnumerator GetEnumerator() { return new Enumerator<T>(items); }

        void ICollection<T>.Add(T item) { throw ErrorFactory.@as(); }

        void ICollection<T>.Clear() { throw ErrorFactory.@as(); }

        bool ICollection<T>.Contains(T item) { return (Array.IndexOf(items, item) >= 0); }

        bool ICollection<T>.Remove(T item) { throw ErrorFactory.@as(); }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return new Enumerator<T>(items); }

        void ICollection.CopyTo(Array array, int index) { Array.Copy(items, 0, array, index, items.Length); }

        public int Count { get { return items.Length; } }

        bool ICollection<T>.IsReadOnly { get { return true; } }

        bool ICollection.IsSynchronized { get { return false; } }

        /// <summary>
        /// The wrapped array itself serves as the lock object.
        /// </summary>
        object ICollection.SyncRoot { get { return items; } }

        [Serializable]
        internal struct Enumerator<K> : IEnumerator<K>, IEnumerator, IDisposable
        {
            private K[] m_items;
            private int m_index;

            internal Enumerator(K[] items)
            {
                m_items = items;
                m_index = -1;
            }

            public void Dispose() { }

            /// <summary>
            /// Increments before comparing, so the first call moves from -1 to 0; reading Current
            /// before the first MoveNext or after the last one indexes outside the array and
            /// throws.
            /// </summary>
            public bool MoveNext() { return ++m_index < m_items.Length; }

            public K Current { get { return m_items[m_index]; } }

            Object IEnumerator.Current { get { return m_items[m_index]; } }

            void IEnumerator.Reset() { m_index = -1; }
        }
    }
}
