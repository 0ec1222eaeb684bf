/*
 * Holds thirteen integer cursor options read from the server in a fixed order. The copy
 * constructor binds the copy to a cursor, so FetchSize changes can be pushed to it as option 7.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class CursorState
	{
		private Cursor cursor;

		private int kind;

		private int fetchSize;

		private int option3;

		private int option4;

		private int option5;

		private int option6;

		private int option7;

		private int option8;

		private int option9;

		private int option10;

		private int option11;

		private int option12;

		private int option13;

		public virtual int Kind
		{
			get
			{
				return kind;
			}
		}

		public virtual int FetchSize
		{
			set
			{
				// The cursor is told first, so if SetOption throws, the stored value stays as it
				// was. On a state made by the parameterless constructor cursor is null, and this
				// throws.
				cursor.SetOption((short)7, value);
				fetchSize = value;
			}
			get
			{
				return fetchSize;
			}
		}

		public CursorState()
		{
		}

		public CursorState(Cursor cursor, CursorState source)
		{
			this.cursor = cursor;
			kind = source.kind;
			fetchSize = source.fetchSize;
			option3 = source.option3;
			option4 = source.option4;
			option5 = source.option5;
			option6 = source.option6;
			option7 = source.option7;
			option8 = source.option8;
			option9 = source.option9;
			option10 = source.option10;
			option11 = source.option11;
			option12 = source.option12;
			option13 = source.option13;
		}

		public void Read(PacketReader reader)
		{
			// These reads must follow the wire order, because moving one shifts every later value.
			kind = reader.ReadInt32();
			fetchSize = reader.ReadInt32();
			option3 = reader.ReadInt32();
			option4 = reader.ReadInt32();
			option5 = reader.ReadInt32();
			option6 = reader.ReadInt32();
			option7 = reader.ReadInt32();
			option8 = reader.ReadInt32();
			option9 = reader.ReadInt32();
			option10 = reader.ReadInt32();
			option11 = reader.ReadInt32();
			option12 = reader.ReadInt32();
			option13 = reader.ReadInt32();
		}
	}
}
