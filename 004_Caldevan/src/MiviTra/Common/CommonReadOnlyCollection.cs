/*
 * Wraps an array as a fixed-size, read-only collection that serves both the generic and
 * non-generic collection interfaces. Add, Clear and Remove always throw through CEM.NotSupported,
 * while Count, Contains, CopyTo and enumeration all read straight from the wrapped array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiviTra.Common {
    internal sealed class CommonReadOnlyCollection<T> : ICollection, ICollection<T>,
        IEnumerable<T> {
        private T[] m_items;
        
        internal CommonReadOnlyCollection(T[] items) {
            // The array is stored as given, not copied, so later writes to it by the caller show
            // through this collection.
            m_items = items;
        }

        public void CopyTo(T[] array, int arrayIndex) {
            // Copies every item; Array.Copy throws if the target has too little room from
            // arrayIndex onward.
            Array.Copy(m_items, 0, array, arrayIndex, m_items.Length);
        }

        public IEnumerator GetEnumerator() {
            return new Enumerator<T>(m_items);
        }

        void ICollection<T>.Add(T value) {
            throw CEM.NotSupported();
        }

        void ICollection<T>.Clear() {
            throw CEM.NotSupported();
        }

        bool ICollection<T>.Contains(T value) {
            // Array.IndexOf compares with the element type's default equality.
            return Array.IndexOf(m_items, value) >= 0;
        }

        bool ICollection<T>.Remove(T value) {
            throw CEM.NotSupported();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return new Enumerator<T>(m_items);
        }

        void ICollection.CopyTo(Array array, int arrayIndex) {
            Array.Copy(m_items, 0, array, arrayIndex, m_items.Length);
        }

        public int Count {
            get {
                return m_items.Length;
            }
        }

        bool ICollection<T>.IsReadOnly {
            get {
                return true;
            }
        }

        bool ICollection.IsSynchronized {
            get {
                return false;
            }
        }

        object ICollection.SyncRoot {
            get {
                return m_items;
            }
        }

        [Serializable]
        internal struct Enumerator<K> : IEnumerator<K>, IEnumerator, IDisposable {
            private K[]   m_items;
            private int   m_index;
            
            internal Enumerator(K[] items) {
                m_items = items;
                // Starts one slot before the first item, so the first MoveNext lands on index 0.
                m_index = -1;
            }

            public void Dispose() { }

            public bool MoveNext() {
                // For three items this returns true at indexes 0, 1 and 2, then false at 3.
                return (++m_index < m_items.Length);
            }

            public K Current {
                get{ return m_items[m_index]; }
            }

            object IEnumerator.Current {
                get { return m_items[m_index]; }
            }

            void IEnumerator.Reset() {
                m_index = -1;
            }
        }
    }
}
