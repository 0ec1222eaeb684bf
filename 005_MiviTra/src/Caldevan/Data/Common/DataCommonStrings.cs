/*
 * Serves the bulk copy and bulk CSV message texts from the embedded resource set
 * Caldevan.Data.Common.DataCommonStrings. It works the same way as CommonStrings but has its own
 * manager and its own culture. Each property hands its own name as the key, together with Culture,
 * to a lazily created ResourceManager and returns the string the lookup finds.
 */
namespace Caldevan.Data.Common
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Message texts of the bulk copy and CSV bulk file classes (DCEM).
    /// </summary>
    internal class DataCommonStrings
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused after that; it is separate from
        /// the manager in CommonStrings, so the two resource sets never share keys.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Independent of CommonStrings.Culture: setting one leaves the other unchanged, and null
        /// here means the thread's UI culture.
        /// </summary>
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource file, which is searched for
                    // in the assembly that holds this class.
                    resourceMan = new ResourceManager("Caldevan.Data.Common.DataCommonStrings", typeof(DataCommonStrings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Each key equals its property name; a key missing from the resources makes the property
        /// return null.
        /// </summary>
        internal static string UNABLE_TO_LOCATE_BULKCOPY_CLASS
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOCATE_BULKCOPY_CLASS", resourceCulture); }
        }

        internal static string UNABLE_TO_LOCATE_BULKCOPYOPTIONS_ENUM
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOCATE_BULKCOPYOPTIONS_ENUM", resourceCulture); }
        }

        internal static string UNABLE_TO_LOCATE_TRANSACTION_CLASS
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOCATE_TRANSACTION_CLASS", resourceCulture); }
        }

        internal static string UNABLE_TO_LOCATE_EVENTARGS_CLASS
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOCATE_EVENTARGS_CLASS", resourceCulture); }
        }

        internal static string UNABLE_TO_LOCATE_EVENTHANDLER_DELEGATE
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOCATE_EVENTHANDLER_DELEGATE", resourceCulture); }
        }

        internal static string METHOD_NOT_SUPPORTED
        {
            get { return ResourceManager.GetString("METHOD_NOT_SUPPORTED", resourceCulture); }
        }

        /// <summary>
        /// The BULK_CSV_ texts are looked up on every read, like the rest, so a change of Culture
        /// shows in the next read.
        /// </summary>
        internal static string BULK_CSV_CONFIG_FILE_ALREADY_EXISTS
        {
            get { return ResourceManager.GetString("BULK_CSV_CONFIG_FILE_ALREADY_EXISTS", resourceCulture); }
        }

        internal static string BULK_CSV_FILE_ALREADY_EXISTS
        {
            get { return ResourceManager.GetString("BULK_CSV_FILE_ALREADY_EXISTS", resourceCulture); }
        }

        internal static string BULK_CSV_SYNTAX_ERROR_AT_COLUMN_END
        {
            get { return ResourceManager.GetString("BULK_CSV_SYNTAX_ERROR_AT_COLUMN_END", resourceCulture); }
        }

        internal static string BULK_CSV_SYNTAX_ERROR_AT_ROW_END
        {
            get { return ResourceManager.GetString("BULK_CSV_SYNTAX_ERROR_AT_ROW_END", resourceCulture); }
        }

        internal static string BULK_CSV_SYNTAX_ERROR_AT_COMMENT_END
        {
            get { return ResourceManager.GetString("BULK_CSV_SYNTAX_ERROR_AT_COMMENT_END", resourceCulture); }
        }

        internal static string BULK_CSV_UNEXPECTED_END_OF_FILE
        {
            get { return ResourceManager.GetString("BULK_CSV_UNEXPECTED_END_OF_FILE", resourceCulture); }
        }

        internal static string BULK_CSV_UNEXPECTED_COLUMN_COUNT
        {
            get { return ResourceManager.GetString("BULK_CSV_UNEXPECTED_COLUMN_COUNT", resourceCulture); }
        }

        internal static string BULK_CSV_FILE_DOES_NOT_EXIST
        {
            get { return ResourceManager.GetString("BULK_CSV_FILE_DOES_NOT_EXIST", resourceCulture); }
        }

        internal static string BULK_CSV_CONFIG_FILE_DOES_NOT_EXIST
        {
            get { return ResourceManager.GetString("BULK_CSV_CONFIG_FILE_DOES_NOT_EXIST", resourceCulture); }
        }

        /// <summary>
        /// Read like the others; the key string must stay identical to the name of the resource
        /// entry.
        /// </summary>
        internal static string BULK_NON_JALRONIA_PROVIDERS_NOT_SUPPORTED
        {
            get { return ResourceManager.GetString("BULK_NON_JALRONIA_PROVIDERS_NOT_SUPPORTED", resourceCulture); }
        }
    }
}
