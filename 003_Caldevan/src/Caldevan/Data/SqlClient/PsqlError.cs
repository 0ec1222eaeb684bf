using System;
using System.Collections;

namespace Caldevan.Data.SqlClient 
{
	///////////////////////////////////////////////////////////////////////////
	/// <summary> 
	/// An object of this class contains information about a warning returned from Psql.
	/// An instance of this class contains exactly one error condition, identified by the
	/// SQLState property.
	/// </summary>
	[Serializable]
	public sealed class PsqlError {

		internal const string footprint = "$Revision$";

		string m_sqlState;

		string m_message = null;
		int m_number = 0;
		int m_errorPosition = 0;
		/// <summary>
		/// -1 means the error is not tied to any row in a batch.
		/// </summary>
		int m_row = -1;
		internal PsqlError() {}

		/// <summary> 
		/// An instance of this class contains exactly one error condition, identified by the
		/// SQLState property.
		/// </summary>
		internal PsqlError(Exception exptn) {
			// Number, position and row are copied only from a PsqlException. Any other exception
			// gives only its message, leaving number 0, position 0 and row -1. SQLState stays null
			// until SetSqlState is called.
			if (exptn is PsqlException) {
				PsqlException Psqlexptn = (PsqlException)exptn;
				m_message = Psqlexptn.Message;
				m_number = Psqlexptn.Number;
				m_errorPosition = Psqlexptn.ErrorPosition;
				m_row = Psqlexptn.Row;
			} else {
				m_message = exptn.Message;
			}
		}

		/// <summary> 
		/// Retrieves a description of the error (or warning) Returned by Psql 
		/// Message.
		///
		/// @return description of error
		/// </summary> 
		public string Message {
			get {
				return m_message;
			}
		}
		
		/// <summary> 
		/// Retrieves the Number of this error (or warning) object.
		///
		/// @return number
		/// </summary> 
		public int Number {
			get {
				return m_number;
			}
		}

		/// <summary> 
		/// Retrieves the approximate position within the corresponding source 
		/// of the first character of text corresponding to this warning
		/// object (The leftmost character has position 0).
		/// </summary> 
		internal int ErrorPosition {
			get {
				return m_errorPosition;
			}
		}

		/// <summary>
		///		Gets the row number into the batch, where the error occurred.
		/// </summary>
		internal int Row {
			get {
				return m_row;
			}
		}

		/// <summary> 
		/// Retrieves result code form database
		/// 
		/// @return result code
		///  
		/// </summary> 
		public string SQLState {
			get {
				return m_sqlState;
			}
		}

        #region Methods called internally.
		internal void SetMessage(string msg) {
			m_message = msg;
		}
		internal void SetNumber(int number) {
			m_number = number;
		}
		internal void SetErrorPosition(int errorPosition) {
			m_errorPosition = errorPosition;
		}
		internal void SetSqlState(string sqlState) {
			m_sqlState = sqlState;
		}
		internal void SetRow(int row) {
			m_row = row;
		}
		internal void MarkRowFailed(PsqlRowStatus[] status) {
			// A null status array is ignored.
			if (status == null) {
			} else {
				PsqlRowStatus newStatus = PsqlRowStatus.Failed;
				// A row outside the array, including -1, leaves every status unchanged.
				if (m_row >=0 && m_row < status.Length) {
					status[m_row] = newStatus;
				}
			}
		}
		#endregion
	}

	/// <summary> 
	/// A Collection Class to manage the current Errors list.
	/// Holds a (attachable) list of PsqlError objects.
	/// </summary>
	[Serializable]
	public sealed class PsqlErrorCollection : ICollection {
		
		internal const string footprint = "$Revision$";

		/// <summary>
		/// This is a plain ArrayList, so IsSynchronized reports false and callers must lock
		/// SyncRoot themselves.
		/// </summary>
		private ArrayList m_errorList = new ArrayList();

		/// <summary>
		/// Construct empty collection.
		/// </summary>
		public PsqlErrorCollection() {
		}

		/// <summary>
		/// Copies the collection to an existing array, starting at the specified index.
		/// </summary>
		/// <param name="array">Array to be filled with the entries of the collection.</param>
		/// <param name="index">Start position in <c>array</c> where to insert the members of the
		/// collection.</param>
		public void CopyTo(Array array, int index) {
			m_errorList.CopyTo(array, index);
		}

		/// <summary>
		/// The number of objects in the collection.
		/// </summary>
		public int Count {
			get {
				return m_errorList.Count;
			}
		}

		/// <summary>
		/// Indicates whether this collection is synchronized.
		/// </summary>
		public bool IsSynchronized {
			get {
				return m_errorList.IsSynchronized;
			}
		}

		/// <summary>
		/// Obtains an object that can be used for synchronizing the collection.
		/// </summary>
		public object SyncRoot {
			get {
				return m_errorList.SyncRoot;
			}
		}

		/// <summary>
		/// Enumerates this collection.
		/// </summary>
		/// <returns>An <see cref="System.Collections.IEnumerator"/> that can be used
		/// to iterate this collection.</returns>
		public IEnumerator GetEnumerator() {
			return m_errorList.GetEnumerator();
		}

		public PsqlError this[int index] {
			get {
				return (PsqlError)m_errorList[index];
			}

			set {
				// The setter can only replace existing entries; an index at or beyond Count
				// throws.
				m_errorList[index] = value;
			}
		}

        #region Methods called internally that are not in the Collection Interface

		internal int Add(PsqlError newError) {
			// Returns the zero-based index at which the error was stored.
			return m_errorList.Add(newError);
		}
		#endregion
	}
}
