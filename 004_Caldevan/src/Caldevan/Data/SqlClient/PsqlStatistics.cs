using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
    // PsqlStatistics receives notification events for
    // statistics tracking purposes, but does not track
    // Oracle-specific events
    internal sealed class PsqlStatistics : CommonStatistics
    {
        internal PsqlStatistics() : base()
        {
        }
    }
}
