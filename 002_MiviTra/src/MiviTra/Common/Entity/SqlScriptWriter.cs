using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Metadata.Edm;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;

namespace MiviTra.Common.Entity
{
	/// <summary>
	/// Defines a set of methods for generating (creating-deleting) sql scripts-instructions
	/// </summary>
	internal partial class SqlScriptWriter
	{
		#region .ctor
		/// <summary>
		/// Provider manifest used to map column types
		/// </summary>
		protected ProviderManifest Provider;

		/// <summary>
		/// sql instructions container to be served back to parent sqlGen
		/// </summary>
		protected System.Text.StringBuilder scriptBuffer = new StringBuilder(8000);
		

		/// <summary>
		/// Query-backed entity sets skipped while creating tables
		/// </summary>
		protected List<EntitySet> skippedEntitySets = new List<EntitySet>();
		
		/// <summary>
		/// database structure generator class constructor
		/// </summary>
		/// <param name="provider"></param>
		internal SqlScriptWriter(ProviderManifest provider) { Provider = provider; }

		/// <summary>
		/// Clears and returns the shared script buffer
		/// </summary>
		/// <returns></returns>
		internal virtual System.Text.StringBuilder ClearScriptBuffer()
		{
			// Clear returns the same instance. Every caller shares one buffer of initial capacity
			// 8000, and text from an earlier call is discarded.
			return scriptBuffer.Clear();
		}
		#endregion .ctor
		
		#region providerspecific settings
		internal string DeletedMarker
		{
			get { return deletedMarker; }
			set { deletedMarker = value; }
		}

		private string deletedMarker;

		/// <summary>
		/// specifies provider specific value for date and time cell that has been marked as deleted
		/// </summary>
		protected virtual String DateTimeDeleted
		{
			get
			{
				return "NULL";
			}
		}

		/// <summary>
		/// specifies provider specific user system variable that gives your username
		/// usually used when conserving history
		/// </summary>
		internal virtual String SystemUsername
		{
			get { return "USER"; }
		}
		#endregion

		#region ddl-generator methods
		
		/// <summary>
		/// Forms string containing database objects creation commands (aka. scripts)
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="storeObject"></param>
		/// <returns></returns>
		internal virtual Boolean AppendCreateTable(System.Text.StringBuilder sb, System.Data.Metadata.Edm.EntitySet storeObject)
		{
			//
			// skip query-backed tables
			//
			if (storeObject.MetadataProperties["DefiningQuery"].Value != null)
			{
				// The recorded set is used later by AppendAddForeignKey to skip its constraints.
				// The list only grows for the lifetime of the writer.
				skippedEntitySets.Add(storeObject); 
				return false;
			}

			this.AppendText(sb, "CREATE TABLE ");
			this.AppendTableName(sb, storeObject);
			this.AppendText(sb, " (");
			this.AppendNewLine(sb);
			//
			//generate set of instructions for each column : column name column type column identity
			//
			foreach (System.Data.Metadata.Edm.EdmProperty property in storeObject.ElementType.Properties)
			{
				this.AppendText(sb, "  ");
				// Every column line ends with ",", so the PRIMARY KEY clause must always follow to
				// keep the column list valid.
				this.AppendQuotedName(sb, GetColumnName(property));
				this.AppendText(sb, " ");
				this.AppendColumnType(sb, storeObject, property);
				this.AppendText(sb, ",");
				this.AppendNewLine(sb);
			}

			// Key members are written in metadata order. A composite key such as (A, B) becomes
			// PRIMARY KEY ("A", "B") with the default quoting.
			AppendPrimaryKey(sb, storeObject);

			this.AppendNewLine(sb);
			this.AppendText(sb, ")");
			return true;
		}

		/// <summary>
		/// Writes the primary key clause of a table
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="table"></param>
		/// <returns></returns>
		internal virtual Boolean AppendPrimaryKey(System.Text.StringBuilder sb, System.Data.Metadata.Edm.EntitySet table)
		{
			this.AppendText(sb, " PRIMARY KEY (");
			this.AppendJoined<EdmMember>(
				sb, 
				table.ElementType.KeyMembers, 
				edmMember => this.AppendQuotedName(sb, edmMember.Name),
				", ");
			this.AppendText(sb, ")");
			return true;
		}



