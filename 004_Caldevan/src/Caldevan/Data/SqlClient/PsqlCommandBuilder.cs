/*
 * Generates insert, update and delete commands for a PsqlDataAdapter from the adapter's select
 * command, on top of DbCommandBuilder. Identifiers are wrapped in double quotes with embedded
 * quotes doubled, and parameters are positional '?' markers named P plus their ordinal.
 * GetSchemaTable keeps the last schema table so IsKey can read key flags from it. The builder adds
 * or removes its RowUpdating handler on an adapter when the base class attaches or detaches it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
	public sealed partial class PsqlCommandBuilder : DbCommandBuilder
	{
		#region Fields

		internal const string RevisionTag = "$Revision$";
		bool					allowUpdateWithoutKey;
		DataTable				scms;

		#endregion // Fields

		#region Constructors

		public PsqlCommandBuilder()
		{
            // These quote characters match what QuoteIdentifier and UnquoteIdentifier use.
            QuotePrefix="\"";
            QuoteSuffix="\"";
		}

		public PsqlCommandBuilder(PsqlDataAdapter adapter)
		{
            QuotePrefix="\"";
            QuoteSuffix="\"";
            DataAdapter=adapter;
		}

		#endregion // Constructors

		#region Properties

		public new PsqlDataAdapter DataAdapter
		{
			// Reads null when the base adapter is not a PsqlDataAdapter.
			get { return base.DataAdapter as PsqlDataAdapter; }
			set { base.DataAdapter = value; }
		}
		#endregion // Properties

		#region Methods

		public override string QuoteIdentifier (string unquotedIdentifier)
		{
			if (unquotedIdentifier == null)
				throw CommonHelper.NewArgumentNullException();

			// Embedded quotes are doubled, e.g. my"col becomes "my""col".
			StringBuilder buf = new StringBuilder ();
			buf.Append ('"');
			buf.Append (unquotedIdentifier.Replace ("\"", "\"\""));
			buf.Append ('"');
			return buf.ToString ();
		}

		public override string UnquoteIdentifier (string quotedIdentifier)
		{
			if (quotedIdentifier == null)
				throw CommonHelper.NewArgumentNullException();
			// Requires at least two characters, with a quote at each end. Inner doubled quotes are
			// collapsed, so "a""b" gives a"b and "" gives an empty string.
			if (quotedIdentifier.Length < 2 || quotedIdentifier [0] != '"' ||
				quotedIdentifier [quotedIdentifier.Length - 1] != '"')
                throw CommonHelper.NewArgumentException();

			return quotedIdentifier.Substring (1, quotedIdentifier.Length - 2)
				.Replace ("\"\"", "\"");
		}

		public new PsqlCommand GetDeleteCommand()
		{
			return (PsqlCommand) base.GetDeleteCommand();
		}

		public new PsqlCommand GetDeleteCommand(bool useColumnsForParameterNames)
		{
			return (PsqlCommand) base.GetDeleteCommand(useColumnsForParameterNames);
		}

		public new PsqlCommand GetInsertCommand()
		{
			return (PsqlCommand) base.GetInsertCommand();
		}

		public new PsqlCommand GetInsertCommand(bool useColumnsForParameterNames)
		{
			return (PsqlCommand) base.GetInsertCommand(useColumnsForParameterNames);
		}

		public new PsqlCommand GetUpdateCommand()
		{
			return (PsqlCommand) base.GetUpdateCommand();
		}

		public new PsqlCommand GetUpdateCommand(bool useColumnsForParameterNames)
		{
            return (PsqlCommand)base.GetUpdateCommand(useColumnsForParameterNames);
		}

		[Obsolete ("Key column is required")]
		public bool AllowUpdateWithoutKey
		{
			get { return allowUpdateWithoutKey; }
			set { allowUpdateWithoutKey = value; }
		}
		protected override string GetParameterName(int parameterOrdinal)
		{
            // Ordinal 1 gives "P1"; the name only labels the parameter, since the placeholder is
            // positional.
            return "P" + parameterOrdinal.ToString(CultureInfo.CurrentCulture);
		}
		protected override string GetParameterName(string parameterName)
		{
			return parameterName;
		}
		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			// Every placeholder is "?", so generated SQL binds parameters by position.
			return "?";
		}

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			// The adapter already held by the builder has the handler removed; any other adapter
			// has it added.
			if (adapter == base.DataAdapter)
				((PsqlDataAdapter)adapter).RowUpdating -=
					new PsqlRowUpdatingEventHandler(RowUpdatingHandler);
			else
				((PsqlDataAdapter)adapter).RowUpdating +=
					new PsqlRowUpdatingEventHandler(RowUpdatingHandler);

		}

		protected override DataTable GetSchemaTable(DbCommand srcCommand)
		{
			// Cached so IsKey can look up columns of the same schema table.
			scms = base.GetSchemaTable(srcCommand);
			return scms;
		}

        private void RowUpdatingHandler(object sender, PsqlRowUpdatingEventArgs e)
        {
            base.RowUpdatingHandler(e);
        }

		protected override DbCommand InitializeCommand(DbCommand command) 
		{
            DbCommand cmd = base.InitializeCommand(command);
            // Clears any parameters of the initialized command so the generated one starts with
            // none.
            cmd.Parameters.Clear();
			return cmd;
		}
		private bool IsKey (DataRow schemaRow, string columnName)
		{
			// Relies on GetSchemaTable having run first; a null cell counts as not a key.
			DataColumn key = scms.Columns [columnName];
			if (!schemaRow.IsNull (key) && (bool) schemaRow [key])
				return true;
			else
				return false;
		}

		private void RowUpdatedHandler (IDataParameterCollection cmdParams, PsqlRowUpdatedEventArgs e)
		{
			DataRow row = e.Row;
			DataTableMapping tableMapping = e.TableMapping;
			// Passthrough is kept; any other missing-mapping setting is treated as Error.
			MissingMappingAction action = (DataAdapter.MissingMappingAction == MissingMappingAction.Passthrough) ? MissingMappingAction.Passthrough : MissingMappingAction.Error;
			for (int i=0; i < cmdParams.Count; ++i)
			{
				IDataParameter p = (IDataParameter) cmdParams [i];
				// Only return-value parameters are written back, into the row column mapped from
				// their SourceColumn; other directions are skipped.
				if (ParameterDirection.ReturnValue == p.Direction)
				{
					DataColumnMapping columnMapping = null;
					DataColumn dataColumn = null;
					columnMapping = tableMapping.GetColumnMappingBySchemaAction (p.SourceColumn, action);
					if (columnMapping != null)
					{
						dataColumn = columnMapping.GetDataColumnBySchemaAction (row.Table, null, MissingSchemaAction.Error);
						if (dataColumn != null)
							row [dataColumn] = p.Value;
					}
				}
			}
		}	
		#endregion // Methods
	}
}
