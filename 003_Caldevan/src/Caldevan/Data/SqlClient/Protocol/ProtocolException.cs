/*
 * An exception that carries an HResult code, an optional state text, and a separately stored
 * linked ProtocolException. The linked exception is set with SetInner and read with GetInner,
 * apart from the base InnerException.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
	using System;
	using System.Security.Permissions;

	internal class ProtocolException : System.Exception
	{
		public int ErrorCode;

		internal virtual string State
		{
			get
			{
				return state;
			}
		}

		private string state = "";

		private ProtocolException inner = null;

		/// <summary>
		/// Only this constructor fills ErrorCode and state. The other constructors leave ErrorCode
		/// at 0 and state empty, and the message-only constructor sets HResult to -1.
		/// </summary>
		internal ProtocolException(string state, string message, int code) : base(message)

		{
			HResult = code;

            this.state = state;
			this.ErrorCode = code;
		}

		internal ProtocolException(string message) : base(message)

		{
			HResult = -1;
		}

		internal ProtocolException(int code, string message) : base(message)

		{
			HResult = code;
		}

		internal ProtocolException(int code)
		{
            HResult = code;
		}

		internal ProtocolException GetInner()
		{
			return inner;
		}

		internal void SetInner(ProtocolException exception)
		{
			inner = exception;
		}
	}
}
