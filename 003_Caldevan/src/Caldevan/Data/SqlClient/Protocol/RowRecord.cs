/*
 * Stores an entry's type code, its name and six more number and text values in private fields that
 * are hidden from debugger views. Only the type code and the name are exposed, through virtual
 * properties that subclasses may override.
 */
using System.Diagnostics;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Holds one wire-protocol entry; RecordType and RecordName are reachable from other types,
	/// and Read fills the other six fields.
	/// </summary>
	internal partial class RowRecord : ParameterInfo
	{
		/// <summary>
		/// Never hides each field from debugger variable windows, so a debugger shows only the
		/// properties.
		/// </summary>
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
			// Only code inside this class can change the type code, while RecordName can be set
			// from anywhere in the assembly.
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

		/// <summary>
		/// All numbers start at zero and all strings start as null until they are assigned.
		/// </summary>
		internal RowRecord()
		{
		}
	}
}
