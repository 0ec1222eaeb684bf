namespace Caldevan.Data.Common
{
    using MiviTra.Common;

    internal enum TraceItem
    {
        CsvCharacterBuilder = 0,
    }

    internal enum TraceType
    {
        Debug = 0,
    }

    /// <summary>
    /// Debug-build trace of one class (used under #if DEBUG): each message goes to the trace file
    /// of Tracer, prefixed with the class and the kind of trace.
    /// </summary>
    internal class AdoNetTrace
    {
        private readonly TraceItem m_item;
        private readonly TraceType m_type;

        internal AdoNetTrace(TraceItem item, TraceType type)
        {
            m_item = item;
            m_type = type;
        }

        internal void TraceMessage(string message)
        {
            Tracer.WriteMessage("{0} {1}: {2}", m_item, m_type, message);
        }
    }
}
