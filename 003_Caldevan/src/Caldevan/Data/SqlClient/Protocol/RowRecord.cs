using System.Diagnostics;

namespace Caldevan.Data.SqlClient.Protocol
{
	/// <summary>
	/// Holds one wire-protocol entry; only RecordType and RecordName are reachable from other
	/// types, and the other six fields are read or written by no code in this class.
	/// </summary>
	internal class RowRecord : ColumnDescriptor
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int recordType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int firstNumber;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int secondNumber;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string recordName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string firstText;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string secondText;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string thirdText;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string fourthText;

		internal virtual int RecordType
		{
			get
			{
				return recordType;
			}
			// Private setter: code outside this class can read the value but never change it.
			private set
			{
				recordType = value;
			}
		}

		internal virtual string RecordName
		{
			get
			{
				return recordName;
			}
			set
			{
				recordName = value;
			}
		}

		internal RowRecord()
		{
		}
	}
}
