/*
 * Parameter metadata extended with a bound value, a 1-based position and a direction code.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class ParameterValue : ParameterInfo
	{
		private short index;

		private short direction;

		private object parameterValue;

		private int size;

		internal virtual short Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}

		public virtual object Value
		{
			get
			{
				return parameterValue;
			}
			set
			{
				parameterValue = value;
			}
		}

		internal virtual int Size
		{
			set
			{
				size = value;
			}
		}

		internal ParameterValue()
		{
		}

		internal ParameterValue(ParameterInfo info, short index, short direction) : this(info)
		{
			this.index = index;
			this.direction = direction;
		}

		internal bool HasStream()
		{
			// Stream and StreamReader values are the ones Cursor.WriteParameter sends in chunks
			// rather than whole.
			return parameterValue is Stream || parameterValue is StreamReader;
		}
	}
}
