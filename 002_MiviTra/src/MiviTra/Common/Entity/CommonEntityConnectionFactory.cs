using System;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;

namespace MiviTra.Common.Entity
{
	/// <summary>
	/// Base implementation for creating Entity Framework DbConnections
	/// </summary>
	public abstract class CommonEntityConnectionFactory : IDbConnectionFactory
	{
		private string _connString;

		/// <summary>
		/// Gets the Common Database Provider Factory
		/// </summary>
		protected abstract DbProviderFactory Factory { get; }

		/// <summary>
		/// Default constructor, no connection string will be used by default
		/// </summary>
		public CommonEntityConnectionFactory() { }

		/// <summary>
		/// Creates a new CommonEntityConnectionFactory using the base connection string provided
		/// </summary>
		/// <param name="baseConnectionString">The connection string used by default</param>
		public CommonEntityConnectionFactory(String baseConnectionString)
		{
			// Only null is rejected here, so an empty base connection string is accepted.
			ArgumentCheck.RequireNotNull(baseConnectionString, "baseConnectionString");
			_connString = baseConnectionString;
		}

		/// <summary>
		/// Creates a new Connection based on the nameOrConnectionString provided
		/// </summary>
		/// <param name="nameOrConnectionString">The connections string name or connection string</param>
		/// <returns>The new connection</returns>
		public virtual DbConnection CreateConnection(string nameOrConnectionString)
		{
			// Rejects empty input before a connection is created.
			ArgumentCheck.RequireNotWhiteSpace(nameOrConnectionString, "nameOrConnectionString");

			var conn = Factory.CreateConnection();
			conn.ConnectionString = GetConnectionString(nameOrConnectionString);

			return conn;
		}

		/// <summary>
		/// Gets the connection string based on the name provided, defaults to the base connection string if the name is not a connection string
		/// </summary>
		/// <param name="nameOrConnectionString">The connection string name to look up</param>
		/// <returns>A connection string corresponding to the name provided</returns>
		protected virtual string GetConnectionString(string nameOrConnectionString)
		{
			// Any '=' in the text means it is used as a complete connection string; otherwise the
			// text is taken as a database name.
			if (nameOrConnectionString.Contains("="))
			{
				return nameOrConnectionString;
			}
			else
			{
				// With base "Server=x" and name "db", the result is "Server=x; Database Name=db".
				// With no base string, the result starts with "; ".
				return _connString + "; Database Name=" + nameOrConnectionString;
			}
		}

		/// <summary>
		/// Gets the base connection string, returns empty string if not specified
		/// </summary>
		public virtual string BaseConnectionString
		{
			get
			{
				// Substitutes an empty string for null on first read, so this property never
				// returns null.
				if (_connString == null)
					_connString = String.Empty;
				return _connString;
			}
		}
	}
}
