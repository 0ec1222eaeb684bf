/*
 * Metadata for one statement parameter, with DataType and Length as read-write accessors over
 * their fields.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class ParameterInfo
	{
		private short dataType;

		private short precision;

		private int length;

		private short scale;

		private short nullable;

		private int flags;

		internal virtual short DataType
		{
			get
			{
				return this.dataType;
			}
			set
			{
				this.dataType = value;
			}
		}

		internal virtual int Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}
	}
}
