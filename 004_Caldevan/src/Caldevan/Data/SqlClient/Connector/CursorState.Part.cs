namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class CursorState
	{
		/// <summary>
		/// Rows per fetch (the tenth statement option of the connect reply); a fetch reply holds
		/// one row status for each of them.
		/// </summary>
		public virtual int RowSetSize
		{
			get
			{
				return option10;
			}
		}

		/// <summary>
		/// 1 when fetches carry a bookmark binding (the twelfth statement option).
		/// </summary>
		public virtual int UseBookmarks
		{
			get
			{
				return option12;
			}
		}
	}
}
