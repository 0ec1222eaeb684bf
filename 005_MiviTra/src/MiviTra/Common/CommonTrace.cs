namespace MiviTra.Common
{
    using System;

    /// <summary>
    /// Traces each created exception through Tracer (002_MiviTra/src/MiviTra/Common/Tracer.cs,
    /// compiled in), the trace file set by GALVELIO_NET_Enable_Trace and GALVELIO_NET_Trace_File.
    /// </summary>
    internal class CommonTrace : Tracer
    {
        internal static void TraceException(Exception e)
        {
            LogError(e);
        }
    }

    /// <summary>
    /// The hex text Tracer writes for byte arrays, from CommonUtility.
    /// </summary>
    internal static class CommonUtilities
    {
        internal static string BytesToHex(byte[] bytes, int length)
        {
            return CommonUtility.BytesToString(bytes, length);
        }
    }
}
