/*
 * Declares the contracts the LNA client layer is built on, plus two small enums for the network
 * protocol and the server type. FetchReader fills itself from a response, with an overload that
 * also takes a column set. LnaSession opens and closes a connection, performs a protocol handshake
 * and exchanges requests for responses. ResultCache is a scrollable cursor over a statement's
 * rows, with positioning, row editing and per-column get and update operations.
 */
namespace Caldevan.Data.SqlClient.Lna
{
    internal interface FetchReader
    {
        void ReadFrom(LnaResponse res);
        void ReadFrom(LnaResponse res, ColumnInfoSet cis);
    }

    internal enum LnaProtocol
    {
        TCP = 0,
        TCPS = 1,
        IPC = 2,
        NMP = 3,
        None = 4,
    }

    internal enum LnaServerType
    {
        Shared = 0,
        Dedicated = 1,
        Default = 2,
    }

    internal interface LnaSession
    {
        void Open();
        void Close();
        bool IsClosed();
        string Handshake(string protocol);
        LnaResponse Request(LnaRequest req);
        LnaResponse Request(LnaRequest req, LnaResponse res);
    }

    internal interface ResultCache
    {
        int FetchDirection { get; set; }
        int FetchSize { get; set; }
        int Row { get; }
        short RowStatus { get; }
        ColumnInfoSet ColInfoSet { get; }
        LnaStatement Statement { get; }
        void Open();
        void Close();
        bool IsClosed();
        bool IsRow(int row);
        bool Absolute(int row);
        bool HasRows();
        bool Relative(int rows, bool adjacent);
        void MoveToCurrentRow();
        void MoveToInsertRow();
        void InsertRow();
        void UpdateRow();
        void DeleteRow();
        void RefreshRow();
        void CancelRowUpdates();
        object GetObject(int columnIndex);
        void UpdateObject(int columnIndex, object value_Renamed);
    }
}
