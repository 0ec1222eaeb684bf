using System;
using System.Collections.Generic;
using System.Data;
using Caldevan.Data.SqlClient.Connector;
using Core.Common;
using MiviTra.Parser;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Rest of PsqlCommand: the execution step shared by ExecuteNonQuery, ExecuteScalar and
	/// ExecuteReader.
	/// </summary>
	public sealed partial class PsqlCommand
	{
		/// <summary>
		/// With splitOnly true nothing is sent: the text is cut into statements at ';' and
		/// mExecMode is set, 1 to send the text as one batch, 0 to run its statements one by one
		/// (text holding both '?' markers and ';'), and null is returned. Otherwise the whole text
		/// (statementIndex -1) or statement statementIndex runs with its parameters bound in
		/// marker order, mRecordsAffected takes the server's count, and a reader on the result is
		/// returned; openReader makes it the command's open reader.
		/// </summary>
		internal PsqlDataReader GetReader(bool splitOnly, CommandBehavior behavior, bool openReader, int statementIndex)
		{
			if (splitOnly)
			{
				List<string> pieces = new List<string>();
				int markers = ScanCommandText(mCommandText, pieces);
				mStatements = pieces.ToArray();
				mExecMode = (markers > 0 && mStatements.Length > 1) ? 0 : 1;
				return null;
			}

			string text = (statementIndex < 0) ? mCommandText : mStatements[statementIndex];
			ServerConnection session = Session;
			if (mStmt == null || mStmt.Connection != session)
				mStmt = new CommandState(session, this);

			PsqlParameterCollection parameters = Parameters;
			// A stored procedure's name goes out as "call name(?,...,?)", one marker a parameter,
			// as the other stack's command writes it.
			if (mCommandType == CommandType.StoredProcedure && !text.StartsWith("call") && !text.StartsWith("{call"))
				text = "call " + text + "(" + string.Join(",", System.Linq.Enumerable.Repeat("?", parameters.Count)) + ")";
			// The statements before this one use up the parameters of their own markers.
			int first = 0;
			List<PsqlParameter> byName = null;
			if (statementIndex < 0 && BindByName)
			{
				// Named markers (@name) take the parameter of that name, in marker order.
				SqlStatement statement = new SqlStatement(text, SqlStatement.FlagParameters, '?', false, null, ParserDialect);
				byName = new List<PsqlParameter>();
				ValidateBindings(false, parameters, false, statement, statement.CountPlaceholders(), ParameterMode, byName);
				parameters.BindInOrder(session, byName);
			}
			else if (statementIndex < 0)
			{
				parameters.BindBatch(session, parameters.Count, 0, 0, true, 1, 0, parameters.Count);
			}
			else
			{
				for (int i = 0; i < statementIndex; i++)
					first += ScanCommandText(mStatements[i], null);
				int count = ScanCommandText(text, null);
				parameters.BindBatch(session, count, 0, 0, false, 0, first, count);
			}

			mStmt.CommandText = text;
			mStmt.IsPrepared = mPrepared;
			FieldCollection fields = mStmt.ExecuteCursor(new DeletionSet(), true, false, this);
			mRecordsAffected = mStmt.RowCount;

			// The server's output values come back in the bound values, in binding order.
			ParameterValueList values = parameters.ParameterValues;
			for (int i = 0; i < values.Count && first + i < parameters.Count; i++)
			{
				PsqlParameter parameter = (byName != null) ? byName[i] : parameters[first + i];
				if (parameter.Direction != ParameterDirection.Input)
				{
					object value = values.GetValue(i).Value;
					parameter.Value = (value == null) ? DBNull.Value : value;
				}
			}

			mLastCommand = new StatementCacheKey();
			mLastCommand.CommandText = mCommandText;
			mLastCommand.CommandType = mCommandType;
			mLastCommand.Behavior = behavior;

			PsqlDataReader reader = new PsqlDataReader(this, mStmt, behavior, fields);
			if (openReader)
				OpenReader = reader;
			return reader;
		}

		/// <summary>
		/// Counts the '?' markers outside quoted text and, when pieces is given, cuts the text at
		/// each ';' outside quoted text ("a = 'x;y'; b" gives "a = 'x;y'" and " b").
		/// </summary>
		static int ScanCommandText(string text, List<string> pieces)
		{
			int markers = 0;
			int start = 0;
			char quote = '\0';
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '?')
					markers++;
				else if (c == ';' && pieces != null)
				{
					pieces.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}
			if (pieces != null)
				pieces.Add(text.Substring(start));
			return markers;
		}

		/// <summary>
		/// Double quotes around the name, embedded double quotes doubled, as PsqlCommandBuilder
		/// writes them.
		/// </summary>
		string QuoteIdentifier(string identifier)
		{
			return "\"" + identifier.Replace("\"", "\"\"") + "\"";
		}
	}
}
