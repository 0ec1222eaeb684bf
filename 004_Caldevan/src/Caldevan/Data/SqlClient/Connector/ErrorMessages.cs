/*
 * Loads localized error texts once, on first use of the class, from the strings resource set in
 * the executing assembly. Each field holds the text for one resource key.
 */
using System.Reflection;
using System.Resources;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class ErrorMessages
	{
		/// <summary>
		/// GetString returns null for a missing key. A missing resource set raises
		/// MissingManifestResourceException here, which surfaces as a TypeInitializationException
		/// on first access.
		/// </summary>
		private static ResourceManager resources = new ResourceManager("Caldevan.Data.SqlClient.Wire.strings", Assembly.GetExecutingAssembly());

		internal static string ErrorLnaGetErrors = resources.GetString("ERR_LNA_GET_ERRORS");

		internal static string ErrorSqlUnknown = resources.GetString("ERR_SQL_UNKNOWN_ERROR");

		internal static string ErrorLnaBadResponse = resources.GetString("ERR_LNA_BAD_RESPONSE");

		internal static string ErrorLnaSessionClosed = resources.GetString("ERR_LNA_SESSION_CLOSED");

		internal static string ErrorSqlInvalidParamNum = resources.GetString("ERR_SQL_INVALID_PARAM_NUM");

		internal static string ErrorLnaInvalidDataType = resources.GetString("ERR_LNA_INVALID_DATA_TYPE");

		internal static string ErrorSqlInvalidDataType = resources.GetString("ERR_SQL_INVALID_DATA_TYPE");

		internal static string ErrorSqlIncorrectCursorType = resources.GetString("ERR_SQL_INCORRECT_CURSOR_TYPE");

		internal static string ErrorSqlResultsetNotUpdatable = resources.GetString("ERR_SQL_RESULTSET_NOT_UPDATABLE");

		internal static string ErrorSqlInvalidColNum = resources.GetString("ERR_SQL_INVALID_COL_NUM");

		internal static string ErrorNotImplemented = resources.GetString("ERR_NOT_IMPL");
	}
}
