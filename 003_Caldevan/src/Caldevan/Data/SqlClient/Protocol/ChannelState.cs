/*
 * Holds per-channel values read through getters: a scanning flag that starts true, two pending
 * flags that start false, an expected message length of 2048, a list, and connection data that
 * starts null. AnotherOnesPending2 hands out the field's own list, so anything a caller adds is
 * seen by every later reader.
 */
using System.Collections;

namespace Caldevan.Data.SqlClient.Protocol
{
	internal class ChannelState
	{
		internal const string RevisionTag = "$Revision$";

		private bool clientCursorScanning = true;

		private bool anotherOnePending2 = false;

		private bool anotherOnePending = false;

		private int expectedMessageLength = 2048;

		private System.Collections.ArrayList anotherOnesPending2 = new System.Collections.ArrayList();

		private ConnectData connectionData = null;

		internal bool ClientCursorScanning
		{
			get
			{
				return this.clientCursorScanning;
			}
		}

		internal bool IsAnotherOnePending2
		{
			get
			{
				return this.anotherOnePending2;
			}
		}

		internal ArrayList AnotherOnesPending2
		{
			get
			{
				return this.anotherOnesPending2;
			}
		}

		internal bool IsAnotherOnePending
		{
			get
			{
				return this.anotherOnePending;
			}
		}

		internal ConnectData ConnectionData
		{
			get
			{
				return this.connectionData;
			}
		}

		internal int ExpectedMessageLength
		{
			get
			{
				return this.expectedMessageLength;
			}
		}
	}
}