		/// <summary>
		/// forms string containing instructions to drop a table
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="storeObject"></param>
		/// <returns></returns>
		internal virtual Boolean AppendDropTable(System.Text.StringBuilder sb, System.Data.Metadata.Edm.EntitySet storeObject)
		{
			// Query-backed sets have no table, so they produce an empty drop script.
			if (storeObject.MetadataProperties["DefiningQuery"].Value != null)
				return false;
			this.AppendText(sb, "DROP TABLE ");
			this.AppendTableName(sb, storeObject);
			return true;
		}

		internal virtual Boolean AppendSchemaIfNeeded(System.Text.StringBuilder sb, String schemaName) { return false; }

		internal Boolean TryAppendName(System.Text.StringBuilder sb, String tableName) { return false; }

		/// <summary>
		/// Writes a foreign key constraint for an association set
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="associationSet"></param>
		/// <returns></returns>
		internal virtual Boolean AppendAddForeignKey(System.Text.StringBuilder sb, System.Data.Metadata.Edm.AssociationSet associationSet)
		{
			// Single throws unless the association has exactly one referential constraint.
			var referentialConstraint = associationSet.ElementType.ReferentialConstraints.Single();
			var fromEntitySet = associationSet.AssociationSetEnds[referentialConstraint.FromRole.Name];
			var toEndMember = associationSet.AssociationSetEnds[referentialConstraint.ToRole.Name];
			//
			// don't process query-backed tables
			//
			if ( skippedEntitySets.Contains(fromEntitySet.EntitySet) || skippedEntitySets.Contains(toEndMember.EntitySet)) { return false; }
			this.AppendText(sb, "ALTER TABLE ");
			// The constraint is placed on the dependent (To) table and references the principal
			// (From) table.
			this.AppendTableName(sb, toEndMember.EntitySet);
			this.AppendText(sb, " ADD CONSTRAINT ");
			this.AppendQuotedName(sb, GetConstraintName(associationSet));
			this.AppendForeignKeyReferences(sb, referentialConstraint.ToProperties);
			this.AppendTableName(sb, fromEntitySet.EntitySet);
			this.AppendText(sb, "(");
			this.AppendColumnNames(sb, referentialConstraint.FromProperties);
			this.AppendText(sb, ")");
			// Cascade is taken from the principal end's delete behaviour.
			if (fromEntitySet.CorrespondingAssociationEndMember.DeleteBehavior == OperationAction.Cascade)
			{
				this.AppendText(sb, " ON DELETE CASCADE");
			}
			return true;
		}

		internal virtual Boolean AppendForeignKeyReferences(StringBuilder covenant, IEnumerable<EdmProperty> properties)
		{
			this.AppendText(covenant, " FOREIGN KEY (");
			this.AppendColumnNames(covenant, properties);
			this.AppendText(covenant, ") REFERENCES ");

			return true;
		}


