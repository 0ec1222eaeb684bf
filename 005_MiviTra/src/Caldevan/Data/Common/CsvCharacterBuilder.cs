using System;
using System.Diagnostics;
using Caldevan.Data.Common;

namespace Caldevan.Data.Common
{
	sealed class CsvCharacterBuilder
	{
		private const int c_defaultBufferSize = 65536;
		internal char[] m_buffer;
		internal int m_bufferSize;
		internal int m_charsInBuffer;

		/// <summary>
		/// Allocates memory for the buffer and sets the index to point to the first character.
		/// </summary>
		internal CsvCharacterBuilder() : this(c_defaultBufferSize)
		{
		}

		/// <summary>
		/// Allocates memory for the buffer and sets the index to point to the first character
		/// Initializes the buffer size.
		/// </summary>
		/// <param name="initialBufferSize">Initial character buffer size.  If less than or
		///  equal to zero, constant value is used.</param>
		internal CsvCharacterBuilder(int initialBufferSize)
		{
			if (initialBufferSize <= 0)
			{
				initialBufferSize = c_defaultBufferSize;
			}

			m_buffer = new char[initialBufferSize];
			m_bufferSize = initialBufferSize;
			m_charsInBuffer = 0;
		}

		/// <summary>
		/// Clears the character builder's buffer.
		/// </summary>
		internal void Clear()
		{
			m_charsInBuffer = 0;
		}

		/// <summary>
		/// Property effectively wrapping the private member buffer containing the string exposing it as
		/// a char[].
		/// </summary>
		internal char[] Chars
		{
			get
			{
				return m_buffer;
			}
		}

		/// <summary>
		/// Property exposing the length (unencoded) of a given string which is stored by a CharBuilder.
		/// </summary>
		internal int Length
		{
			get
			{
				return m_charsInBuffer;
			}
			set
			{
				m_charsInBuffer = value;
			}
		}

		/// <summary>
		/// Method to add chars to the end of the existing character builder
		/// </summary>
		/// <param name="value">The char array to add to the end the character builder.</param>
		/// <param name="startIndex">Index in the value array to start adding from</param>
		/// <param name="charCount">Number of chars to add</param>
		internal CsvCharacterBuilder Append(char[] value, int startIndex, int charCount)
		{
#if DEBUG
			AdoNetTrace traceDebug = new AdoNetTrace(TraceItem.CsvCharacterBuilder, TraceType.Debug);
#endif

			if (value == null)
			{
				return this;
			}

			if (charCount == 0)
			{
				return this;
			}

			if (m_bufferSize < (m_charsInBuffer+charCount))
			{
#if DEBUG
				traceDebug.TraceMessage("Previous buffer size: " + m_bufferSize);
#endif

				//We need to increase the size of the buffer to suit this new data
				ExpandBuffer(charCount);

#if DEBUG
				traceDebug.TraceMessage("New buffer size: " + m_bufferSize);
#endif
			}
			//we didn't need to expand the buffer, or else it was able to expand while copying
			//the chars from string that results form the data portion, so we create the string
			//from the passed in data and store it and it's length
			Array.Copy(value, startIndex, m_buffer, m_charsInBuffer, charCount);
			m_charsInBuffer += charCount;

			return this;
		} // Append

		/// <summary>
		/// Creates a string from the lobFileStreamReader and appends it to the CharBuilder
		/// </summary>
		/// <param name="lobFileStreamReader">LOB file stream reader</param>
		internal CsvCharacterBuilder Append(System.IO.StreamReader lobFileStreamReader)
		{
			Int32 charsRead;

			while (true)
			{
				// Is there any more space left in the buffer
				if ((m_bufferSize - m_charsInBuffer) == 0)
				{
					// Return if there are no more characters left in the stream
					if (lobFileStreamReader.Peek() == -1)
					{
						break;
					}

					// There are more chars to be read in, and no more space left in the buffer
					// so increase the size of the buffer and continue reading
					ExpandBuffer(c_defaultBufferSize);
				}

				// Read in the data
				charsRead = lobFileStreamReader.Read(m_buffer, 
					m_charsInBuffer, 
					m_bufferSize - m_charsInBuffer);
				
				// Stop when no more data was read in
				if (charsRead == 0)
				{
					break;
				}

				m_charsInBuffer += charsRead;
			}

			return this;
		} // Append

		/// <summary>
		/// Doubles the size of the buffer (so long as it is still smaller than
		/// your needed minimum growth).
		/// </summary>
		/// <param name="minimumGrowth">
		/// How much ... at a minimum must the buffer need to grow.
		/// Usually, we can calculate a ballpark estimate up front that won't involve 
		/// looping and calling ExpandBuffer, but just in case,  we check that the resulting
		/// size can seat what we actually need.
		/// </param>
		private void ExpandBuffer(int minimumGrowth)
		{
			int newSize = m_bufferSize;

			do
			{
			  newSize *= 2;

			} while (m_charsInBuffer+minimumGrowth > newSize);

			char [] newBuffer = new char[newSize];

			Array.Copy(m_buffer, 0, newBuffer, 0, m_charsInBuffer);
			m_buffer = newBuffer;
			m_bufferSize = newSize;

		} // ExpandBuffer

	} // class 
} // namespace
