/*
 * Carries an error collection, a message and a fixed source string for an informational message
 * event. Every constructor ends with the same three setter calls, and the public properties only
 * read the fields that those internal setters fill.
 */
using System;
using System.Security;
using System.Diagnostics.CodeAnalysis;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
	public class PsqlInfoMessageEventArgs : EventArgs
	{
		internal const string InfoArgsRevision = "$Revision$";


		/// <summary>
		/// Takes the message from the first error, so the collection needs at least one entry.
		/// </summary>
		internal PsqlInfoMessageEventArgs(PsqlErrorCollection errors)
		{
			this.SetErrors(errors);
			this.SetMessage(errors[0].Message);
			this.SetSource("Bradenex Zen ADO.NET Data Provider");
		}

		internal PsqlInfoMessageEventArgs(string msg, PsqlErrorCollection errors)
		{
			this.SetErrors(errors);
			this.SetMessage(msg);
			this.SetSource("Bradenex Zen ADO.NET Data Provider");
		}
		
		/// <summary>
		/// Builds a one-error collection whose message is the resource text keyed by the enum name;
		/// the row argument is stored as the error position.
		/// </summary>
		internal PsqlInfoMessageEventArgs(PsqlExceptionReason r, int code, int row)
		{
			PsqlErrorCollection errors = new PsqlErrorCollection();
			PsqlError error = new PsqlError();
			error.SetErrorPosition(row);
			error.SetNumber(code);
			error.SetMessage(PsqlException.GetReasonMessage(r));
			errors.Add(error);

			this.SetErrors(errors);
			this.SetMessage(error.Message);
			this.SetSource("Bradenex Zen ADO.NET Data Provider");
		}

		/// <summary>
		/// Same as the reason-based constructor, but the message is supplied directly.
		/// </summary>
		internal PsqlInfoMessageEventArgs(string msg,
			int code, int row)
		{
			PsqlErrorCollection errors = new PsqlErrorCollection();
			PsqlError error = new PsqlError();
			error.SetErrorPosition(row);
			error.SetNumber(code);
			error.SetMessage(msg);
			errors.Add(error);

			this.SetErrors(errors);
			this.SetMessage(error.Message);
			this.SetSource("Bradenex Zen ADO.NET Data Provider");
		}

		public PsqlErrorCollection Errors
		{
			get
			{
				return m_errors;
			}
		}

		public string Message
		{
			get
			{
				return m_message;
			}
		}

		public string Source
		{
			get
			{
				return m_source;
			}
		}

		internal void SetSource(string msg)
		{
			m_source = msg;
		}

		internal void SetMessage(string msg)
		{
			m_message = msg;
		}

		internal void SetErrors(PsqlErrorCollection pers)
		{
			m_errors = pers;
		}

		PsqlErrorCollection m_errors;
		string m_message;
		string m_source;
	}
}
