/*
 * Builds the exceptions the SqlClient layer throws; callers throw what these methods return. Each
 * InvalidOperationException factory passes one CaldevanStrings message to the InvalidOperation
 * helper inherited from CEM. Each PsqlException factory first sends the new exception to
 * CommonTrace.TraceException, so it is traced when created rather than when caught.
 */
using System;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
	internal class PEM : CEM
	{
		/// <summary>
		/// Error number given to the PsqlException built by CommunicationLinkFailure, so callers
		/// can recognise that case by number.
		/// </summary>
		internal const int CommunicationLinkFailureNumber = 3113;

		/// <summary>
		/// A nonzero number is prefixed to the message in brackets, so 942 with "table missing"
		/// becomes "[942] table missing". Zero leaves the message as it is; position and row pass
		/// through unchanged.
		/// </summary>
		private static PsqlException Native(string resString, int number, int errorPosition, int row)
		{
            if (number != 0)
			{
				resString = string.Format("[{0}] {1}", number, resString);
			}

			PsqlException e = new PsqlException(resString, number, errorPosition, row);
			CommonTrace.TraceException(e);
			return e;
		}

		/// <summary>
		/// This overload never prefixes the number to the message and always passes 0 as the last
		/// argument of the PsqlException constructor.
		/// </summary>
		private static PsqlException Native(string resString, int number, string sqlState, Exception innerException)
		{
			PsqlException e = new PsqlException(resString, number, sqlState, 0);
			CommonTrace.TraceException(e);
			return e;
		}

		internal static InvalidOperationException ERR_LNA_BAD_RESPONSE()
		{
			return InvalidOperation(CaldevanStrings.ERR_LNA_BAD_RESPONSE);
		}

		internal static InvalidOperationException ERR_LNA_GET_ERRORS()
		{
			return InvalidOperation(CaldevanStrings.ERR_LNA_GET_ERRORS);
		}

		internal static InvalidOperationException ERR_LNA_INVALID_DATA_TYPE()
		{
			return InvalidOperation(CaldevanStrings.ERR_LNA_INVALID_DATA_TYPE);
		}

		internal static InvalidOperationException ERR_LNA_SESSION_CLOSED()
		{
			return InvalidOperation(CaldevanStrings.ERR_LNA_SESSION_CLOSED);
		}

		internal static InvalidOperationException ERR_NOT_IMPL()
		{
			return InvalidOperation(CaldevanStrings.ERR_NOT_IMPL);
		}

		internal static InvalidOperationException ERR_SQL_INCORRECT_CURSOR_TYPE()
		{
			return InvalidOperation(CaldevanStrings.ERR_SQL_INCORRECT_CURSOR_TYPE);
		}

		internal static InvalidOperationException ERR_SQL_INVALID_BIND_SIZE()
		{
			return InvalidOperation(CaldevanStrings.ERR_SQL_INVALID_BIND_SIZE);
		}

		internal static InvalidOperationException USER_CANCELED_OPERATION()
		{
			return InvalidOperation(CaldevanStrings.USER_CANCELED_OPERATION);
		}

		internal static InvalidOperationException LITERAL_FOR_INPUT_ONLY()
		{
			return InvalidOperation(CaldevanStrings.Caldevan_LITERAL_FOR_INPUT_ONLY);
		}

		internal static InvalidOperationException NoTcpAddressFound(string netServiceName)
		{
			return InvalidOperation(CaldevanStrings.NO_TCP_ADDRESS_FOUND, netServiceName);
		}

		internal static InvalidOperationException BadIsolationLevel()
		{
			return InvalidOperation(CaldevanStrings.Caldevan_BAD_ISOLATION_LEVEL);
		}

		internal static InvalidOperationException ParameterCountMismatch()
		{
			return InvalidOperation(CaldevanStrings.Caldevan_SP_PARAMETER_COUNT_MISMATCH);
		}

		/// <summary>
		/// Goes through the SQLSTATE overload, so the message carries no "[3113]" prefix; the
		/// number and "08S01" are attached as separate fields.
		/// </summary>
		internal static PsqlException CommunicationLinkFailure(Exception innerException)
		{
			return Native(CaldevanStrings.COMMUNICATION_LINK_FAILURE, CommunicationLinkFailureNumber, "08S01", innerException);
		}

		/// <summary>
		/// Wraps a whole error collection in one PsqlException and traces it like the single-error
		/// factories do.
		/// </summary>
		internal static Exception Native(PsqlErrorCollection errors)
		{
			PsqlException e = new PsqlException(errors);
			CommonTrace.TraceException(e);
			return e;
		}
	}
}
