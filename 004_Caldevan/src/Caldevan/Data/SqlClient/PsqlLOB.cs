/*
 * Base for client-side LOB handles that holds the connection, the LOB type code given by
 * subclasses and an optional locator. It supplies the protected read, write and create steps that
 * subclasses split into chunks.
 */
using System;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// This class contains the methods to manipulate LOBs on the client.
	/// </summary>
	internal class PsqlLOB
	{
		internal const String footprint = "$Revision:   1.1  $";

		/// <summary>
		/// Largest piece a subclass requests or sends per call. A shorter returned piece is how
		/// subclasses detect the end.
		/// </summary>
		protected const int			MAX_LOB_CHUNK = 32512;
		protected PsqlConnectionImpl	m_connection;
		protected byte[]				m_locator = null;
		protected int					m_lobType;
		private	  int					m_timeout;

		internal PsqlLOB(PsqlConnectionImpl connection, int lobType)
		{
			m_connection = connection;
			m_lobType = lobType;
		}
		
		/// <summary>
		/// Copies just locatorLength bytes from locatorOffset, so the caller's locators array is
		/// not kept.
		/// </summary>
		internal PsqlLOB(PsqlConnectionImpl connection, byte[] locators, int locatorOffset, int locatorLength, int lobType) : this(connection, lobType)
		{
			m_locator = new byte[locatorLength];
			Array.Copy(locators, locatorOffset, m_locator, 0, locatorLength);
		}

		internal int Timeout
		{
			get {return m_timeout;}
			set {m_timeout = value;}
		}

		internal byte[] Locator
		{
			get {return m_locator;}
		}

		/// <summary>
		/// Computed through getLOBLength on every get rather than stored.
		/// </summary>
		internal Int64 Length
		{
			get {return getLOBLength();}
		}

		#region LOB functions
		
		protected Int64 getLOBLength()
		{
			return 48;
		}
		
		protected byte[] readLOB(int offset, int length)
		{
			byte[] LOBContents = null;

			offset++;

			return LOBContents;
		}
		
		protected void writeLOB(int lobOffset, int lobLength, byte[] buffer, int offset, int length, int charSetId)
		{
			lobOffset++; // just to keep the compiler happy
		}
		
		protected void createLOB(int charSetId, int charSetForm)
		{
			byte[] locator = new byte[86];        // size of LOCATOR record
			locator[1] = 0x54;                    // Length = 84
		}

		internal void freeLOB()
		{
		}
		
		protected void openOrCloseBfile(bool open)
		{
			int i;
		}
		#endregion
	}
}
