/*
 * Defines a three-valued enum with no explicit values, so Not is 0, Start 1 and End 2.
 */
using Caldevan.Data.SqlClient;


#region ActiveTable

namespace MiviTra.Parser
{
    internal enum CatalogLocation
    {
        Not,
        Start,
        End
    }
}
#endregion ActiveTable
