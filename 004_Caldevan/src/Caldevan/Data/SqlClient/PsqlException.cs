using System;
using System.Data;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;

using Core.Common;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Represents an exception thrown by Zen.
	/// </summary>
	[Serializable]
	public sealed class PsqlException : DbException
	{
		internal const string footprint = "$Revision$";

		private PsqlErrorCollection m_errors;

		/// <summary>
		/// This constructor is used when the error message is a string.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="code">The error code returned by Zen.</param>
		/// <param name="state">The SQLSTATE associated with the error.</param>
		/// <param name="row">The row with the error.</param>
		internal PsqlException(string message, int code, string state, int row)
		{
			// Wraps a single error in a one-item collection, so that Number, SQLState and the
			// other first-error accessors always have an entry to read.
			m_errors = new PsqlErrorCollection();
			PsqlError error = new PsqlError();
			error.SetMessage(message);
			error.SetNumber(code);
			error.SetSqlState(state);
			error.SetRow(row);
			m_errors.Add(error);

			// Must run after m_errors is filled, because AddProperties reads the first error.
			this.AddProperties();
		}

		/// <summary>
		/// This constructor is used when the message is a collection of 
		/// error messages.
		/// </summary>
		/// <param name="errCollection">A collection of errors.</param>
		internal PsqlException(PsqlErrorCollection errCollection)
		{
			// AddProperties reads errCollection[0], so an empty collection fails here.
			m_errors = errCollection;
            AddProperties();
		}


        private PsqlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key "Errors" must match the one written in GetObjectData. AddProperties is not
            // called here, because the Data entries are restored by the base constructor.
            m_errors = (PsqlErrorCollection)info.GetValue("Errors", typeof(PsqlErrorCollection));
        }

        /// <summary>
        /// Serializes the data from this exception.
        /// </summary>
        /// <param name="serializationInfo">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null)
            {
                throw CommonHelper.NewArgumentNullException();
            }
            serializationInfo.AddValue("Errors", m_errors, typeof(PsqlErrorCollection));
            base.GetObjectData(serializationInfo, context);
        }

        /// <summary>
		/// Access to the errors collection.
		/// </summary>
		public PsqlErrorCollection Errors
		{
			get
			{
				return m_errors;
			}
		}

		/// <summary>
		/// The message associated with the exception.
		/// </summary>
		public override string Message
		{
			get
			{
				string retVal;

				// A single message is returned unchanged; otherwise the messages are joined with
				// CRLF and no trailing separator. An empty collection gives an empty string.
				if (m_errors.Count == 1)
				{
					// there's only one error; don't bother appending anything.
					retVal = m_errors[0].Message;
				}

				else
				{
					// build a message from the set of error messages that we have.
					bool first = true;

					StringBuilder sb = new StringBuilder();
					foreach (PsqlError error in m_errors)
					{
						if (!first)
						{
							sb.Append("\r\n");
						}
						sb.Append(error.Message);
						first = false;
					}

					retVal = sb.ToString();
				}

				return retVal;
			}
		}


		/// <summary>
		/// Returns the error code reported by Zen.
		/// </summary>
		public int Number
		{
			get
			{
				// Reports only the first error; later errors are reached through Errors.
				return m_errors[0].Number;
			}
		}

		/// <summary>
		/// Returns the position of the error in the query.
		/// </summary>
		internal int ErrorPosition
		{
			get
			{
				return m_errors[0].ErrorPosition;
			}
		}

		/// <summary>
		/// Returns the row number of the error in a query.
		/// </summary>
		internal int Row
		{
			get
			{
				return m_errors[0].Row;
			}
		}

		/// <summary>
		/// Returns the SQLSTATE at the point of the error.
		/// </summary>
		public string SQLState
		{
			get { return m_errors[0].SQLState; }
		}

		internal static string FormatReasonMessage(PsqlExceptionReason r, string p1)
		{
			// The resource string for the reason is used as a format string, so any braces in it
			// must be valid composite-format placeholders.
			return string.Format(PsqlException.GetReasonMessage(r), p1);
		}

		internal static string FormatReasonWithTwoArgs(PsqlExceptionReason r, string p1, string p2)
		{
			return string.Format(PsqlException.GetReasonMessage(r), p1, p2);
		}

		internal static string GetReasonMessage(PsqlExceptionReason r)
		{
			string key = r.ToString();
			// The resource key is the enum member's name, so renaming a PsqlExceptionReason member
			// requires renaming its resource entry too.
			return PsqlException.m_resourceManager.GetString(key);
		}

		/// <summary>
		/// This is intended to be used internally.  It provides the caller a direct way to
		/// construct an exception from known values.  It also provides automated
		/// tracing information.
		/// </summary>
		/// <param name="code">The Caldevan internal error code.</param>
		/// <param name="r">The reason we're generating the exception.</param>
		internal static PsqlException CreateFromReason(int code, PsqlExceptionReason r)
		{
			// Code 42 gives a message such as "[42] text". SQLSTATE S1000 and row -1 mark a
			// general error that is not tied to a row.
			PsqlException exception = new PsqlException("[" + code.ToString() + "] " + GetReasonMessage(r),
				code, "S1000", -1);

			PsqlTrace.Exception(exception);

			return exception;
		}

		internal static PsqlException CreateFromMessage(string msg)
		{
			// Messages without a code of their own are reported with number 1.
			int codeDefault = 1;

			PsqlException exception = new PsqlException(msg,
				codeDefault, "S1000", -1);

			PsqlTrace.Exception(exception);

			return exception;
		}

		internal static PsqlException CreateWithSqlState(int code, string sqlstate, string msg)
		{
			PsqlException exception = new PsqlException(msg, code, sqlstate, -1);
			PsqlTrace.Exception(exception);

			return exception;
		}

		/// <summary>
		/// This provides a simple way for a caller to generate an exception based on
		/// our enumeration.  If we need an OutOfRange exception or an InvalidOperation exception,
		/// we throw that.  We return an exception compatible with what ADO expects.
		/// </summary>
		/// <param name="r">The reason for the exception.</param>
		internal static Exception CreateReasonException(PsqlExceptionReason r)
		{
			return BuildException(r, PsqlException.GetReasonMessage(r));
		}

		internal static Exception CreateReasonExceptionWithArg(PsqlExceptionReason r,
            string p1)
		{
			return BuildException(r, PsqlException.FormatReasonMessage(r, p1));
		}


		internal static Exception CreateReasonExceptionWithTwoArgs(PsqlExceptionReason r,
            string p1, string p2)
		{
			return BuildException(r, PsqlException.FormatReasonWithTwoArgs(r, p1, p2));
		}

		internal static Exception CreateFromErrors(PsqlErrorCollection errors)
		{
			PsqlException exception = new PsqlException(errors);
			PsqlTrace.Exception(exception);

			return exception;
		}

		internal void ApplyRowStatuses(PsqlRowStatus[] rowStatus)
		{
			// Row statuses are attached to the first error only.
			m_errors[0].MarkFailedRow(rowStatus);
		}

		private static Exception BuildException(PsqlExceptionReason r, string msg)
		{
			Exception retVal = null;

			// Usage-type reasons are turned into standard .NET exceptions. Every other reason
			// becomes a PsqlException with code 0, which means no "[code]" prefix is added.
			switch (r)
			{
				case PsqlExceptionReason.CALDEVAN_BAD_ISOLATION_LEVEL:
				case PsqlExceptionReason.CALDEVAN_SP_PARAMETER_COUNT_MISMATCH:
				case PsqlExceptionReason.CALDEVAN_LITERAL_FOR_INPUT_ONLY:
				case PsqlExceptionReason.CALDEVAN_NOT_CONNECTED:
				case PsqlExceptionReason.CALDEVAN_BAD_HOST_PORT:
				case PsqlExceptionReason.NO_TCP_ADDRESS_FOUND:
				case PsqlExceptionReason.CANNOT_USE_SP_WITH_ARRAY_BIND:
				case PsqlExceptionReason.CANNOT_USE_OUT_PARMS_WITH_ARRAY_BIND:
				case PsqlExceptionReason.OUTPUT_ARRAY_BIND_NOT_OK_WITH_INPUT:
				case PsqlExceptionReason.OUTPUT_ARRAY_BIND_ONLY_FOR_SP:
				case PsqlExceptionReason.BAD_SERVER_TYPE:
				case PsqlExceptionReason.ERR_SQL_INVALID_BIND_SIZE:
					retVal = new InvalidOperationException(msg);
					break;

				case PsqlExceptionReason.CALDEVAN_BAD_DATA_TYPE:
					retVal = new ArgumentOutOfRangeException(msg);
					break;

				default:
					retVal = new PsqlException(msg, 0, "S1000", -1);
					break;
			}

			// The message is traced whichever exception type is built.
			PsqlTrace.Exception(msg);
			return retVal;
		}

        /// <summary>
        /// Currently just adds connection information to the data property of the exception
        /// </summary>
        private void AddProperties()
        {
            // Data.Add throws if the key already exists, so this must run only once per instance;
            // the serialization constructor does not call it again.
            Data.Add("Caldevan.SQLState", SQLState);
            Data.Add("Caldevan.Number", Number);
            Data.Add("Caldevan.ErrorPosition", ErrorPosition);
        }

		static ResourceManager m_resourceManager = 
			new ResourceManager("Caldevan.Data.SqlClient.CaldevanStrings", typeof(PsqlException).Assembly);

	}
}
