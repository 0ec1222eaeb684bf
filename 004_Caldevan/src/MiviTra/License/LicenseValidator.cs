using System.Reflection;

namespace MiviTra.License
{
    /// <summary>
    /// Holds the OEM licence an embedding application names for the provider: the licence file,
    /// its password and the application's assembly. Setting it checks nothing and unlocks
    /// nothing; the last call wins.
    /// </summary>
    internal static class LicenseValidator
    {
        private static readonly object s_lock = new object();
        private static string s_oemLicenseFile;
        private static string s_oemLicensePassword;
        private static Assembly s_oemAssembly;

        internal static void SetOemLicense(string licFileName, string licFilePassword, Assembly callingAssembly)
        {
            lock (s_lock)
            {
                s_oemLicenseFile = licFileName;
                s_oemLicensePassword = licFilePassword;
                s_oemAssembly = callingAssembly;
            }
        }
    }
}
