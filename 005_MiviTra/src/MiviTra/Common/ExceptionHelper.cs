/*
 * Turns the provider's error conditions into standard .NET exception objects, and also holds a few
 * static checks used around them. Named factories such as CreateBadConnectionException pick a
 * message template from CommonStrings and pass it, with any values to insert, to a protected
 * generic builder. The builder runs string.Format when there are arguments, constructs the
 * exception, records it through CommonTrace.TraceException and returns it for the caller to throw.
 * The helpers at the top test for null or empty values, compare strings, decide whether a caught
 * exception is recoverable, read a SQL state from a DbException and expose operating-system flags.
 * The only shared state is static readonly fields set once when the type initializes, so no call
 * order is required.
 */
namespace MiviTra.Common {
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Data;
    using System.Data.Common;
    using System.Transactions;
    using Caldevan.Data.Common;

    /// <summary>
    /// Shared factory for the provider's exceptions. Almost every Create method builds the
    /// exception and passes it to CommonTrace.TraceException before returning it, so callers write "throw
    /// ExceptionHelper.CreateX(...)" and never throw a bare new exception.
    /// </summary>
    internal class ExceptionHelper {
        internal const string RevisionTag = "$Revision:   1.58.2.0  $";

        /// <summary>
        /// The four Type fields below are compared by exact identity in IsRecoverableException.
        /// Caching them avoids a typeof on each call and keeps in one place the exception kinds
        /// that are reported as not recoverable.
        /// </summary>
        private static readonly Type _stackOverflow = typeof(StackOverflowException);

        private static readonly Type _outOfMemory = typeof(OutOfMemoryException);

        private static readonly Type _threadAbort = typeof(System.Threading.ThreadAbortException);

        private static readonly Type _nullReference = typeof(NullReferenceException);

        /// <summary>
        /// True when the running OS reports the NT platform family. Both enum values are cast to
        /// int, so the comparison is a plain integer test.
        /// </summary>
        internal static readonly bool IsWin32NT = (((int)PlatformID.Win32NT) == ((int)Environment.OSVersion.Platform));

        /// <summary>
        /// Requires the NT family as well as a major version of 5 or higher, so a non-NT platform
        /// with a high major number still yields false. Example: version 6.1 on Win32NT gives true,
        /// and version 4.0 on Win32NT gives false.
        /// </summary>
        internal static readonly bool IsWindows2000OrLater = (IsWin32NT && (5 <= Environment.OSVersion.Version.Major));

        #region Obsolete

        /// <summary>
        /// Maps a requested exception Type to a new parameterless instance of exactly that type.
        /// Matching uses type identity, so a type derived from one of the listed ones is not
        /// matched and falls to the default branch.
        /// </summary>
        [Obsolete("Use generic methods instead like InvalidOperation or Argument or ...")]
        internal static Exception CreateExceptionByType(Type exceptionType) {
            Exception e = null;
            
            // If none matches, just use a well known exception: InvalidOperation

            if (exceptionType == typeof(System.IndexOutOfRangeException)) {
                e = new System.IndexOutOfRangeException();
            }
            else if (exceptionType == typeof(System.ArgumentOutOfRangeException)) {
                e = new System.ArgumentOutOfRangeException();
            }
            else if (exceptionType == typeof(System.InvalidOperationException)) {
                e = new System.InvalidOperationException();
            }
            else if (exceptionType == typeof(System.InvalidCastException)) {
                e = new System.InvalidCastException();
            }            
            else if (exceptionType == typeof(System.ArgumentNullException)) {
                e = new System.ArgumentNullException();
            }
            else if (exceptionType == typeof(System.ArgumentException)) {
                e = new System.ArgumentException();
            }
            else if (exceptionType == typeof(System.NotSupportedException)) {
                e = new System.NotSupportedException();
            }
            else if (exceptionType == typeof(System.NullReferenceException)) {
                e = new System.NullReferenceException();
            }
            else if (exceptionType == typeof(System.OverflowException)) {
                e = new System.OverflowException();
            }
            else {
                // In debug builds the assert reports the unexpected type. Debug.Assert is
                // conditional on DEBUG, so release builds skip it and go straight to the
                // InvalidOperationException fallback.
                Debug.Assert(false, "unexpected exception type: " + exceptionType.ToString());
                e = new System.InvalidOperationException();
            }
            // The trace runs once for whichever branch was taken, including the fallback, before
            // the exception is returned for the caller to throw.
            MiviTra.Common.CommonTrace.TraceException(e);
            return e;
        }
        #endregion

