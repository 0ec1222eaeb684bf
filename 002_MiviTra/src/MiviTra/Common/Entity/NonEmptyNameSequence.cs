/*
 * Lazily translates each element of a source sequence to a string and yields only the results that
 * are not null or empty. Each enumeration opens a fresh source enumerator, and the nested
 * enumerator translates elements one at a time inside MoveNext, so the translator runs once per
 * element per pass.
 */
using System;
using System.Collections.Generic;

namespace MiviTra.Common.Entity
{
	/// <summary>
	/// uses own decorator for enumerables, skipping empty translations
	/// </summary>
	internal class NonEmptyNameSequence<T0> : IEnumerable<string>
	{
		#region .ctor
		private IEnumerable<T0> _enumerable;
		private Func<T0, String> _translator;
		
		internal NonEmptyNameSequence(IEnumerable<T0> enumerable, Func<T0, String> translator)
		{
			_enumerable = enumerable;
			_translator = translator;
		}
		#endregion .ctor

		#region enumerable trait methods

		public IEnumerator<string> GetEnumerator()
		{
			// A new pass over the source starts on every call, so enumerating twice calls the
			// translator again for every element.
			return new NonEmptyNameEnumerator<T0>(_enumerable.GetEnumerator(), _translator);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion enumerable trait methods

		#region  string enumerator decorator class (uses generic translator)
		/// <summary>
		/// Provides actual enumeration (inner class) of non-empty translated values
		/// </summary>
		/// <typeparam name="T1"></typeparam>
		internal class NonEmptyNameEnumerator<T1> : IEnumerator<string>
		{
			#region .ctor
			private IEnumerator<T1> _enumerator;
			private Func<T1, String> _translator;
			/// <summary>
			/// Holds the last translation; before the first MoveNext it is null, and once MoveNext
			/// returns false it may hold an empty translation.
			/// </summary>
			private String _current;

			internal NonEmptyNameEnumerator(IEnumerator<T1> enumerator, Func<T1, String> translator)
			{
				_enumerator = enumerator;
				_translator = translator;
			}
			#endregion .ctor

			#region trait properties	
			public String Current
			{
				get { return _current; }
			}
			#endregion trait properties

			#region trait methods
			public void Dispose()
			{
				_enumerator.Dispose();
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				var q = _enumerator.MoveNext();
				// Skips elements whose translation is empty, e.g. translations "a", "", "b" yield
				// "a" then "b".
				while (q)
				{
					_current = _translator(_enumerator.Current);
					
					if (!string.IsNullOrEmpty(_current))
						return true;
					else
						q = _enumerator.MoveNext();
				}
				return false;
			}

			public void Reset()
			{
				// Only the source is reset; the current value is kept until the next MoveNext.
				_enumerator.Reset();
			}
			#endregion trait methods
		}
		#endregion  string enumerator decorator class (uses generic translator)
	}

}
