/*
 * Base for procedure parameter collections. It declares the output columns, builds the query text
 * by formatting the m_sql template with three caller restrictions, and copies each reader row into
 * the output by position. When DATA_TYPE is not null, its value is also used to fill the provider
 * type columns. The Direction column exists only when the FixParameterDirections schema option is
 * on, and it shifts every later column by one position. For that reason the type columns are
 * located by name, while the plain copy depends on the query returning columns in the schema
 * table's order.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Return a the list of Caldevan procedure params available to VisualStudio in the form required by VisualStudio
	/// </summary>
	internal class PsqlVSParametersBaseCollection : PsqlMetaDataCollection
	{
		/// <summary>
		/// Composite format template. InitializeCommand passes it to string.Format, so a null value
		/// throws ArgumentNullException and any literal braces must be doubled.
		/// </summary>
		protected string m_sql;

		protected override void AddSchemaTableColumns()
		{
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Schema, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Procedure, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Name, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Ordinal, typeof(int));
			// Optional column: when it is present, NativeDataType and every column after it move
			// one position right.
			if (Session.Options.IsSchemaOptionOn(MiviTra.Common.CommonSchemaOptions.FixParameterDirections))
			{
				m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Direction, typeof(string));
			}
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.NativeDataType, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Length, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Precision, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Scale, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.UserDataType, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDataType, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDbType, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.FrameworkDataType, typeof(string));
		}

		internal override void InitializeCommand()
		{
			// Restriction slots are 0 for the procedure schema, 1 for the procedure name and 2 for
			// the parameter name.
			string procSchema = GetDefaultRestriction(0, MiviTra.Common.CommonMetaDataColumnNames.ProcedureSchema);
			
			string procName = GetDefaultRestriction(1, MiviTra.Common.CommonMetaDataColumnNames.ProcedureName);

			string paramName = GetDefaultRestriction(2, MiviTra.Common.CommonMetaDataColumnNames.ParameterName);

			MiviTra.Common.CommonCollectionQuery q = CreateSingleQuery();
            // string.Format inserts the restriction strings directly into the text as {0}, {1} and
            // {2}, and a null restriction becomes an empty string.
            q.Command.CommandText = string.Format(m_sql, procSchema, procName, paramName);
		}

		protected override void MapRowValues(object[] readerValues, object[] mappedValues, MiviTra.Common.CommonCollectionQuery query)
		{
			int size = readerValues.Length;
			int pDataTypeIdx = m_dataReader.GetOrdinal("DATA_TYPE");

			bool dataTypeIsNull = Convert.IsDBNull(readerValues[pDataTypeIdx]);
			// Positional copy: reader column m goes to output column m, so the query's select list
			// must match the schema table's column order.
			for (int m = 0; m < size; ++m)
			{
				// Only a non-null DATA_TYPE gets the type handling below. A DBNull type is copied
				// through like any other value.
				if (m != pDataTypeIdx || dataTypeIsNull)
				{
					mappedValues[m] = readerValues[m];
				}
				else
				{
					// Convert the Type Name into a .Net Managed Provider Type Name
					string nativeType = (string)readerValues[pDataTypeIdx];
                    // The normalized name is both the value stored and the key for the type
                    // lookups that follow.
                    nativeType = FixNativeTypeName(nativeType);

					// Set the field value
					mappedValues[m] = nativeType;

					// Create the extra columns we can create from this
					PsqlDbType lbType = GetPsqlTypeFromNativeType(nativeType);
					// The provider type gives the meta type, which supplies the DbType, and the
					// framework Type. Type.ToString gives its full name, for example System.Int32.
					PsqlMetaType metaType = PsqlMetaType.GetMetaTypeForType(lbType);
					string providerDataType = GetFrameworkTypeFromNativeType(lbType).ToString();

					// set the values in the mapped value array
					mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.UserDataType)] = nativeType;
					// These indexes are looked up by name because the optional Direction column
					// can shift their positions.
					mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDataType)] = lbType;
					mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDbType)] = metaType.DbType;
					mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.FrameworkDataType)] = providerDataType;
				}
			}

            // With no reported type, Length is set to 50 after the loop, which replaces whatever
            // the positional copy wrote there.
            if (dataTypeIsNull)
            {
                // Set a default data length
                mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Length)] = 50;
            }
		}
	}
}
