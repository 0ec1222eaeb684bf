/*
 * Internal enums for licensing: the action taken on a CPU violation, the state of the first
 * warning date, and the provider type.
 */
namespace MiviTra.License
{
    internal enum LicCpuViolationAction
    {
        None = 0,
        Warn = 1,
        Error = 2,
    }

    internal enum LicFirstWarnDateState
    {
        Unknown = 0,
        Obtained = 1,
        Failed = 2,
    }

    internal enum LicProviderType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 has no named member. Unknown is 999.
        /// </summary>
        Oracle = 1,
        Sybase = 2,
        SequeLink = 3,
        SQLServer = 4,
        DB2 = 5,
        Caldevan = 6,
        OpenAccess = 7,
        Unknown = 999,
    }
}
