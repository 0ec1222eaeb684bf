/*
 * Holds size limits used when handling column data, a byte-per-character estimate for a
 * character-set number, and localized message lookup.
 */
using System;

namespace Caldevan.Data.SqlClient
{
    internal class PsqlUtility
    {
        internal const String footprint = "$Revision:   1.4.1.0  $";

        internal const int LOB_LOCATOR_MAX_SIZE = 86;
        internal const int DATE_MAX_SIZE = 7;
        internal const int TIME_MAX_SIZE = 7;
        internal const int TIMESTAMP_MAX_SIZE = 11;
        internal const int TIMESTAMP_TZ_MAX_STRING_SIZE = 50;
        internal const int NUMBER_MAX_SIZE = 17;

        internal static int MaxBytesPerChar(
            int charSet)
        {
            int nBytes;
            // Any number below 800 gives 1, the three listed values give 2, and every other value,
            // including 800 itself, gives 3.
            if (charSet < 800)  // all 7-bit
                nBytes = 1;
            else if (charSet == 2000 ||
                     charSet == 832 ||
                     charSet == 830)
            {
                nBytes = 2;
            }
            else
                nBytes = 3;
            return nBytes;
        }

        internal const int DATABASE_CS_FORM = 1;
        internal const int NATIONAL_CS_FORM = 2;

        internal static string GetLocalizedString(string stringTag)
        {
            string message = CaldevanStrings.ResourceManager.GetString(stringTag);

            // Lookup falls back from the provider's own resources to the shared common resources,
            // and then to the tag itself, so a missing entry still returns text.
            if (message == null)
            {
                message = Caldevan.Data.Common.CommonStrings.ResourceManager.GetString(stringTag);
                if (message == null)
                {
                    message = stringTag;
                }
            }

            return message;
        }
    }
}