        /// <summary>
        /// Returns the ambient System.Transactions transaction for the current context, which is
        /// null when no TransactionScope or other ambient transaction is active, so callers must
        /// handle a null result.
        /// </summary>
        internal static Transaction GetCurrentTransaction() {
            return Transaction.Current;
        }

        // IsNullOrEmpty - String and object variants
        internal static bool IsNullOrEmptyString(string value) {
            // Null and a zero-length string both count as empty; a whitespace-only string such as
            // " " does not.
            return ((null == value) || (0 == value.Length));
        }

        /// <summary>
        /// Treats both a null reference and DBNull.Value as missing data, which is how ADO.NET
        /// represents database NULL. The test uses reference equality against the DBNull singleton,
        /// so any other object, including an empty string or zero, returns false.
        /// </summary>
        internal static bool IsNullOrDbNull(object value) {
            if ((null == value) || (DBNull.Value == value)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 1 when the strings differ and 0 when they match, as an int rather than a bool.
        /// The != operator on two string-typed operands compares contents ordinally and
        /// case-sensitively, so "abc" against "ABC" gives 1, two nulls give 0, and null against ""
        /// gives 1.
        /// </summary>
        internal static int StringReferenceDiffers(string value, string target) {
            if (value != target)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Compares with invariant-culture rules while ignoring case, full-width versus half-width
        /// forms and hiragana versus katakana. It returns the usual negative, zero or positive
        /// ordering value. Example: "ABC" and "abc" give 0, and so do a full-width "Ａ" and "a".
        /// </summary>
        internal static int CompareIgnoringCaseKanaWidth(string value, string target) {
            return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(value, target, System.Globalization.CompareOptions.IgnoreKanaType |
                                                                                                        System.Globalization.CompareOptions.IgnoreWidth |
                                                                                                        System.Globalization.CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Guard for entry points: a null value throws an ArgumentNullException naming the
        /// argument, built through the traced factory so the failure is logged before it
        /// propagates. Any non-null value passes silently.
        /// </summary>
        internal static void ThrowIfNull(object value, string argument) {
            if (null == value) {
                throw ExceptionHelper.CreateArgumentNullExceptionWithParam(argument);
            }
        }

        /// <summary>
        /// Returns false only when the exception's exact runtime type is one of the four cached
        /// types, so callers can catch broadly yet still rethrow those. Because GetType is compared
        /// by identity, a type derived from one of them counts as recoverable, and a null argument
        /// throws NullReferenceException at GetType.
        /// </summary>
        internal static bool IsRecoverableException(Exception e) {
            Type type = e.GetType();
            return ((type != _stackOverflow) &&
                    (type != _outOfMemory) &&
                    (type != _threadAbort) &&
                    (type != _nullReference));
        }

        /// <summary>
        /// Reads the SQL state string that a DbException carries in its Data dictionary under a
        /// fixed key. It returns "00000" when Data is absent, when the key is missing, or when the
        /// stored value is not a string, because the as cast then yields null. A null exception
        /// argument throws at e.Data.
        /// </summary>
        internal static string GetDbSqlState(DbException e) {
            string sqlState = null;
            if (e.Data != null) {
                sqlState = e.Data["DDTek.SQLState"] as string;
            }
            // "00000" is also what callers receive when no state was attached, so they cannot tell
            // a missing value apart from a stored "00000".
            if (sqlState == null) {
                sqlState = "00000";
            }
            return sqlState;
        }

        #region General Purpose Exceptions
        /// <summary>
        /// Parameterless factories like this one leave the exception with its framework default
        /// message. The trace call still runs, so the exception is logged even if the caller later
        /// catches it.
        /// </summary>
        static internal NotSupportedException CreateNotSupportedException() {
            NotSupportedException exception = new NotSupportedException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// The protected builders in this region are reachable only from this class and its
        /// subclasses. The internal named factories further down are the entry points that supply
        /// CommonStrings templates to them.
        /// </summary>
        static protected NotSupportedException CreateNotSupportedExceptionWithMessage(string message) {
            NotSupportedException exception = new NotSupportedException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// string.Format fills the template's {0}, {1}... placeholders from args before the
        /// exception is built. A template with more placeholders than supplied arguments therefore
        /// throws FormatException here instead of returning the intended exception, and a null
        /// template throws ArgumentNullException.
        /// </summary>
        static protected NotSupportedException CreateNotSupportedExceptionFormatted(string message, params object[] args) {
            string s = string.Format(message, args);
            NotSupportedException exception = new NotSupportedException(s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal ArgumentException CreateArgumentException() {
            ArgumentException exception = new ArgumentException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected ArgumentException CreateArgumentExceptionWithMessage(string message) {
            ArgumentException exception = new ArgumentException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected ArgumentException CreateArgumentExceptionFormatted(string message, params object[] args) {
            string s = string.Format(message, args);
            ArgumentException exception = new ArgumentException(s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Formats exactly one value into the template and keeps the caught exception as
        /// InnerException, so the original stack trace survives. Example: a template "bad value for
        /// {0}" with value "Pooling" gives "bad value for Pooling".
        /// </summary>
        static protected ArgumentException CreateArgumentExceptionWithInner(string msg, object value, Exception inner) {
            string s = string.Format(msg, value);
            ArgumentException exception = new ArgumentException(s, inner);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal NullReferenceException CreateNullReferenceException() {
            NullReferenceException exception = new NullReferenceException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal OverflowException CreateOverflowException() {
            OverflowException exception = new OverflowException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal ArgumentNullException CreateArgumentNullException() {
            ArgumentNullException exception = new ArgumentNullException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// The single-string ArgumentNullException constructor takes a parameter name, not a
        /// message, so the exception reports that name with the framework's default text.
        /// </summary>
        static internal ArgumentNullException CreateArgumentNullExceptionWithParam(string parameter) {
            ArgumentNullException exception = new ArgumentNullException(parameter);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Here the first string is the parameter name and the second is the full message, used as
        /// given.
        /// </summary>
        static protected ArgumentNullException CreateArgumentNullExceptionNamed(string parameter, string message) {
            ArgumentNullException exception = new ArgumentNullException(parameter, message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// The parameter name stays unformatted; only the message template receives args.
        /// </summary>
        static protected ArgumentNullException CreateArgumentNullExceptionFormatted(string parameter, string message, params object[] args) {
            string s = string.Format(message, args);
            ArgumentNullException exception = new ArgumentNullException(parameter, s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal InvalidCastException CreateInvalidCastException() {
            InvalidCastException exception = new InvalidCastException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected InvalidCastException CreateInvalidCastExceptionFormatted(string message, params object[] args) {
            string s = string.Format(message, args);
            InvalidCastException exception = new InvalidCastException(s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal InvalidOperationException CreateInvalidOperationException() {
            InvalidOperationException exception = new InvalidOperationException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected InvalidOperationException CreateInvalidOperationExceptionWithMessage(string message) {
            InvalidOperationException exception = new InvalidOperationException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected InvalidOperationException CreateInvalidOperationExceptionFormatted(string message, params object[] args) {
            string s = string.Format(message, args);
            InvalidOperationException exception = new InvalidOperationException(s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Same shape as CreateArgumentExceptionWithInner: one value is formatted into the template
        /// and the inner exception is kept.
        /// </summary>
        static protected InvalidOperationException CreateInvalidOperationExceptionWithInner(string message, object value, Exception inner) {
            string s = string.Format(message, value);
            InvalidOperationException exception = new InvalidOperationException(s, inner);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Two values fill {0} and {1}. CreateQueryFailedException passes the collection name and
        /// the inner exception's own Message as those values, so the database text appears both in
        /// the outer message and through InnerException.
        /// </summary>
        static protected InvalidOperationException CreateInvalidOperationExceptionWithTwoArgs(string message, object value1, object value2, Exception inner) {
            string s = string.Format(message, value1, value2);
            InvalidOperationException exception = new InvalidOperationException(s, inner);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal IndexOutOfRangeException CreateIndexOutOfRangeException() {
            IndexOutOfRangeException exception = new IndexOutOfRangeException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected IndexOutOfRangeException CreateIndexOutOfRangeExceptionWithMessage(string message) {
            IndexOutOfRangeException exception = new IndexOutOfRangeException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Same pattern for index errors; the collection index factories below pass up to four
        /// arguments into it.
        /// </summary>
        static protected IndexOutOfRangeException CreateIndexOutOfRangeExceptionFormatted(string format, params object[] args) {
            string s = string.Format(format, args);
            IndexOutOfRangeException exception = new IndexOutOfRangeException(s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Builds an ArgumentOutOfRangeException with neither a parameter name nor a message.
        /// Because the attribute's error flag is false, callers get a compiler warning, not an
        /// error, pointing them to the named overload.
        /// </summary>
        [Obsolete("Use other overload with name of parameter", false)]
        static internal ArgumentOutOfRangeException CreateArgumentOutOfRangeException() {
            ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// The single-string ArgumentOutOfRangeException constructor treats its argument as the
        /// parameter name. The value passed here therefore appears as ParamName, with the default
        /// message.
        /// </summary>
        static internal ArgumentOutOfRangeException CreateArgumentOutOfRangeExceptionWithParam(string message) {
            ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// parameter becomes ParamName unformatted, while the template and args together form
        /// Message.
        /// </summary>
        static protected ArgumentOutOfRangeException CreateArgumentOutOfRangeExceptionFormatted(string parameter, string message, params object[] args) {
            string s = string.Format(message, args);
            ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(parameter, s);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        // NoNullAllowedException, OperationCanceledException
        static protected NoNullAllowedException CreateNoNullAllowedException(string message) {
            // NoNullAllowedException comes from System.Data and is built with the message as
            // given, without formatting.
            NoNullAllowedException exception = new NoNullAllowedException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// These two builders use the caller's message unformatted. The bulk copy abort factories
        /// below use them, with and without an inner exception.
        /// </summary>
        static protected OperationCanceledException CreateOperationCanceledException(string message) {
            OperationCanceledException exception = new OperationCanceledException(message);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static protected OperationCanceledException CreateOperationCanceledExceptionWithInner(string message, Exception inner) {
            OperationCanceledException exception = new OperationCanceledException(message, inner);
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        // Provider Exceptions
        static internal ArgumentException CreateKeywordNotSupportedException(string keyword) {
            // From here on, each factory chooses one CommonStrings template and routes it through
            // the matching protected builder. Changing a message text therefore means editing
            // CommonStrings, and tracing always happens inside the builder.
            return CreateArgumentExceptionFormatted(CommonStrings.KEYWORD_NOT_SUPPORTED, keyword);
        }

        static internal ArgumentException CreateInvalidSizeValueException(int value) {
            return CreateArgumentExceptionFormatted(CommonStrings.INVALID_SIZE_VALUE, value);
        }

        static internal InvalidOperationException CreateBadConnectionException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.BAD_CONNECTION);
        }

        static internal InvalidOperationException CreateTransactionNotActiveException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.TXN_NOT_ACTIVE);
        }

        static internal InvalidOperationException CreateReaderOpenException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.READER_OPEN);
        }

        static internal InvalidOperationException CreateConnectionRequiredForParamsException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.CONNECTION_REQUIRED_TO_DERIVE_PARAMS);
        }

        static internal InvalidOperationException CreateTransactionRequiredException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.TRANSACTION_REQURED);
        }

        static internal InvalidOperationException CreateTransactionConnectionMismatchException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.TRANSACTION_CONNECTION_MISMATCH);
        }

        static internal InvalidOperationException CreateCommandTextNotInitializedException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.CMDTXT_NOT_INITIALIZED);
        }

        static internal InvalidOperationException CreateConnectionStringNotInitializedException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.CONSTR_NOT_INITIALIZED);
        }

        static internal InvalidOperationException CreateNoDtcInstallationExceptionWithInner(Exception inner) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.NO_DTC_INSTALLATION, inner);
        }

        static internal InvalidOperationException CreateNoDtcInstallationException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.NO_DTC_INSTALLATION);
        }

        static internal InvalidOperationException CreateConnectionPoolTimeoutException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.CONNECTION_POOL_TIMEOUT);
        }

        static internal InvalidOperationException CreateConnectionAlreadyOpenException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.CONNECTION_ALREADY_OPEN);
        }

        static internal IndexOutOfRangeException CreateColumnIndexOutOfRangeException() {
            return CreateIndexOutOfRangeExceptionWithMessage(CommonStrings.COLUMN_INDEX_OUT_OF_RANGE);
        }

        [Obsolete("Let the System.Array validate index", false)]
        static internal IndexOutOfRangeException CreateInvalidColumnIndexException() {
            return CreateIndexOutOfRangeExceptionWithMessage(CommonStrings.INVALID_COLUMN_INDEX);
        }

        static internal ArgumentException CreateInvalidParameterDbTypeException() {
            return CreateArgumentExceptionWithMessage(CommonStrings.INVALID_PARAMETER_DBTYPE);
        }


        /// <summary>
        /// Reports the runtime type of the concrete collection instance, not the interface type.
        /// collection must therefore be non-null, or GetType throws.
        /// </summary>
        static internal ArgumentNullException CreateCollectionNullExceptionForParameter(string parameter, IDataParameterCollection collection, Type parameterType) {
            return CreateCollectionNullException(parameter, collection.GetType(), parameterType);
        }
        /// <summary>
        /// The template receives the collection Type and the parameter Type as {0} and {1}.
        /// string.Format renders a Type through ToString, which gives its full name including the
        /// namespace.
        /// </summary>
        static internal ArgumentNullException CreateCollectionNullException(string parameter, Type collection, Type parameterType) {
            return CreateArgumentNullExceptionFormatted(parameter, CommonStrings.COLLECTION_NULL_VALUE, collection, parameterType);
        }


        static internal ArgumentException CreateInvalidConnectionStringSyntaxException(int value) {
            return CreateArgumentExceptionFormatted(CommonStrings.CONNECTION_STRING_SYNTAX, value);
        }

        /// <summary>
        /// Delegates with a null inner exception. The resulting ArgumentException has the same
        /// formatted message as the value-error case, but no InnerException.
        /// </summary>
        static internal ArgumentException CreateInvalidConnectionOptionException(string key) {
            return CreateInvalidConnectionOptionValueException(key, null);
        }

        static internal ArgumentException CreateInvalidMinMaxPoolSizeException() {
            return CreateArgumentExceptionWithMessage(CommonStrings.INVALID_MIN_MAX_POOL_SIZE_VALUES);
        }

        /// <summary>
        /// key fills the template's single placeholder, and inner, when given, is kept as
        /// InnerException.
        /// </summary>
        static internal ArgumentException CreateInvalidConnectionOptionValueException(string key, Exception inner) {
            return CreateArgumentExceptionWithInner(CommonStrings.INVALID_CONNECTION_OPTION_VALUE, key, inner);
        }

        static internal InvalidOperationException CreateOpenConnectionPropertyException(string property, ConnectionState state) {
            // Only ConnectionState.Open selects the open text. Every other state, including
            // Connecting or Broken, is reported with the closed text.
            string states = (ConnectionState.Open == state) ? CommonStrings.CONNECTION_STATE_OPEN : CommonStrings.CONNECTION_STATE_CLOSED;
            return CreateInvalidOperationExceptionFormatted(CommonStrings.OPEN_CONNECTION_PROPERTY_SET, property, states);
        }

        static internal InvalidOperationException CreateTransactionPresentException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.TRANSACTION_PRESENT);
        }

        static internal ArgumentOutOfRangeException CreateInvalidEnumerationException(Type type, int value) {
            // The enum's short type name serves both as ParamName and as {0}, with the numeric
            // value as {1}. Example: CreateInvalidCommandTypeException((CommandType)99) gives
            // ParamName "CommandType" and formats ("CommandType", 99).
            return CreateArgumentOutOfRangeExceptionFormatted(type.Name, CommonStrings.INVALID_ENUMERATION_VALUE, type.Name, value);
        }

        /// <summary>
        /// The four wrappers below cast their enum to int, so one formatter can report any
        /// undefined enum value by its number.
        /// </summary>
        static internal ArgumentOutOfRangeException CreateInvalidUpdateRowSourceException(UpdateRowSource value) {
            return CreateInvalidEnumerationException(typeof(UpdateRowSource), (int)value);
        }

        static internal ArgumentOutOfRangeException CreateInvalidCommandTypeException(CommandType value) {
            return CreateInvalidEnumerationException(typeof(CommandType), (int)value);
        }

        static internal ArgumentOutOfRangeException CreateInvalidParameterDirectionException(ParameterDirection value) {
            return CreateInvalidEnumerationException(typeof(ParameterDirection), (int)value);
        }

        static internal ArgumentOutOfRangeException CreateInvalidDataRowVersionException(DataRowVersion value) {
            return CreateInvalidEnumerationException(typeof(DataRowVersion), (int)value);
        }

        static internal InvalidOperationException CreateDataReaderNoDataException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.DATA_READER_NO_DATA);
        }

        /// <summary>
        /// method names the reader member that was called and is inserted as {0}.
        /// </summary>
        static internal InvalidOperationException CreateDataReaderClosedException(string method) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.DATA_READER_IS_CLOSED, method);
        }

        static internal ArgumentException CreateInvalidOffsetException(int value) {
            return CreateArgumentExceptionFormatted(CommonStrings.INVALID_OFFSET_VALUE, value);
        }

        static internal IndexOutOfRangeException CreateParameterIndexOutOfRangeException(string parameter, IDataParameterCollection collection, Type expected) {
            return CreateCollectionIndexStringException(expected, "ParameterName", parameter, collection.GetType());
        }

        /// <summary>
        /// expected is passed as a Type, so it prints its full name, while type contributes only
        /// its short Name.
        /// </summary>
        static internal IndexOutOfRangeException CreateCollectionIndexStringException(Type expected, string argument, string value, Type type) {
            return CreateIndexOutOfRangeExceptionFormatted(CommonStrings.COLLECTION_INDEX_STRING, expected, argument, value, type.Name);
        }

        static internal ArgumentException CreateCollectionRemoveInvalidObjectException(Type expected, ICollection collection) {
            return CreateArgumentExceptionFormatted(CommonStrings.COLLECTION_REMOVE_INVALID_OBJECT, expected.Name, collection.GetType().Name);
        }

        /// <summary>
        /// Reads Count from the collection at the moment of the error, so the message shows the
        /// size the index was checked against. Example: index 5 in a three-item collection formats
        /// (5, type name, 3).
        /// </summary>
        static internal IndexOutOfRangeException CreateCollectionIndexIntOutOfRangeException(int index, IDataParameterCollection collection) {
            return CreateCollectionIndexInt32Exception(index, collection.GetType(), collection.Count);
        }

        static internal IndexOutOfRangeException CreateCollectionIndexInt32Exception(int index, Type type, int count) {
            return CreateIndexOutOfRangeExceptionFormatted(CommonStrings.COLLECTION_INDEX_INT32, index, type.Name, count);
        }

        static internal ArgumentException CreateCollectionIsParentException(Type item, IDataParameterCollection collection) {
            return CreateArgumentExceptionFormatted(CommonStrings.COLLECTION_IS_PARENT, item.Name, collection.GetType().Name);
        }

        static internal Exception CreateCollectionIsNotParentException(Type item, IDataParameterCollection collection) {
            return CreateArgumentExceptionFormatted(CommonStrings.COLLECTION_IS_NOT_PARENT, item.Name, collection.GetType().Name);
        }

        /// <summary>
        /// The declared return type is Exception, but the object built is an InvalidCastException.
        /// Callers that need the concrete type can use CreateCollectionInvalidTypeException.
        /// </summary>
        static internal Exception CreateCollectionInvalidTypeForParent(IDataParameterCollection collection, Type itemType, object value) {
            return CreateCollectionInvalidTypeException(collection.GetType(), itemType, value);
        }

        /// <summary>
        /// value must be non-null, because its runtime type name is reported. A null value throws
        /// NullReferenceException at value.GetType() before any exception is built.
        /// </summary>
        static internal InvalidCastException CreateCollectionInvalidTypeException(Type collectionType, Type itemType, object value) {
            return CreateInvalidCastExceptionFormatted(CommonStrings.COLLECTION_INVALID_TYPE, collectionType.Name, itemType.Name, value.GetType().Name);
        }

        static internal ArgumentException CreateTooManyRestrictionsException(string collectionName) {
            return CreateArgumentExceptionFormatted(CommonStrings.TOO_MANY_RESTRICTIONS, collectionName);
        }

        static internal InvalidOperationException CreateQueryFailedException(string collection, DbException e) {
            return CreateInvalidOperationExceptionWithTwoArgs(CommonStrings.QUERY_FAILED, collection, e.Message, e);
        }

        /// <summary>
        /// Formats only the collection name and keeps the DbException as InnerException, whereas
        /// CreateQueryFailedException also copies the DbException's Message into the text.
        /// </summary>
        static internal InvalidOperationException CreateCollectionTimedOutException(string collection, DbException e) {
            return CreateInvalidOperationExceptionWithInner(CommonStrings.COLLECTION_TIMED_OUT, collection, e);
        }

        static internal ArgumentException CreateUndefinedCollectionException(string collectionName) {
            return CreateArgumentExceptionFormatted(CommonStrings.UNDEFINED_COLLECTION, collectionName);
        }

        static internal ArgumentException CreateUnsupportedVersionException(string collectionName) {
            return CreateArgumentExceptionFormatted(CommonStrings.UNSUPPORTED_VERSION, collectionName);
        }

        static internal ArgumentException CreateMissingRestrictionDefaultException() {
            return CreateArgumentExceptionWithMessage(CommonStrings.MISSING_RESTRICTION_DEFAULT);
        }

        static internal InvalidOperationException CreateNoParallelTransactionsException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.NO_PARALLEL_TRANSACTIONS);
        }

        static internal InvalidOperationException CreateEnlistFailedException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.ENLIST_FAILED);
        }

        static internal ArgumentException CreateEmptyDatabaseNameException() {
            return CreateArgumentExceptionWithMessage(CommonStrings.EMPTY_DATABASE_NAME);
        }

        static internal ArgumentException CreateRequiredRestrictionNotSpecifiedException(string propertyName) {
            return CreateArgumentExceptionFormatted(CommonStrings.REQUIRED_RESTRICTION_NOT_SPECIFIED, propertyName);
        }

        /// <summary>
        /// Both counts are formatted in order: the measured processor count as {0}, then the
        /// licensed limit as {1}.
        /// </summary>
        static internal InvalidOperationException CreateCpuCountViolationException(int cpuCount, int licenseCpus) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.CPU_COUNT_VIOLATION, cpuCount, licenseCpus);
        }

        static internal ArgumentException CreateBadFieldOffsetException() {
            return CreateArgumentExceptionWithMessage(CommonStrings.BAD_FIELD_OFFSET);
        }

        static internal InvalidOperationException CreateNamedParameterMarkerMismatchException(string id) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.NAMED_PARAMETER_MARKER_MISMATCH, id);
        }

        static internal ArgumentException CreateUnsupportedParameterModeException() {
            return CreateArgumentExceptionWithMessage(CommonStrings.UNSUPPORTED_PARAMETER_MODE);
        }

        /// <summary>
        /// The with-inner and without-inner variants share one template, with path as {0} and name
        /// as {1}.
        /// </summary>
        static internal InvalidOperationException CreateHelperNotFoundWithInner(string path, string name, Exception e) {
            return CreateInvalidOperationExceptionWithTwoArgs(CommonStrings.HELPER_NOT_FOUND, path, name, e);
        }

        static internal InvalidOperationException CreateHelperNotFoundException(string path, string name) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.HELPER_NOT_FOUND, path, name);
        }

        static internal InvalidOperationException CreateCannotChangeCurrentUserException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.CANNOT_CHANGE_CURRENTUSER);
        }

