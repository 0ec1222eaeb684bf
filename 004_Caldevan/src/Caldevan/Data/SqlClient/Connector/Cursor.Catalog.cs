/*
 * Runs the statement-level catalog calls. ExecuteCatalog matches the call name against a fixed set
 * of names and picks a request function. StartRequest then resets the shared writer and puts the
 * cursor handle first, so every argument write must come after it. The arguments are the named
 * parameters in a fixed order: text as ASCII, with empty text sent as null, and a few values as
 * integers. The reply's column description goes into columns before FinishExecute handles the
 * status. The rows are then fetched on the returned ResultSetCursor.
 */
using System;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Statement-level catalog calls ("SP1"): the command text names the call (RPC_TablesSP1,
	/// RPC_ColumnsSP1, ...) and the arguments are taken from the command's parameters by name.
	/// </summary>
	internal partial class Cursor
	{
		/// <summary>
		/// Runs the catalog call named in name; columns receives the result's description and
		/// the rows are fetched on the returned cursor. An empty argument goes out as null.
		/// </summary>
		internal ResultSetCursor ExecuteCatalog(string name, PsqlParameterCollection parameters, DeletionSet columns)
		{
			System.Text.Encoding ascii = ProtocolConstants.AsciiEncoding;
			// The name is matched by substring, so extra text around the call name is allowed; the
			// first branch whose name appears wins.
			if (name.IndexOf("RPC_TablesSP1") >= 0)
			{
				StartRequest(64);
				response.WriteString(CatalogText(parameters, "tableQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "tableOwner"), ascii);
				response.WriteString(CatalogText(parameters, "tableName"), ascii);
				// tableType goes out as an Int32 after Convert.ToInt32 of the parameter's value.
				response.WriteInt32(Convert.ToInt32(parameters["tableType"].Value));
			}
			else if (name.IndexOf("RPC_ColumnsSP1") >= 0)
			{
				StartRequest(56);
				response.WriteString(CatalogText(parameters, "tableQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "tableOwner"), ascii);
				response.WriteString(CatalogText(parameters, "tableName"), ascii);
				response.WriteString(CatalogText(parameters, "columnName"), ascii);
			}
			else if (name.IndexOf("RPC_ForeignKeysSP1") >= 0)
			{
				StartRequest(57);
				response.WriteString(CatalogText(parameters, "tableQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "tableOwner"), ascii);
				response.WriteString(CatalogText(parameters, "primaryTableName"), ascii);
				response.WriteString(CatalogText(parameters, "foreignTableQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "foreignTableOwnerName"), ascii);
				response.WriteString(CatalogText(parameters, "foreignTableName"), ascii);
			}
			else if (name.IndexOf("RPC_StatisticsSP1") >= 0)
			{
				StartRequest(62);
				response.WriteString(CatalogText(parameters, "tableQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "tableOwner"), ascii);
				response.WriteString(CatalogText(parameters, "tableName"), ascii);
				// Convert.ToInt16 throws OverflowException for a numeric value outside the Int16
				// range, so unique and accuracy must fit in a short.
				response.WriteInt16(Convert.ToInt16(parameters["unique"].Value));
				response.WriteInt16(Convert.ToInt16(parameters["accuracy"].Value));
			}
			else if (name.IndexOf("RPC_PrimaryKeysSP1") >= 0)
			{
				StartRequest(58);
				response.WriteString(CatalogText(parameters, "tableQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "tableOwner"), ascii);
				response.WriteString(CatalogText(parameters, "primaryTableName"), ascii);
			}
			else if (name.IndexOf("RPC_ProceduresSP1") >= 0)
			{
				StartRequest(60);
				response.WriteString(CatalogText(parameters, "procQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "procOwner"), ascii);
				response.WriteString(CatalogText(parameters, "procName"), ascii);
			}
			else if (name.IndexOf("RPC_ProcedureColumnsSP1") >= 0)
			{
				StartRequest(59);
				response.WriteString(CatalogText(parameters, "procQualifier"), ascii);
				response.WriteString(CatalogText(parameters, "procOwner"), ascii);
				response.WriteString(CatalogText(parameters, "procName"), ascii);
				response.WriteString(CatalogText(parameters, "colName"), ascii);
			}
			else
			{
				// StartRequest has not run on this path, so the writer is left untouched when an
				// unknown name is rejected.
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_NOT_IMPL);
			}
			response.WriteBoolean(false);
			PacketReader reply = Send();
			// The status is kept for FinishExecute, which runs only after the column description
			// has been read off the reply in order.
			short status = reply.ReturnCode;
			columns.Read(reply);
			// Rows affected stays -1 unless the server answers -15, which sends the streamed
			// parameters and takes their count; status 1 throws only when GetErrors returns a
			// message.
			rowsAffected = FinishExecute(reply, status, parameters.ParameterValues, -1);
			// Unlike Execute, a cursor is returned here even when the result has no columns.
			return new ResultSetCursor(this, columns);
		}

		private static string CatalogText(PsqlParameterCollection parameters, string key)
		{
			// Convert.ToString gives an empty string for a null value, so both null and "" are
			// sent as null.
			string text = Convert.ToString(parameters[key].Value);
			return (text == "") ? null : text;
		}
	}
}
