using System;
using System.Data;
using System.Data.Common;
using System.Text;
using MiviTra.Common;
using MiviTra.Common.Entity;


namespace Caldevan.Data.SqlClient.Entity
{
	/// <summary>
	/// Used to indicate whether or not the list should only include schema objects that are accessible 
	/// to the user that is requesting the metadata.
	/// </summary>
	internal enum EdmSchemaRestrictions
	{
		/// <summary>
		/// The schema collection will contain information about all objects of that collection 
		/// that are accessible to the current user.
		/// </summary>
		User = 0,

		/// <summary>
		/// The schema collection will contain information about all objects of that 
		/// collection that the server can ascertain are accessible to all users, regardless 
		/// of specific permissions that may be associated with objects (except for those 
		/// listed in the ExcludeByList column of the Metadata.xDBXXXX table, which are always 
		/// excluded) and any and all ProvisionalACL entries.
		/// </summary>
		Accessible = 1,

		/// <summary>
		/// The schema collection will contain information about all objects of that collection 
		/// that are accessible to all users, except for those listed in the ExcludeByList column 
		/// of the Metadata.xDBXXXX table, which are always excluded. This setting does not 
		/// take into account any information in the ProvisionalACL. This setting is typically 
		/// used only by system tools that need to extract and replicate all metadata, without worrying 
		/// about who has generated that schema information as long as it is accessible to the 
		/// replication utility.
		/// </summary>
		AccessibleExcludingList = 2
	}

	internal enum ServerVersionLevel
	{
		Level900 = 900,
		Level1000 = 1000,
		Level1100 = 1100,
		Level1200 = 1200
	}

	internal partial class PsqlCommandEntity : ProxyDbCommand
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PsqlCommandEntity"/> class.
		/// </summary>
		internal PsqlCommandEntity()
		{
			// The inner command is configured before it is wrapped, so every entity command binds
			// parameters by name and uses the statement cache.
			PsqlCommand psqlCmd = new PsqlCommand();
			psqlCmd.BindByName = true;
			psqlCmd.StatementCacheBehavior = PsqlStatementCacheBehavior.Cache;
			psqlCmd.TimeSpanType = true;

			// InnerCommand must be set before the parameter wrapper below, because that wrapper is
			// built from this command's own Parameters.
			this.InnerCommand = psqlCmd;

			// Wraps the inner command's own collection rather than a copy, so parameters added
			// through the entity layer reach the provider command.
			this.InnerParameters = new PsqlEntityParameterCollection(psqlCmd.Parameters);
		}

		internal PsqlCommandEntity(string commandText ) : 
			this()
		{
			SetCommand( commandText, null, null);
		}

		internal PsqlCommandEntity(string commandText, PsqlConnection connection  ) : 
			this()
		{
			SetCommand( commandText, connection, null);
		}
		internal PsqlCommandEntity(string commandText, PsqlConnection connection, DbTransaction transaction ) : 
			this()
		{
			SetCommand( commandText, connection, transaction);
		}

		#endregion Constructors
		/// <summary>
		/// Builds a one-row SELECT from the connection's server version, host, port, database and
		/// statistics flag, so the key changes when any of these does.
		/// </summary>
		protected override string GetConnectionKey()
		{
			// Requires a PsqlConnection to be attached to the inner command; any other connection
			// type fails at this cast.
			PsqlConnection pcon = (PsqlConnection)this.InnerCommand.Connection;
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT ");
			// String values are embedded as quoted literals, so they are escaped first. For
			// example, a host named O'Hara becomes 'O''Hara'.
			sb.Append("'" + EscapeLiteral(pcon.ServerVersion) + "' AS " + "\"ServerVersion\", ");
			sb.Append("'" + EscapeLiteral(pcon.Host) + "' AS " + "\"Host\", ");
			// The port is numeric, so it is inserted unquoted and cast to INTEGER.
			sb.Append("CAST(" + pcon.Port + " AS INTEGER) AS " + "\"Port\", ");
			sb.Append("'" + EscapeLiteral(pcon.Database) + "' AS " + "\"Database\", ");
			sb.Append("CAST(0 AS INTEGER) AS " + "\"Id\",");
			// The boolean is written as 1 or 0 because it is emitted as an INTEGER column.
			sb.Append("CAST(" + (pcon.StatisticsEnabled ? 1 : 0) + " AS INTEGER) AS " + "\"StatisticsEnabled\"");
			sb.Append(" FROM  X$Field where Xe$Id = 1");       
			string cmd = sb.ToString();
			int hash = cmd.GetHashCode();
			return string.Format(cmd, hash);
		}

