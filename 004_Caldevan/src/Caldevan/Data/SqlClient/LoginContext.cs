/*
 * Declares an internal sealed ConnectionStatistics subclass whose only member is an empty
 * constructor.
 */
namespace Caldevan.Data.SqlClient
{

    /// <exclude />

    sealed class LoginContext : Core.Common.ConnectionStatistics {
        internal LoginContext() {
        }
    }
}
