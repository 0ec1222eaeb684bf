/*
 * Mutable holder that pairs a PsqlCommand with an int array batch stream; both properties read and
 * write their fields directly.
 */
using Core.Common;

namespace Caldevan.Data.SqlClient
{
	internal sealed class CommandContext
	{
		internal PsqlCommand Command
		{
			get
			{
				return m_command;
			}

			set
			{
				m_command = value;
			}
		}

		internal int[] BatchStream
		{
			get
			{
				return m_batchStream;
			}

			set
			{
				m_batchStream = value;
			}
		}

		PsqlCommand m_command;
		int[] m_batchStream;
	}
}