		/// <summary>
		/// Doubles every single quote, as SQL string literals require. A null value returns null,
		/// which the concatenation then writes as an empty literal.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				return this.InnerCommand.UpdatedRowSource;
			}
			set
			{
				this.InnerCommand.UpdatedRowSource = value;
			}
		}

		#region Functions

		protected override DbDataReader WrapReader(ProxyDbCommand cmd, DbDataReader reader, EntityColumn[] map)
		{
			// The owning command is cast back to PsqlCommandEntity, so this override only works
			// with commands of that type.
			return new PsqlEntityReader((PsqlCommandEntity)cmd, reader, map);
		}

		/// <summary>
		/// Gets or sets StatisticsEnabled on this connection.
		/// </summary>
		protected override bool StatisticsEnabled
		{
			get
			{
				// Statistics are held by the connection, not the command, so all commands sharing
				// the connection see the same switch.
				PsqlConnection conn = (PsqlConnection)this.InnerConnection;
				return conn.StatisticsEnabled;
			}
			set
			{
				PsqlConnection conn = (PsqlConnection)this.InnerConnection;
				conn.StatisticsEnabled = value;
			}
		}

		/// <summary>
		/// Retrieves the current statistics.
		/// </summary>
		/// <returns>An un-typed IDictionary containing the current statistical values.</returns>
		protected override System.Collections.IDictionary GetStatistics()
		{
			PsqlConnection conn = (PsqlConnection)this.InnerConnection;
			return conn.RetrieveStatistics();
		}

		/// <summary>
		/// Resets the current statistics.
		/// </summary>
		protected override void Initialize()
		{
			// Despite its name, this override only clears the connection's statistics counters.
			PsqlConnection conn = (PsqlConnection)this.InnerConnection;
			conn.ResetStatistics();
		}

		#endregion Functions

		#region Unsupported Properties

		/// <summary>
		/// The getter always returns an empty string and the setter discards its value.
		/// </summary>
		protected override string StoreCommandText
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		/// <summary>
		/// The getter always returns 0 and the setter discards its value.
		/// </summary>
		protected override int StoreCommandTimeout
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		#endregion Unsupported Properties

		protected override DbParameter CreateDbParameter()
		{
			// The provider creates the parameter, which is then wrapped, so its type matches the
			// inner command.
			return new PsqlEntityParameter((PsqlParameter)this.InnerCommand.CreateParameter());
		}
	}

	internal class PsqlEntityReader : WrappedDataReader
	{
		internal PsqlEntityReader(PsqlCommandEntity command, System.Data.Common.DbDataReader reader, EntityColumn[] map)
			: base(command, reader, map)
		{
		}
	}

	internal class PsqlEntityParameter : EntityParameterBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PsqlEntityParameter"/> class.
		/// </summary>
		internal PsqlEntityParameter()
		{
			this.v_BaseParameter = new PsqlParameter();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PsqlEntityParameter"/> class with a parameter name and a value.
		/// </summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="parameter">An <see cref="Object"/> that is the value of the <see cref="PsqlParameter"/>.</param>
		internal PsqlEntityParameter(string parameterName, object parameter) : 
			this()
		{
			this.ParameterName = parameterName;
			this.Value = parameter;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PsqlEntityParameter"/> class.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		internal PsqlEntityParameter(PsqlParameter parameter)
		{
			// Stores the given instance itself, so later changes to either object show up in both.
			this.v_BaseParameter = parameter;
		}

		#endregion

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public override object Value
		{
			get
			{
				return this.v_BaseParameter.Value;
			}
			set
			{
				this.v_BaseParameter.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public PsqlDbType PsqlDbType
		{
			get
			{
				// Assumes the base parameter is a PsqlParameter; every constructor in this class
				// sets one.
				return ((PsqlParameter)this.v_BaseParameter).PsqlDbType;
			}
			set
			{
				((PsqlParameter)this.v_BaseParameter).PsqlDbType = value;
			}
		}

		public override byte Precision
		{
			get
			{
				return ((PsqlParameter)this.v_BaseParameter).Precision;
			}
			set
			{
				((PsqlParameter)this.v_BaseParameter).Precision = value;
			}
		}
	}

	internal class PsqlEntityParameterCollection : EntityParameterCollectionBase
	{
		internal PsqlEntityParameterCollection(PsqlParameterCollection collection)
			: base(collection)
		{
		}

		protected override EntityParameterBase WrapParameter(System.Data.Common.DbParameter parameter)
		{
			// The cast requires the collection to hold only PsqlParameter objects, which holds for
			// collections built from PsqlParameterCollection.
			return new PsqlEntityParameter((PsqlParameter)parameter);
		}

	}
}
