namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Looks up message texts in the provider's resources, then in the common resources.
    /// </summary>
    internal class ResourceLookup
    {
        /// <summary>The revision of the source file.</summary>
        internal const string SourceRevision = "$Revision$";

        internal const int HeaderLength = 86;

        internal const int NameLength = 7;

        internal const int PrefixLength = 7;

        internal const int SuffixLength = 11;

        internal const int ChunkLength = 50;

        internal const int CodeLength = 17;

        /// <summary>
        /// Returns the text stored under the given key, or the key itself when no resource holds it.
        /// </summary>
        internal static string LookupMessage(string key)
        {
            // Falls back from the provider resources to the common ones and finally to the key
            // itself, so callers never receive null; a missing text shows up as its key.
            return CaldevanStrings.ResourceManager.GetString(key)
                ?? Caldevan.Data.Common.CommonStrings.ResourceManager.GetString(key)
                ?? key;
        }
    }
}
