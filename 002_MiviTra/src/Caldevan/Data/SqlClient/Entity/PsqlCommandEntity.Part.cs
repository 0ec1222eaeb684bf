using System;
using System.Data.Common;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity
{
	internal partial class PsqlCommandEntity
	{
		/// <summary>
		/// A new command with the same text, type, timeout, connection, transaction and parameters.
		/// </summary>
		public override object Clone()
		{
			var clone = new PsqlCommandEntity(this.CommandText, (PsqlConnection)this.InnerConnection, this.InnerTransaction);
			clone.CommandType = this.CommandType;
			clone.CommandTimeout = this.CommandTimeout;
			clone.ResultColumns = this.ResultColumns;
			foreach (PsqlEntityParameter parameter in this.Parameters)
			{
				var copy = new PsqlEntityParameter(parameter.ParameterName, parameter.Value);
				copy.PsqlDbType = parameter.PsqlDbType;
				copy.Direction = parameter.Direction;
				copy.Size = parameter.Size;
				copy.Precision = parameter.Precision;
				copy.Scale = parameter.Scale;
				copy.IsNullable = parameter.IsNullable;
				clone.Parameters.Add(copy);
			}
			return clone;
		}

		/// <summary>
		/// The command's type and text identify it.
		/// </summary>
		protected override string GetCommandKey()
		{
			return this.CommandType.ToString() + ":" + this.CommandText;
		}
	}
}
