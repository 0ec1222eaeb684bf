/*
 * Carries a protocol error with an optional SQL state, a numeric code and a linked inner error set
 * through SetInner. Only the three-argument constructor fills ErrorCode and SqlState; the other
 * constructors leave them at 0 and empty and keep the code only in HResult.
 */
using System;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class ProtocolException : Exception
	{
		public int ErrorCode;

		private string sqlState = "";


		internal virtual string SqlState {
			get {
				return sqlState;
			}
		}


		private ProtocolException inner;


		internal ProtocolException(string state, string message, int code) : base(message)
		{
			base.HResult = code;
			sqlState = state;
			ErrorCode = code;
		}


		internal ProtocolException(string message) : base(message)
		{
			base.HResult = -1;
		}


		internal ProtocolException(int code, string message) : base(message)
		{
			base.HResult = code;
		}


		internal ProtocolException(int code)
		{
			base.HResult = code;
		}


		internal ProtocolException Inner()
		{
			return inner;
		}


		internal void SetInner(ProtocolException exception)
		{
			inner = exception;
		}
	}
}
