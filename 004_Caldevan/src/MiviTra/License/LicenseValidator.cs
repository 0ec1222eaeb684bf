using System.Reflection;

namespace MiviTra.License
{
    /// <summary>
    /// Takes the OEM licence an embedding application names for the provider: the licence file,
    /// its password and the application's assembly. Nothing in the provider reads it back, so
    /// setting it checks nothing and unlocks nothing.
    /// </summary>
    internal static class LicenseValidator
    {
        internal static void SetOemLicense(string licFileName, string licFilePassword, Assembly callingAssembly)
        {
        }
    }
}
