/*
 * Splits a string on a set of separator characters and enumerates only the non-empty pieces.
 */
using System;
using System.Collections;

namespace MiviTra.Parser
{
	/// <summary>
	/// Class for a String Tokenizer
	/// </summary>
	internal class StringSplitter:IEnumerable
	{
		internal const string StringSplitterRevision = "$Revision$";
		private string[] parts ;
		internal StringSplitter(string text, char[] separators)
		{
			parts = text.Split(separators);
		}
		
		public IEnumerator GetEnumerator()
		{
			return new SplitEnumerator(this);
		}
		
		class SplitEnumerator:IEnumerator
		{
			private StringSplitter owner;
			private int index = -1;
			
			internal SplitEnumerator(StringSplitter splitter)
			{
				owner = splitter;
			}
			
			public bool MoveNext()
			{
				// String.Split leaves empty pieces between adjacent separators and at both ends;
				// these are skipped, so 'a  b' yields 'a' then 'b'.
				while ((index < owner.parts.Length - 1))
				{
					index++;
					if (owner.parts[index] != "")
					{
						return true;
					}
				}
				return false;
			}
			
			/// <summary>
			/// Moves back to before the first piece, so MoveNext must be called before Current.
			/// </summary>
			public void Reset()
			{
				index = -1;
			}
			
			public Object Current
			{
				get
				{
					return owner.parts[index];
				}
				
			}
		}
	}
}
