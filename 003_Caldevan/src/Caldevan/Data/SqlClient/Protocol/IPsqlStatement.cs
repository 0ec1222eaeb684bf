/*
 * Declares two internal interfaces. ILnaSession groups open and close, positioning by seek, skip
 * and end-of-data, flag setting, transaction, prepare, and get and set of values by ordinal.
 * ILnaHandler sends from a PacketReader, either plainly or with a ChangeLog.
 */
using System;

namespace Caldevan.Data.SqlClient.Protocol
{
    internal interface ILnaSession 
    {  
        void Open();
        void Close();
        bool IsActive();
        bool Seek(Int32 position);
        bool Skip(Int32 count);
        bool IsEndOfData();
        bool SetFlag(Int32 flag, Boolean value);
        void Reset();
        void Begin();
        void Commit();
        void Rollback();
        void Flush();
        void Prepare();
        void Unprepare();
        object GetValue(Int32 ordinal);
        object GetValueOrNull(Int32 ordinal, Boolean allowNull);

        void SetValue(Int32 ordinal, Object value);
    }

    internal interface ILnaHandler 
	{
        void Send(PacketReader reader);

        void SendWithOptions(PacketReader reader, ChangeLog changeLog);
    }
}
