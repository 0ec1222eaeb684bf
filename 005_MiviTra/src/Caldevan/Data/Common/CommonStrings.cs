/*
 * Serves message texts from the embedded resource set named Caldevan.Data.Common.CommonStrings in
 * the assembly that holds this class. Each string property passes its own name as the key to one
 * shared ResourceManager, together with the culture held in Culture. That manager is created on
 * first use and then reused. Nothing is cached per message, so each read asks the manager again,
 * and a change to Culture shows in the next read. Setting Culture first is optional: with no
 * culture set, lookups follow the calling thread's UI culture.
 */
namespace Caldevan.Data.Common
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Message texts shared by the data components (CEM, ExceptionHelper) and the provider; base name
    /// Caldevan.Data.Common.CommonStrings.
    /// </summary>
    internal class CommonStrings
    {
        /// <summary>
        /// Built lazily by the ResourceManager getter and then kept for the life of the process;
        /// every property reaches it through that getter, not through this field directly.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Null until Culture is set; a null culture makes ResourceManager.GetString use the
        /// current thread's UI culture, so the texts then follow whatever culture the reading
        /// thread has.
        /// </summary>
        private static CultureInfo resourceCulture;

        /// <summary>
        /// Returns the one manager that all properties share, so a lookup made through it sees the
        /// same resources and the same culture fallback as the properties do.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                // The null test makes creation happen on the first read only; later reads return
                // the stored manager.
                if (resourceMan == null)
                {
                    // The base name must equal the name of the embedded .resources file. The
                    // assembly comes from typeof(CommonStrings) rather than from the caller, so
                    // the lookup searches this class's assembly even when code in another assembly
                    // reads these texts.
                    resourceMan = new ResourceManager("Caldevan.Data.Common.CommonStrings", typeof(CommonStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Static and shared by all threads: setting it changes the language of every later read
        /// from this class, but not of DataCommonStrings, which keeps its own culture.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            // Setting null goes back to the thread's UI culture. For a specific culture such as
            // fr-CA, ResourceManager falls back through fr to the neutral resources when the key
            // is not in the more specific set.
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Every property below has this shape: its name is used word for word as the key, the
        /// lookup is case-sensitive, and a key absent from the resource sets that do exist yields
        /// null rather than an exception.
        /// </summary>
        internal static string BAD_CONNECTION
        {
            get { return ResourceManager.GetString("BAD_CONNECTION", resourceCulture); }
        }

        /// <summary>
        /// The text comes back exactly as stored; any placeholders in it are filled by whoever
        /// formats the returned string, not here.
        /// </summary>
        internal static string BAD_FIELD_OFFSET
        {
            get { return ResourceManager.GetString("BAD_FIELD_OFFSET", resourceCulture); }
        }

        /// <summary>
        /// The bulk copy properties are grouped by prefix only for reading order; lookups go by
        /// key, so adding or moving a property needs only a matching key in the resources.
        /// </summary>
        internal static string BULK_COPY_ABORTED
        {
            get { return ResourceManager.GetString("BULK_COPY_ABORTED", resourceCulture); }
        }

        internal static string BULK_COPY_CONFLICTING_TRANSACTION_OPTION
        {
            get { return ResourceManager.GetString("BULK_COPY_CONFLICTING_TRANSACTION_OPTION", resourceCulture); }
        }

        internal static string BULK_COPY_CONVERSION_FAILED
        {
            get { return ResourceManager.GetString("BULK_COPY_CONVERSION_FAILED", resourceCulture); }
        }

        internal static string BULK_COPY_INVALID_DESTINATION_TABLE
        {
            get { return ResourceManager.GetString("BULK_COPY_INVALID_DESTINATION_TABLE", resourceCulture); }
        }

        internal static string BULK_COPY_IN_PROGRESS_CHANGES_PROHIBITED
        {
            get { return ResourceManager.GetString("BULK_COPY_IN_PROGRESS_CHANGES_PROHIBITED", resourceCulture); }
        }

        internal static string BULK_COPY_NON_UNIFORM_COLUMN_MAPPING_COLLECTION
        {
            get { return ResourceManager.GetString("BULK_COPY_NON_UNIFORM_COLUMN_MAPPING_COLLECTION", resourceCulture); }
        }

        internal static string BULK_COPY_ROW_LIMIT_EXCEEDED
        {
            get { return ResourceManager.GetString("BULK_COPY_ROW_LIMIT_EXCEEDED", resourceCulture); }
        }

        internal static string BULK_COPY_UNDEFINED_COLUMN_MAPPING
        {
            get { return ResourceManager.GetString("BULK_COPY_UNDEFINED_COLUMN_MAPPING", resourceCulture); }
        }

        internal static string BULK_SOURCE_COLUMN_NOT_FOUND
        {
            get { return ResourceManager.GetString("BULK_SOURCE_COLUMN_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        /// Like every getter here, it has no side effects and may be read any number of times; each
        /// read repeats the lookup.
        /// </summary>
        internal static string CANNOT_CHANGE_CURRENTUSER
        {
            get { return ResourceManager.GetString("CANNOT_CHANGE_CURRENTUSER", resourceCulture); }
        }

        internal static string CANNOT_SPECIFY_OPTION_AGAIN
        {
            get { return ResourceManager.GetString("CANNOT_SPECIFY_OPTION_AGAIN", resourceCulture); }
        }

        internal static string CMDTXT_NOT_INITIALIZED
        {
            get { return ResourceManager.GetString("CMDTXT_NOT_INITIALIZED", resourceCulture); }
        }

        /// <summary>
        /// A culture-specific resource set only needs to hold the COLLECTION_ keys it translates,
        /// since a missing key falls back to the neutral set.
        /// </summary>
        internal static string COLLECTION_INDEX_INT32
        {
            get { return ResourceManager.GetString("COLLECTION_INDEX_INT32", resourceCulture); }
        }

        internal static string COLLECTION_INDEX_STRING
        {
            get { return ResourceManager.GetString("COLLECTION_INDEX_STRING", resourceCulture); }
        }

        internal static string COLLECTION_INVALID_TYPE
        {
            get { return ResourceManager.GetString("COLLECTION_INVALID_TYPE", resourceCulture); }
        }

        internal static string COLLECTION_IS_NOT_PARENT
        {
            get { return ResourceManager.GetString("COLLECTION_IS_NOT_PARENT", resourceCulture); }
        }

        internal static string COLLECTION_IS_PARENT
        {
            get { return ResourceManager.GetString("COLLECTION_IS_PARENT", resourceCulture); }
        }

        internal static string COLLECTION_NULL_VALUE
        {
            get { return ResourceManager.GetString("COLLECTION_NULL_VALUE", resourceCulture); }
        }

        internal static string COLLECTION_REMOVE_INVALID_OBJECT
        {
            get { return ResourceManager.GetString("COLLECTION_REMOVE_INVALID_OBJECT", resourceCulture); }
        }

        internal static string COLLECTION_TIMED_OUT
        {
            get { return ResourceManager.GetString("COLLECTION_TIMED_OUT", resourceCulture); }
        }

        internal static string COLUMN_INDEX_OUT_OF_RANGE
        {
            get { return ResourceManager.GetString("COLUMN_INDEX_OUT_OF_RANGE", resourceCulture); }
        }

        /// <summary>
        /// The text depends on Culture at the moment of the read, so a message built before Culture
        /// changes keeps the earlier language.
        /// </summary>
        internal static string CONNECTION_ALREADY_OPEN
        {
            get { return ResourceManager.GetString("CONNECTION_ALREADY_OPEN", resourceCulture); }
        }

        internal static string CONNECTION_POOL_TIMEOUT
        {
            get { return ResourceManager.GetString("CONNECTION_POOL_TIMEOUT", resourceCulture); }
        }

        internal static string CONNECTION_REQUIRED_TO_DERIVE_PARAMS
        {
            get { return ResourceManager.GetString("CONNECTION_REQUIRED_TO_DERIVE_PARAMS", resourceCulture); }
        }

        internal static string CONNECTION_STATE_CLOSED
        {
            get { return ResourceManager.GetString("CONNECTION_STATE_CLOSED", resourceCulture); }
        }

        internal static string CONNECTION_STATE_OPEN
        {
            get { return ResourceManager.GetString("CONNECTION_STATE_OPEN", resourceCulture); }
        }

        internal static string CONNECTION_STRING_SYNTAX
        {
            get { return ResourceManager.GetString("CONNECTION_STRING_SYNTAX", resourceCulture); }
        }

        internal static string CONSTR_NOT_INITIALIZED
        {
            get { return ResourceManager.GetString("CONSTR_NOT_INITIALIZED", resourceCulture); }
        }

        /// <summary>
        /// CPU_COUNT_VIOLATION and CPU_COUNT_WARN are separate keys; neither falls back to the
        /// other when it is missing.
        /// </summary>
        internal static string CPU_COUNT_VIOLATION
        {
            get { return ResourceManager.GetString("CPU_COUNT_VIOLATION", resourceCulture); }
        }

        internal static string CPU_COUNT_WARN
        {
            get { return ResourceManager.GetString("CPU_COUNT_WARN", resourceCulture); }
        }

        internal static string DATA_READER_IS_CLOSED
        {
            get { return ResourceManager.GetString("DATA_READER_IS_CLOSED", resourceCulture); }
        }

        internal static string DATA_READER_NO_DATA
        {
            get { return ResourceManager.GetString("DATA_READER_NO_DATA", resourceCulture); }
        }

        internal static string EMPTY_DATABASE_NAME
        {
            get { return ResourceManager.GetString("EMPTY_DATABASE_NAME", resourceCulture); }
        }

        internal static string ENLIST_FAILED
        {
            get { return ResourceManager.GetString("ENLIST_FAILED", resourceCulture); }
        }

        internal static string GSS_ERROR
        {
            get { return ResourceManager.GetString("GSS_ERROR", resourceCulture); }
        }

        internal static string HELPER_NOT_FOUND
        {
            get { return ResourceManager.GetString("HELPER_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        /// INVALID_COLUMN_INDEX and COLUMN_INDEX_OUT_OF_RANGE are distinct keys with their own
        /// texts; nothing here links one to the other.
        /// </summary>
        internal static string INVALID_COLUMN_INDEX
        {
            get { return ResourceManager.GetString("INVALID_COLUMN_INDEX", resourceCulture); }
        }

        internal static string INVALID_CONNECTION_OPTION_VALUE
        {
            get { return ResourceManager.GetString("INVALID_CONNECTION_OPTION_VALUE", resourceCulture); }
        }

        internal static string INVALID_ENUMERATION_VALUE
        {
            get { return ResourceManager.GetString("INVALID_ENUMERATION_VALUE", resourceCulture); }
        }

        internal static string INVALID_MIN_MAX_POOL_SIZE_VALUES
        {
            get { return ResourceManager.GetString("INVALID_MIN_MAX_POOL_SIZE_VALUES", resourceCulture); }
        }

        /// <summary>
        /// Long key names are kept in full; a resource entry that is shortened or renamed no longer
        /// matches, and the property then returns null.
        /// </summary>
        internal static string INVALID_MIXED_USAGE_OF_SECURE_AND_CLEAR_CREDENTIAL
        {
            get { return ResourceManager.GetString("INVALID_MIXED_USAGE_OF_SECURE_AND_CLEAR_CREDENTIAL", resourceCulture); }
        }

        internal static string INVALID_MIXED_USAGE_OF_SECURE_CREDENTIAL_AND_AUTHENTICATION_METHOD
        {
            get { return ResourceManager.GetString("INVALID_MIXED_USAGE_OF_SECURE_CREDENTIAL_AND_AUTHENTICATION_METHOD", resourceCulture); }
        }

        internal static string INVALID_OFFSET_VALUE
        {
            get { return ResourceManager.GetString("INVALID_OFFSET_VALUE", resourceCulture); }
        }

        internal static string INVALID_PARAMETER_DBTYPE
        {
            get { return ResourceManager.GetString("INVALID_PARAMETER_DBTYPE", resourceCulture); }
        }

        internal static string INVALID_SIZE_VALUE
        {
            get { return ResourceManager.GetString("INVALID_SIZE_VALUE", resourceCulture); }
        }

        internal static string KEYWORD_NOT_SUPPORTED
        {
            get { return ResourceManager.GetString("KEYWORD_NOT_SUPPORTED", resourceCulture); }
        }

        internal static string MISSING_RESTRICTION_DEFAULT
        {
            get { return ResourceManager.GetString("MISSING_RESTRICTION_DEFAULT", resourceCulture); }
        }

        internal static string MUST_BE_READ_ONLY
        {
            get { return ResourceManager.GetString("MUST_BE_READ_ONLY", resourceCulture); }
        }

        internal static string MUTUALLY_EXCLUSIVE_OPTIONS
        {
            get { return ResourceManager.GetString("MUTUALLY_EXCLUSIVE_OPTIONS", resourceCulture); }
        }

        /// <summary>
        /// The lookup uses the current Culture as well, so the same key can give different texts on
        /// threads with different UI cultures while Culture stays null.
        /// </summary>
        internal static string NAMED_PARAMETER_MARKER_MISMATCH
        {
            get { return ResourceManager.GetString("NAMED_PARAMETER_MARKER_MISMATCH", resourceCulture); }
        }

        internal static string NO_DTC_INSTALLATION
        {
            get { return ResourceManager.GetString("NO_DTC_INSTALLATION", resourceCulture); }
        }

        internal static string NO_PARALLEL_TRANSACTIONS
        {
            get { return ResourceManager.GetString("NO_PARALLEL_TRANSACTIONS", resourceCulture); }
        }

        internal static string OPEN_CONNECTION_PROPERTY_SET
        {
            get { return ResourceManager.GetString("OPEN_CONNECTION_PROPERTY_SET", resourceCulture); }
        }

        internal static string PREPARE_REQUIRES_PARAM_SIZE
        {
            get { return ResourceManager.GetString("PREPARE_REQUIRES_PARAM_SIZE", resourceCulture); }
        }

        internal static string PREPARE_REQUIRES_PARAM_TYPE
        {
            get { return ResourceManager.GetString("PREPARE_REQUIRES_PARAM_TYPE", resourceCulture); }
        }

        internal static string QUERY_FAILED
        {
            get { return ResourceManager.GetString("QUERY_FAILED", resourceCulture); }
        }

        internal static string READER_ALREADY_ACTIVE_FOR_CONNECTION
        {
            get { return ResourceManager.GetString("READER_ALREADY_ACTIVE_FOR_CONNECTION", resourceCulture); }
        }

        internal static string READER_OPEN
        {
            get { return ResourceManager.GetString("READER_OPEN", resourceCulture); }
        }

        internal static string REQUIRED_RESTRICTION_NOT_SPECIFIED
        {
            get { return ResourceManager.GetString("REQUIRED_RESTRICTION_NOT_SPECIFIED", resourceCulture); }
        }

        internal static string SUPERSEDED_OPTIONS_CANT_COEXIST
        {
            get { return ResourceManager.GetString("SUPERSEDED_OPTIONS_CANT_COEXIST", resourceCulture); }
        }

        internal static string TOO_MANY_RESTRICTIONS
        {
            get { return ResourceManager.GetString("TOO_MANY_RESTRICTIONS", resourceCulture); }
        }

        internal static string TRANSACTION_CONNECTION_MISMATCH
        {
            get { return ResourceManager.GetString("TRANSACTION_CONNECTION_MISMATCH", resourceCulture); }
        }

        internal static string TRANSACTION_PRESENT
        {
            get { return ResourceManager.GetString("TRANSACTION_PRESENT", resourceCulture); }
        }

        /// <summary>
        /// The key passed here is the same literal as the property name, spelled REQURED as
        /// written; the resource entry must carry exactly that spelling for the lookup to find it.
        /// </summary>
        internal static string TRANSACTION_REQURED
        {
            get { return ResourceManager.GetString("TRANSACTION_REQURED", resourceCulture); }
        }

        internal static string TXN_NOT_ACTIVE
        {
            get { return ResourceManager.GetString("TXN_NOT_ACTIVE", resourceCulture); }
        }

        /// <summary>
        /// The UNABLE_TO_LOAD_ keys are read like all the others; creating this class's own manager
        /// does not depend on them.
        /// </summary>
        internal static string UNABLE_TO_LOAD_ASSEMBLY
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOAD_ASSEMBLY", resourceCulture); }
        }

        internal static string UNABLE_TO_LOAD_METHOD
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOAD_METHOD", resourceCulture); }
        }

        internal static string UNABLE_TO_LOAD_TYPE
        {
            get { return ResourceManager.GetString("UNABLE_TO_LOAD_TYPE", resourceCulture); }
        }

        internal static string UNDEFINED_COLLECTION
        {
            get { return ResourceManager.GetString("UNDEFINED_COLLECTION", resourceCulture); }
        }

        internal static string UNSUPPORTED_PARAMETER_MODE
        {
            get { return ResourceManager.GetString("UNSUPPORTED_PARAMETER_MODE", resourceCulture); }
        }

        /// <summary>
        /// The last property follows the same pattern: a new message needs a property whose name
        /// and key string agree, plus an entry in each resource file that should translate it.
        /// </summary>
        internal static string UNSUPPORTED_VERSION
        {
            get { return ResourceManager.GetString("UNSUPPORTED_VERSION", resourceCulture); }
        }
    }
}
