using System;
using System.Data;
using System.Data.Common;

namespace MiviTra.Common.Entity
{
	internal abstract partial class ProxyDbCommand
	{
		/// <summary>Gets or sets statistics collection of the connection; off unless a subclass keeps them.</summary>
		protected virtual bool StatisticsEnabled
		{
			get { return false; }
			set { }
		}

		/// <summary>The command text as sent to the store.</summary>
		protected virtual string StoreCommandText
		{
			get { return CommandText; }
			set { CommandText = value; }
		}

		/// <summary>The timeout used at the store.</summary>
		protected virtual int StoreCommandTimeout
		{
			get { return CommandTimeout; }
			set { CommandTimeout = value; }
		}

		/// <summary>Runs the inner command and returns its reader.</summary>
		protected DbDataReader ExecuteInnerReader()
		{
			return ExecuteInnerReader(CommandBehavior.Default);
		}

		/// <summary>Runs the inner command with the given behavior; failures are logged when logging is on and rethrown.</summary>
		protected DbDataReader ExecuteInnerReader(CommandBehavior behavior)
		{
			try
			{
				InnerCommand.CommandText = NormalizeCommandText();
				return InnerCommand.ExecuteReader(behavior);
			}
			catch (Exception ex)
			{
				if (CommonSettings.EnableLoggingApplicationBlock)
					LabLogBridge.LogException(ex);
				throw;
			}
		}

		/// <summary>Executes the command and returns a wrapped reader.</summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return WrapReader(this, ExecuteInnerReader(behavior), Columns);
		}

		/// <summary>Executes the command and returns the number of rows affected.</summary>
		public override int ExecuteNonQuery()
		{
			return ExecuteNonQueryCore();
		}

		/// <summary>Executes the command and returns the first column of the first row.</summary>
		public override object ExecuteScalar()
		{
			return ExecuteScalarCore();
		}
	}
}
