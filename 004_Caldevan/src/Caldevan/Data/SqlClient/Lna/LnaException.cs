/*
 * Carries an LNA error: a message, a numeric code kept in HResult (and also in errno, but only by
 * the three-argument constructor), a SQL state that defaults to empty, and a link to a following
 * exception so that several errors can be chained.
 */
using System;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary> Class representing an LNA exception.</summary>
	internal class LnaException:System.Exception
	{
		public int errno;
		internal virtual System.String SQLState
		{
			get
			{
				return m_sqlState;
			}			
		}
		private System.String m_sqlState = "";
		private LnaException m_next;

		internal LnaException(System.String sqlState, System.String message, int error):base(message)
		{
			HResult = error;
			m_sqlState = sqlState;
			errno = error;
		}
		
		internal LnaException(System.String message):base(message)
		{
			HResult = -1;
		}
		
		internal LnaException(int error, System.String message):base(message)
		{
			HResult = error;
		}
		
		internal LnaException(int error)
		{
			HResult = error;
		}

		internal LnaException GetNextException()
		{
			return m_next;
		}

		internal void SetNextException(LnaException next)
		{
			m_next = next;
		}
	}
}
