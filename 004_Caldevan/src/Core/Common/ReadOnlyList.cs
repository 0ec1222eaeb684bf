/*
 * Presents an array as a fixed, read-only collection: reads, copies and enumeration go straight to
 * the stored array, while Add, Clear and Remove throw.
 */
using System.Collections;
using System.Collections.Generic;

namespace Core.Common
{
	internal sealed class ReadOnlyList<T0> : ICollection, IEnumerable, ICollection<T0>, IEnumerable<T0>
	{
		/// <summary>
		/// Copies every item starting at arrayIndex; Array.Copy throws if the destination has fewer
		/// than arrayIndex + Count slots.
		/// </summary>
		public void CopyTo(T0[] array, int arrayIndex) { System.Array.Copy(items, 0, array, arrayIndex, items.Length); }
		public IEnumerator GetEnumerator() { return new Enumerator<T0>(items); }
		void ICollection<T0>.Add(T0 item) { throw CommonHelper.NewNotSupportedException(); }
		void ICollection<T0>.Clear() { throw CommonHelper.NewNotSupportedException(); }
		/// <summary>
		/// Array.IndexOf matches items using the default equality for T0.
		/// </summary>
		bool ICollection<T0>.Contains(T0 item) { return System.Array.IndexOf(items, item) >= 0; }
		bool ICollection<T0>.Remove(T0 item) { throw CommonHelper.NewNotSupportedException(); }
		IEnumerator<T0> IEnumerable<T0>.GetEnumerator() { return new Enumerator<T0>(items); }
		void ICollection.CopyTo(System.Array array, int arrayIndex) { System.Array.Copy(items, 0, array, arrayIndex, items.Length); }

		public int Count { get { return items.Length; } }
		bool ICollection<T0>.IsReadOnly { get { return true; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return items; } }

		private T0[] items;
		/// <summary>
		/// Keeps the caller's array reference, not a copy, so later writes to that array show
		/// through Count, Contains and enumeration.
		/// </summary>
		internal ReadOnlyList(T0[] source) { items = source; }

		[System.Serializable()]
		internal struct Enumerator<K> : IEnumerator<K>, System.IDisposable, IEnumerator
		{
			public void Dispose() { }
			/// <summary>
			/// Starts at -1 and pre-increments, so with 3 items MoveNext returns true for indexes
			/// 0, 1 and 2, then false at 3.
			/// </summary>
			public bool MoveNext() { return ++index < m_items.Length; }
			public K Current { get { return m_items[index]; } }
			object IEnumerator.Current { get { return m_items[index]; } }
			void IEnumerator.Reset() { index = -1; }

			private int index;
			private K[] m_items;
			internal Enumerator(K[] items) { m_items = items; index = -1; }
		}
	}
}
