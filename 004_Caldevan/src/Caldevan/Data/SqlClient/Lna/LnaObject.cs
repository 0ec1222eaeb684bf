using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Resources;
using System.Security.Cryptography;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// <p>
	/// Contains the logic to handle encodings and ancestors.
	/// 
	/// Version $Revision:   1.0  $ 
	/// </p>
	/// </summary>
	internal abstract class LnaObject
	{
		#region Internals

		internal LnaObject (LnaSession session)
		{
			this.m_session = session;
		}

		internal LnaObject (LnaObject parent)
		{
			this.m_session = parent.m_session;
			this.m_parent = parent;
			m_parent.AddChild (this);
			this.m_encoding = m_parent.Encoding;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Session object to the database server
		/// </summary>
		protected internal LnaSession m_session;

		/// <summary>
		/// Reference to a parent LNA object.
		/// </summary>
		protected internal LnaObject m_parent;

		/// <summary>
		/// Reference to another LNA object.
		/// </summary>
		protected internal ArrayList m_children;

		/// <summary>
		/// Are we clearing errors connection errors? Initialized to be false
		/// </summary>
		protected internal bool m_errorsCleared;

		/// <summary>
		/// Reference to the Encoding to use with this LNA object.
		/// </summary>
		protected internal Encoding m_encoding;
		#endregion

		#region Properties
		internal abstract bool IsClosed ();

		internal virtual Encoding Encoding
		{
			get
			{
				return m_encoding;
			}
			set
			{
				m_encoding = value;
			}
		}
		#endregion

		#region private methods

		private void AddChild (LnaObject child)
		{
			// Too slow..., should happen less often
			if (m_children == null)
			{
				m_children = new ArrayList ();
			}

			lock (m_children)
			{
				m_children.Add (child);
			}
		}

		private void RemoveChild (LnaObject child)
		{
			if (m_children != null)
			{
				lock (m_children)
				{
					m_children.Remove (child);
				}
			}
		}

		#endregion

		#region Methods

		~LnaObject ()
		{
			try
			{
				Close ();
			}
			catch
			{
				// This code is caused by the CLR not guaranteeing the reverse order of the
				// finalize methods. So once our 'Session' object is finalized our finalizers
				// are trying to do remoting calls after our session object has already been
				// finalized.
			}
		}

		/// <summary>
		/// Discontinue usage and release resources of objects that are this objects children
		/// </summary>
		internal virtual void Close ()
		{
			// Remove me from my parent
			if (this.m_parent != null)
			{
				m_parent.RemoveChild (this);
				m_parent = null;
			}

			// Remove children
			if (this.m_children != null)
			{
				lock (m_children)
				{
					while (this.m_children.Count != 0)
					{
						LnaObject child = (LnaObject) this.m_children[m_children.Count - 1];

						// If child is addded while we are clearing children?
						if (child != null)
						{
							child.Close ();
						}
					}
				}
				m_children = null;
			}
		}

		/// <summary>
		/// Clears all of the error queues
		/// </summary>
		internal void ClearErrors ()
		{
			//  When errors are cleared encoding error will always be picked up. Set flag
			//  so that clear is only done once per connection.
			this.m_errorsCleared = true;
		}

		/// <summary>
		/// Gets any errors that were issued by the previously run functions.
		/// </summary>
		/// <returns>LnaException or null if no exceptions were found</returns>
		internal virtual LnaException GetErrors()
		{
			return GetErrors (0, 0);
		}

		/// <summary>
		/// Gets any errors that were issued by the previously run functions.
		/// </summary>
		/// <param name="connHandle"></param>
		/// <param name="stmtHandle"></param>
		/// <returns>LnaException or null if no exceptions were found</returns>
		protected internal LnaException GetErrors (int connHandle, int stmtHandle)
		{
			if (this.m_errorsCleared)
			{
				return null;
			}

			try
			{
				LnaRequest req = new LnaRequest (this);
				req.Function = 12;	// get errors
				req.Write (connHandle);
				req.Write (stmtHandle);
				LnaResponse res = this.m_session.Request (req);

				LnaException exception = null, lastException = null;

				int size = res.ReadInt32();

				for(int i = 0; i < size; i++)
				{
					string state = res.ReadString (res.Encoding);
					int nat = res.ReadInt32 ();
					string message = res.ReadString (res.Encoding);

					LnaException exc = new LnaException (state, message, nat);

					if (exception == null)
					{
						exception = exc;

					}
					else
					{
						lastException.SetNextException (exc);
					}
					lastException = exc;
				}

				res.ReadInt16 ();	// Guess the return code.

				short retCode = res.ReturnCode;
				
				if (retCode < 0)
				{
					exception = new LnaException ("S1000", LocalStrings.ERR_LNA_GET_ERRORS, retCode);
				}

				return exception;
			}
			catch (IOException x)
			{
				throw new LnaException (x.ToString ());
			}
		}

		/// <summary>
		/// Check for errors. If an error is found, the errors reported by the
		/// server are collected and thrown as a PsqlException.
		/// </summary>
		/// <param name="res">Response from the ODBCEngine.</param>
		protected internal void CheckError(LnaResponse res)
		{
			if (res != null)
			{
				short retCode = res.ReturnCode;
			
				if (retCode < 0)
				{
					LnaException exception = this.GetErrors ();
					int SQLState = 0;
					try
					{
						SQLState = System.Convert.ToInt32 (exception.SQLState);
					}
					catch {}

					if (exception == null)
					{
						exception = new LnaException ("S1000", LocalStrings.ERR_SQL_UNKNOWN_ERROR + " : " +
							retCode, retCode);
					}
					
					PsqlException psqlException = PsqlException.createLnaServerException(exception.errno, SQLState, exception.ToString());
					throw psqlException;  
				}
			}
		}
		#endregion
	}
}
