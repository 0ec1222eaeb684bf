namespace Caldevan.Data.SqlClient.Connector
{
    internal partial class AttributeSink
    {
        /// <summary>
        /// Connection options of the connect reply, in order: access mode, autocommit, current
        /// qualifier (the database, in the connection encoding), login timeout, packet size,
        /// transaction isolation.
        /// </summary>
        public void Read(PacketReader reader)
        {
            _mode = reader.ReadInt32();
            _option = reader.ReadInt32();
            _name = reader.ReadLengthPrefixedString(reader.TextEncoding);
            _first = reader.ReadInt32();
            _second = reader.ReadInt32();
            _third = reader.ReadInt32();
            _currentName = _name;
        }
    }
}
