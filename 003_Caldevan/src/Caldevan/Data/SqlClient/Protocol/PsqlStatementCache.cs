/*
 * Declares the LnaMode states and the ILnaStatement contract. ILnaStatement starts, stops,
 * describes and executes statements, each execution taking a PacketWriter and returning a
 * PacketReader.
 */
using DataAccess.Common;
using System.Data.SqlTypes;

namespace Caldevan.Data.SqlClient.Protocol
{
    /// <summary>
    /// Disconnected is 0, so a default-initialised LnaMode reads as Disconnected.
    /// </summary>
    internal enum LnaMode
    {
        Disconnected = 0,
        Connected = 1,
        Busy = 2,
    }

    internal interface ILnaStatement
    {
        void Start();
        void Stop();
        bool HasRows();
        string Describe(string text);
        PacketReader Execute(PacketWriter writer);
        PacketReader ExecuteWith(PacketWriter writer, PacketReader reader);
    }
}
