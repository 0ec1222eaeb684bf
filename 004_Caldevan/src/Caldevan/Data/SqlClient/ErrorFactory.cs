/*
 * Builds the provider's exceptions in one place. Most members wrap a CaldevanStrings resource text
 * in an InvalidOperationException through the inherited NewInvalidOperationException and return it
 * for the caller to throw. PsqlException instances come from the private CreateException overloads
 * or FromErrorCollection, and each is logged through TraceLog.LogError before it is handed back.
 */
using System;

using Core.Common;
using System.Data.Common;
using System.Net.Sockets;

namespace Caldevan.Data.SqlClient
{
	internal class ErrorFactory : CommonHelper
	{
		internal const int GenericErrorCode = 3113;
		internal const int SocketTimeoutErrorCode = 10060;

		/// <summary>
		/// A nonzero code is prefixed to the message, so code 3113 and message "x" give "[3113] x",
		/// while code 0 leaves the message as it is. The exception carries a single error with the
		/// given state and row.
		/// </summary>
		private static PsqlException CreateException(string message, int code, string state, int row)
		{
			if (code != 0)
			{
				message = string.Format("[{0}] {1}", code, message);
			}

			PsqlException exception = new PsqlException(message, code, state, row);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// Called by BulkCopyAborted(Exception); this overload keeps the message exactly as given
		/// and sets the row to 0.
		/// </summary>
		private static PsqlException CreateException(string message, int code, string state, Exception inner)
		{
			PsqlException exception = new PsqlException(message, code, state, 0);
			TraceLog.LogError(exception);
			return exception;
		}

		internal static InvalidOperationException PrepareRequiresParamSize()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_LNA_BAD_RESPONSE);
		}

		internal static InvalidOperationException PrepareRequiresParamType()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_LNA_GET_ERRORS);
		}

		internal static InvalidOperationException BulkCopyNonUniformColumnMapping()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_LNA_INVALID_DATA_TYPE);
		}

		internal static InvalidOperationException BulkCopyUndefinedColumnMapping()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_LNA_SESSION_CLOSED);
		}

		internal static InvalidOperationException BulkCopyInProgressChangesProhibited()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_NOT_IMPL);
		}

		internal static InvalidOperationException BulkCopyConflictingTransactionOption()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_SQL_INCORRECT_CURSOR_TYPE);
		}

		internal static InvalidOperationException BulkCopyAborted()
		{
			return NewInvalidOperationException(CaldevanStrings.ERR_SQL_INVALID_BIND_SIZE);
		}

		internal static InvalidOperationException ReaderAlreadyActiveForConnection()
		{
			return NewInvalidOperationException(CaldevanStrings.USER_CANCELED_OPERATION);
		}


		internal static InvalidOperationException NewFormatException()
		{
			return NewInvalidOperationException(CaldevanStrings.Caldevan_LITERAL_FOR_INPUT_ONLY);
		}

		/// <summary>
		/// The server name is passed as the single format argument for the resource text.
		/// </summary>
		internal static InvalidOperationException InvalidMixedSecureCredentialAndAuthentication(string server)
		{
			return NewInvalidOperationException(CaldevanStrings.NO_TCP_ADDRESS_FOUND, new object[] { server });
		}

		internal static InvalidOperationException NewArithmeticException()
		{
			return NewInvalidOperationException(CaldevanStrings.Caldevan_BAD_ISOLATION_LEVEL);
		}

		internal static InvalidOperationException BulkCopyRowLimitExceeded()
		{
			return NewInvalidOperationException(CaldevanStrings.Caldevan_SP_PARAMETER_COUNT_MISMATCH);
		}

		internal static InvalidOperationException InvalidMixedCredentialUsage()
		{
			throw new InvalidOperationException(CaldevanStrings.PARAMETER_MISSING);
		}

		/// <summary>
		/// The procedure name is formatted into the resource text here, before it reaches
		/// NewInvalidOperationException.
		/// </summary>
		internal static InvalidOperationException MustBeReadOnly(string procName)
		{
			return NewInvalidOperationException(
				String.Format(CaldevanStrings.PROC_FUNC_DOES_NOT_EXIST, procName));
		}

		internal static PsqlException BulkCopyAborted(Exception e)
		{
			string msg = CaldevanStrings.COMMUNICATION_LINK_FAILURE;
			int errcode = GenericErrorCode;
			// A null e, or one whose inner exception is not a SocketException, keeps the default
			// message and GenericErrorCode.
			SocketException se = (e == null) ? null : e.InnerException as SocketException;

			// Only a socket error whose native code equals SocketTimeoutErrorCode switches to that
			// code and puts the outer exception's message in front.
			if (se != null &&
				se.NativeErrorCode == SocketTimeoutErrorCode)
			{
				msg = e.Message + " " + CaldevanStrings.COMMUNICATION_LINK_FAILURE;
				errcode = SocketTimeoutErrorCode;
			}

			// The SQLSTATE is 08S01 in both branches.
			return CreateException(msg, errcode, "08S01", e);

		}

		/// <summary>
		/// Wraps the whole collection in one PsqlException, so its Number and SQLState come from
		/// the first error.
		/// </summary>
		internal static Exception FromErrorCollection(PsqlErrorCollection pers)
		{
			PsqlException pe = new PsqlException(pers);
			TraceLog.LogError(pe);
			return pe;
		}
	}

}