		/// <summary>
		/// Writes the removal of a foreign key constraint
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="associationSet"></param>
		/// <returns></returns>
		internal virtual Boolean AppendDropForeignKey(StringBuilder sb, AssociationSet associationSet)
		{
			var referentialConstraint = associationSet.ElementType.ReferentialConstraints.Single();
			var fromEntitySet = associationSet.AssociationSetEnds[referentialConstraint.FromRole.Name];
			var toEndMember = associationSet.AssociationSetEnds[referentialConstraint.ToRole.Name];
			//
			// don't process query-backed tables
			//
			if (fromEntitySet.EntitySet.MetadataProperties["DefiningQuery"].Value != null
			    || toEndMember.EntitySet.MetadataProperties["DefiningQuery"].Value != null) { return false; }
			
			this.AppendText(sb, "ALTER TABLE ");
			this.AppendTableName(sb, toEndMember.EntitySet);
			this.AppendText(sb, " DROP CONSTRAINT ");
			this.AppendQuotedName(sb, GetConstraintName(associationSet));
			this.AppendText(sb, " CASCADE");

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="queryName"></param>
		/// <returns></returns>
		internal virtual Boolean TryAppendDefault(System.Text.StringBuilder sb, String queryName)
		{
			//
			// no generic recipe specified
			//
			return false;
		}

		internal virtual void AppendUnicodeLiteral(System.Text.StringBuilder sb, String text)
		{
			// Embedded quotes are doubled, e.g. O'Neil becomes N'O''Neil'.
			this.AppendText(sb, "N'" + text.Replace("'", "''") + "'");
		}

		protected internal void AppendComment(System.Text.StringBuilder sb, String text)
		{
			this.AppendText(sb, "-- " + text);
		}

		/// <summary>
		/// Used to query server if created database objects amount matches scheme in metadata container
		/// </summary>
		/// <param name="covenant"></param>
		/// <param name="storeItemCollection"></param>
		/// <returns></returns>
		internal virtual int AppendCountQuery(StringBuilder covenant, StoreItemCollection storeItemCollection)
		{
			this.AppendText(covenant, "SELECT COUNT(*) FROM (");
			var tableCount = AppendUnionCounts(covenant, storeItemCollection);
			this.AppendText(covenant, ") ");
			// The derived table is aliased, and the outer COUNT(*) counts the union's rows.
			this.AppendQuotedName(covenant, "StoreObjectCount");
			return tableCount;
		}

		/// <summary>
		/// Inheritors must override this method because type references may vary from provider to provider
		/// By default (given this inheritor isn't overrided) returns sql command (script) responsible to evaluate total created table count in database.
		/// </summary>
		/// <param name="covenant"></param>
		/// <param name="storeItemCollection"></param>
		/// <returns></returns>
		protected virtual int AppendUnionCounts(StringBuilder covenant, StoreItemCollection storeItemCollection)
		{
			// The returned total must equal the number of rows the union yields, because
			// ExecuteAndVerify compares the two exactly.
			Int32 tableCount = 0;
			var first = true;
			
			foreach (EntityContainer container in storeItemCollection.GetItems<EntityContainer>())
			{
				// A separator is needed only between containers. Inside a container each pair of
				// subqueries is always joined.
				if (!first) { this.AppendText(covenant, " UNION ALL "); }
				first = false;
				tableCount +=this.AppendExistingTables(covenant, container);
				
				this.AppendText(covenant, " UNION ALL ");
				
				tableCount +=AppendExistingForeignKeys(covenant, container);

				this.AppendText(covenant, " UNION ALL ");
				
				tableCount +=this.AppendExistingColumns(covenant, container);
			}
			return tableCount;

		}
		#endregion ddl generation methods
		
		#region sql helpers

		/// <summary>
		/// Joins three name parts with dots and quotes the result
		/// </summary>
		/// <param name="s"></param>
		/// <param name="constraintName"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		protected virtual String QualifyName(string s, string constraintName, string tableName)
		{
			return QuoteName(s + "." + constraintName + "." + tableName);
		}

		/// <summary>
		/// Returns the defining query used to identify foreign constraints
		/// </summary>
		/// <returns></returns>
		protected virtual String BuildForeignKeyQuery()
		{
			var sqlCommand= new StringBuilder();
			this.AppendText(sqlCommand, this.ReadDefiningQuery("SForeignKeys"));
			return sqlCommand.ToString();
		}

		/// <summary>
		/// reads store schema definition (SSDL) and retrieves a defining query with specified name
		/// </summary>
		/// <param name="queryName"></param>
		/// <returns></returns>
		protected String ReadDefiningQuery(String queryName)
		{
			var doc = new System.Xml.XmlDocument();
			// Loads the provider's store schema document on every call.
			doc.Load(Provider.GetInformation(System.Data.Common.DbProviderManifest.StoreSchemaDefinition));
			var nameSpaceManager = new System.Xml.XmlNamespaceManager(doc.NameTable);
			nameSpaceManager.AddNamespace("ssdl", "http://schemas.microsoft.com/ado/2006/04/edm/ssdl");
			// queryName is placed into the XPath as is, so a name containing an apostrophe breaks
			// the expression. An absent node makes viewNode null.
			var viewNode = doc.SelectSingleNode("/ssdl:Schema/ssdl:EntityContainer[@Name='Schema']/ssdl:EntitySet[@Name='" + queryName + "']/ssdl:DefiningQuery", nameSpaceManager);
			return viewNode.InnerText;
		}

		internal virtual void AppendText(StringBuilder sb, String sql)
		{
			sb.Append(sql);
		}

		internal virtual void AppendLine(System.Text.StringBuilder sb, String sql)
		{
			sb.AppendLine(sql);
		}

		internal virtual void AppendStatementEnd(System.Text.StringBuilder sb)
		{
			this.AppendText(sb, ";");
			this.AppendNewLine(sb);	
		}
		
		/// <summary>
		/// Provider specific inheritor overrides this method for
		/// generating ddl table name for entityset
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="table"></param>
		protected virtual void AppendTableName(StringBuilder sb, EntitySet table)
		{
			var schemaName = GetSchemaName(table);
			var tableName = GetTableName(table);

			// A null or empty schema omits the qualifier, giving just the quoted table name.
			if (!string.IsNullOrEmpty(schemaName))
			{
				sb.Append(QuoteName(schemaName));
				this.AppendText(sb, ".");
			}
			sb.Append(QuoteName(tableName));
		}

		protected virtual void AppendQuotedName(System.Text.StringBuilder sb, String columnName)
		{
			sb.Append(QuoteName(columnName));
		}

		protected virtual void AppendColumnNames(System.Text.StringBuilder sb, IEnumerable<System.Data.Metadata.Edm.EdmProperty> columns)
		{
			AppendJoined(sb, columns, column => this.AppendQuotedName(sb, column.Name), ", ");
		}

		/// <summary>
		/// Always CRLF, whatever the platform's line ending.
		/// </summary>
		internal virtual void AppendNewLine(StringBuilder sb) { sb.Append("\r\n"); }

		protected virtual void AppendFormatted(System.Text.StringBuilder sb, string format, params object[] args)
		{
			// Invariant culture keeps numbers in the script independent of the thread's culture.
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Writes the store type, nullability and identity clause of a column
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="table"></param>
		/// <param name="property"></param>
		protected virtual void AppendColumnType(System.Text.StringBuilder sb, System.Data.Metadata.Edm.EntitySet table, System.Data.Metadata.Edm.EdmProperty property)
		{
			var tq = property.TypeUsage;
			var dataTypeName = tq.EdmType.Name;

			var storeType = Provider.FitProperty(tq);
			
			if (storeType == null)
			{
				// Falls back to the upper-cased model type name when the provider maps nothing.
				this.AppendText(sb, dataTypeName.ToUpperInvariant());
			}
			else
			{
				this.AppendText(sb, storeType.FitSchemaProperty(tq));
			}

			
			AppendNullability(sb, property.Nullable);

			// The facet value is compared by its string form, and only "Identity" adds the
			// identity clause.
			if (property.TypeUsage.Facets.Contains("StoreGeneratedPattern") && property.TypeUsage.Facets["StoreGeneratedPattern"].Value.ToString() == "Identity")
			{
				AppendIdentityClause(sb);
			}
		}

		/// <summary>
		/// provider specific sql keyword used for identity columns. Override for provider specific inheritor.
		/// </summary>
		/// <param name="sb"></param>
		protected virtual void AppendIdentityClause(StringBuilder sb){}
		
		protected virtual void AppendNullability(System.Text.StringBuilder sb, Boolean nullable)
		{
			this.AppendText(sb, nullable? " NULL" : " NOT NULL");
		}

		/// <summary>
		/// Writes the elements separated by the separator
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="elements"></param>
		/// <param name="writeElement"></param>
		/// <param name="separator"></param>
		protected virtual void AppendJoined<TElement>(System.Text.StringBuilder sb, IEnumerable<TElement> elements, Action<TElement> writeElement, string separator)
		{
			var first = true;
			foreach (var element in elements)
			{
				// The separator goes only between elements. An empty sequence writes nothing.
				if (first) { first = false; } else { this.AppendText(sb, separator); }
				writeElement(element);
			}
		}
		
		#endregion sql helpers

		#region Virtual definition of naming rules
		internal virtual char QuoteChar { get { return '"'; } }


		internal virtual String GetSchemaName(System.Data.Metadata.Edm.EntitySet element)
		{
			// A missing Schema property falls back to the container name. Any case of "dbo" maps
			// to the configured default schema.
			var schemaName = element.MetadataProperties["Schema"].Value as String ?? element.EntityContainer.Name;
			if (schemaName.Equals("dbo", StringComparison.InvariantCultureIgnoreCase)) { return CommonSettings.DefaultSchemaName; } else { return schemaName; }
		}

		internal virtual String GetTableName(System.Data.Metadata.Edm.EntitySet element)
		{
			// A missing Table property falls back to the entity set name.
			return element.MetadataProperties["Table"].Value as String ?? element.Name;
		}

		internal virtual String GetColumnName(System.Data.Metadata.Edm.EdmProperty element)
		{
			return element.Name;
		}

		internal virtual String GetConstraintName(System.Data.Metadata.Edm.AssociationSet element)
		{
			return element.Name;
		}
		#endregion Virtual definition of naming rules

	}
}