        static internal ArgumentException CreateCannotSpecifyOptionAgainException(string option) {
            return CreateArgumentExceptionFormatted(CommonStrings.CANNOT_SPECIFY_OPTION_AGAIN, option);
        }

        static internal InvalidOperationException CreateGssErrorException(string activity, Exception gssException) {
            return CreateInvalidOperationExceptionWithInner(CommonStrings.GSS_ERROR, activity, gssException);
        }

        /// <summary>
        /// superseded fills {0} and superseder fills {1}, so swapping the arguments reverses the
        /// meaning of the message.
        /// </summary>
        static internal ArgumentException CreateSupersededOptionsException(string superseded, string superseder) {
            return CreateArgumentExceptionFormatted(
                        CommonStrings.SUPERSEDED_OPTIONS_CANT_COEXIST,
                        superseded,
                        superseder);
        }

        static internal InvalidOperationException CreatePrepareRequiresParamSizeException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.PREPARE_REQUIRES_PARAM_SIZE);
        }

        static internal InvalidOperationException CreatePrepareRequiresParamTypeException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.PREPARE_REQUIRES_PARAM_TYPE);
        }

        static internal InvalidOperationException CreateBulkCopyNonUniformMappingException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.BULK_COPY_NON_UNIFORM_COLUMN_MAPPING_COLLECTION);
        }

        static internal InvalidOperationException CreateBulkCopyUndefinedMappingException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.BULK_COPY_UNDEFINED_COLUMN_MAPPING);
        }

        static internal InvalidOperationException CreateBulkCopyInProgressProhibitedException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.BULK_COPY_IN_PROGRESS_CHANGES_PROHIBITED);
        }

        static internal InvalidOperationException CreateBulkCopyConflictingTransactionException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.BULK_COPY_CONFLICTING_TRANSACTION_OPTION);
        }

        static internal InvalidOperationException CreateBulkSourceColumnNotFoundException(string name) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND, name);
        }

        static internal InvalidOperationException CreateBulkSourceColumnNotFoundWithInner(string name, Exception e) {
            return CreateInvalidOperationExceptionWithInner(CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND, name, e);
        }

        static internal InvalidOperationException CreateBulkCopyConversionFailedException(Exception e) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.BULK_COPY_CONVERSION_FAILED, e);
        }

        static internal OperationCanceledException CreateBulkCopyAbortedException() {
            return CreateOperationCanceledException(CommonStrings.BULK_COPY_ABORTED);
        }

        static internal OperationCanceledException CreateBulkCopyAbortedWithInner(Exception inner) {
            return CreateOperationCanceledExceptionWithInner(CommonStrings.BULK_COPY_ABORTED, inner);
        }

        static internal InvalidOperationException CreateBulkCopyInvalidDestinationWithInner(string table, Exception e) {
            return CreateInvalidOperationExceptionWithInner(CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE, table, e);
        }

        static internal InvalidOperationException CreateBulkCopyInvalidDestinationException(string table) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE, table);
        }

        static internal ArgumentException CreateMutuallyExclusiveOptionsException(string options, string third) {
            return CreateArgumentExceptionFormatted(CommonStrings.MUTUALLY_EXCLUSIVE_OPTIONS, options, third);
        }

        static internal InvalidOperationException CreateReaderAlreadyActiveException() {
            return CreateInvalidOperationExceptionWithMessage(CommonStrings.READER_ALREADY_ACTIVE_FOR_CONNECTION);
        }

        /// <summary>
        /// FormatException and ArithmeticException have no message overloads here. Both use the
        /// framework's default text and are traced before being returned.
        /// </summary>
        static internal FormatException CreateFormatException() {
            FormatException exception = new FormatException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        static internal ArithmeticException CreateArithmeticException() {
            ArithmeticException exception = new ArithmeticException();
            MiviTra.Common.CommonTrace.TraceException((Exception)exception);
            return exception;
        }

        /// <summary>
        /// Constructs the exception directly rather than through a builder, so
        /// CommonTrace.TraceException is not called for this one.
        /// </summary>
        static internal InvalidOperationException CreateBulkCopyRowLimitExceededException() {
            return new InvalidOperationException(CommonStrings.BULK_COPY_ROW_LIMIT_EXCEEDED);
        }

        /// <summary>
        /// The three load-failure factories name the assembly, type or method that could not be
        /// resolved. The first two keep the load exception as InnerException, while the method case
        /// takes two names and no inner exception.
        /// </summary>
        static internal InvalidOperationException CreateUnableToLoadAssemblyException(string assembly, Exception e) {
            return CreateInvalidOperationExceptionWithInner(CommonStrings.UNABLE_TO_LOAD_ASSEMBLY, assembly, e);
        }

        static internal InvalidOperationException CreateUnableToLoadTypeException(string type, Exception e) {
            return CreateInvalidOperationExceptionWithInner(CommonStrings.UNABLE_TO_LOAD_TYPE, type, e);
        }

        static internal InvalidOperationException CreateUnableToLoadMethodException(string type, string method) {
            return CreateInvalidOperationExceptionFormatted(CommonStrings.UNABLE_TO_LOAD_METHOD, type, method);
        }

        #endregion
    }
}
