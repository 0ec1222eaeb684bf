/*
 * Central factory for the exceptions the provider throws, plus a few small string, null, platform
 * and transaction helpers. Nearly every factory builds an exception, passes it to
 * CommonTrace.TraceException and returns it without throwing, so callers write throw with the
 * result, as CheckArgumentNull does. The named internal factories pick a CommonStrings message and
 * route through a small set of protected overloads. Those overloads run String.Format over the
 * message and optionally attach an inner exception. The protected overloads are reachable only
 * from CEM and types derived from it. The class holds no mutable state; its static fields are
 * read-only and set once when the type initializes.
 */
namespace MiviTra.Common
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Transactions;
	using Caldevan.Data.Common;
	// Common Exception Messages (CEM)
	internal class CEM
	{
		internal const string footprint="$Revision:   1.58.1.0  $";
		/// <summary>
		/// Compared by exact runtime type in IsCatchableExceptionType, so a type derived from any
		/// of these four does not match it.
		/// </summary>
		private static readonly Type StackOverflowType = typeof(StackOverflowException);
		private static readonly Type OutOfMemoryType = typeof(OutOfMemoryException);
		private static readonly Type ThreadAbortType = typeof(System.Threading.ThreadAbortException);
		private static readonly Type NullReferenceType = typeof(NullReferenceException);
		/// <summary>
		/// True only when the runtime reports the Win32NT platform; any other PlatformID value
		/// gives false.
		/// </summary>
		internal static readonly bool IsWindowsNT = PlatformID.Win32NT == Environment.OSVersion.Platform;
		/// <summary>
		/// Requires NT and a major version of at least 5: Major 6 gives true and Major 4 gives
		/// false. A non-NT platform is false whatever its version, because the &amp;&amp;
		/// short-circuits.
		/// </summary>
		internal static readonly bool IsPlatformNT5 = IsWindowsNT && (5 <= Environment.OSVersion.Version.Major);

		/// <summary>
		/// Maps a Type to a new parameterless exception by exact type equality, so a derived type
		/// does not match its base. An unlisted type, or null, falls to the final else and yields
		/// InvalidOperationException; for example typeof(FormatException) produces an
		/// InvalidOperationException.
		/// </summary>
		[Obsolete("Use generic methods instead like InvalidOperation or Argument or ...")]
		internal static Exception createGeneric(Type exceptionType)
		{
			Exception exception = null;
			if (exceptionType == typeof(System.IndexOutOfRangeException))
			{
				exception = new IndexOutOfRangeException();
			}
			else if (exceptionType == typeof(System.ArgumentOutOfRangeException))
			{
				exception = new ArgumentOutOfRangeException();
			}
			else if (exceptionType == typeof(System.InvalidOperationException))
			{
				exception = new InvalidOperationException();
			}
			else if (exceptionType == typeof(System.InvalidCastException))
			{
				exception = new InvalidCastException();
			}
			else if (exceptionType == typeof(System.ArgumentNullException))
			{
				exception = new ArgumentNullException();
			}
			else if (exceptionType == typeof(System.ArgumentException))
			{
				exception = new ArgumentException();
			}
			else if (exceptionType == typeof(System.NotSupportedException))
			{
				exception = new NotSupportedException();
			}
			else if (exceptionType == typeof(System.NullReferenceException))
			{
				exception = new NullReferenceException();
			}
			else if (exceptionType == typeof(System.OverflowException))
			{
				exception = new OverflowException();
			}
			else
			{
				// Catch-all for any type the chain above does not list, including a null argument.
				exception = new InvalidOperationException();
			}
			// Every branch reaches this call, so the chosen exception is traced before the caller
			// receives it.
			CommonTrace.TraceException (exception);
			return exception;
		}

		/// <summary>
		/// Returns the ambient System.Transactions transaction, which is null when the calling code
		/// is not inside a transaction scope.
		/// </summary>
		internal static Transaction GetCurrentTransaction()
		{
			return Transaction.Current;
		}

		/// <summary>
		/// Null and zero length are treated alike; a string of spaces is not empty, because only
		/// Length is checked.
		/// </summary>
		internal static bool IsEmpty(string str)
		{
			return ((null == str) || (0 == str.Length));
		}

		/// <summary>
		/// Unlike CheckArgumentNull, this also counts DBNull.Value as null. The comparison is by
		/// reference, which works because DBNull exposes a single Value instance.
		/// </summary>
		internal static bool IsNull(object value)
		{
			if ((null == value) || (DBNull.Value == value))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// An ordinal equality test only: equal strings give 0 and any difference gives 1, never a
		/// negative number, so the result says nothing about order. For example, "abc" against
		/// "ABC" gives 1.
		/// </summary>
		internal static int SrcCompare(string strA, string strB)
		{
			// this function is not intended to include OrdinalIgnoreCase comparisons
			return ((strA == strB) ? 0 : 1);
		}

		/// <summary>
		/// Unlike SrcCompare, the result is sign-ordered and usable for sorting. For example, "abc"
		/// against "ABC" gives 0, and so does a full-width letter against its half-width form.
		/// </summary>
		internal static int DstCompare(string strA, string strB)
		{
			// this function always ignores case, kana type and width
			return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(strA, strB, 
				System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreKanaType | System.Globalization.CompareOptions.IgnoreWidth);
		}

		/// <summary>
		/// Throws at once instead of returning an exception. Only a true null fails, so
		/// DBNull.Value passes, and the thrown exception carries parameterName as its ParamName.
		/// </summary>
		internal static void CheckArgumentNull(object value, string parameterName)
		{
			if (value == null)
			{
				throw ArgumentNull (parameterName);
			}
		}

		/// <summary>
		/// Returns false for exactly four runtime types and true for everything else. Because the
		/// check is exact, InsufficientMemoryException, which derives from OutOfMemoryException,
		/// counts as catchable. A null e throws NullReferenceException at GetType, so callers must
		/// pass a real exception.
		/// </summary>
		internal static bool IsCatchableExceptionType(Exception e)
		{
			// a 'catchable' exception is defined by what it is not.
			Type type = e.GetType();

			return ((type != StackOverflowType)
					&& (type != OutOfMemoryType)
					&& (type != ThreadAbortType)
					&& (type != NullReferenceType)
				   );
		}

		/// <summary>
		/// Reads the SQLSTATE text from the exception's Data dictionary under a fixed key. If the
		/// entry is missing, or is not a string, the as cast leaves SQLState null and the method
		/// returns "00000". A null exception argument throws NullReferenceException on the Data
		/// access.
		/// </summary>
		internal static string GetSQLState(DbException exception)
		{
			String SQLState = null;
			if (exception.Data != null)
			{
				SQLState = exception.Data["JalroNia.SQLState"] as string;
			}
			if (SQLState == null) 
			{
				SQLState = "00000"; // Default value if no sqlstate was set
			}
			return SQLState;
		}

		/// <summary>
		/// The factory pattern used throughout: build the exception, trace it, and return it
		/// unthrown, so the caller decides where the throw happens.
		/// </summary>
		internal static NotSupportedException NotSupported()
		{
			NotSupportedException exception = new NotSupportedException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// The message is used verbatim, with no String.Format pass, so braces in resString need no
		/// escaping here.
		/// </summary>
		protected static NotSupportedException NotSupported(string resString)
		{
			NotSupportedException exception = new NotSupportedException(resString);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// The message comes from String.Format, so resString must not be null and every
		/// placeholder index must be below args.Length. Otherwise String.Format throws before any
		/// NotSupportedException exists; for example "Option {0}" with args ["X"] yields "Option
		/// X".
		/// </summary>
		protected static NotSupportedException NotSupported(string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			NotSupportedException exception = new NotSupportedException(message);
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static ArgumentException Argument()
		{
			ArgumentException exception = new ArgumentException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		protected static ArgumentException Argument(string resString)
		{
			ArgumentException exception = new ArgumentException(resString);
			CommonTrace.TraceException(exception);
			return exception;
		}
		protected static ArgumentException Argument(string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			ArgumentException exception = new ArgumentException(message);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// Formats a single placeholder with argument and attaches inner as InnerException. Callers
		/// passing a string and an Exception, such as InvalidConnectionOptionValue, bind here
		/// rather than to the params overload, because Exception matches the third parameter
		/// exactly. A null inner is accepted and leaves InnerException unset.
		/// </summary>
		protected static ArgumentException Argument(string resString, object argument, Exception inner)
		{
			string message = String.Format(resString, argument);
			ArgumentException exception = new ArgumentException(message, inner);
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static NullReferenceException NullReference()
		{
			NullReferenceException exception = new NullReferenceException();
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static OverflowException Overflow()
		{
			OverflowException exception = new OverflowException();
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static ArgumentNullException ArgumentNull()
		{
			ArgumentNullException exception = new ArgumentNullException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// The single string sets ParamName only; the message stays the framework default for
		/// ArgumentNullException.
		/// </summary>
		internal static ArgumentNullException ArgumentNull(string parameter)
		{
			ArgumentNullException exception = new ArgumentNullException(parameter);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// The framework constructor takes the parameter name first, then resString as the message.
		/// </summary>
		protected static ArgumentNullException ArgumentNull(string parameter, string resString)
		{
			ArgumentNullException exception = new ArgumentNullException(parameter, resString);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// Formats resString with args and pairs the result with parameter as ParamName;
		/// CollectionNullValue reaches this with two Type arguments.
		/// </summary>
		protected static ArgumentNullException ArgumentNull(string parameter, string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			ArgumentNullException exception = new ArgumentNullException(parameter, message);
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static InvalidCastException InvalidCast()
		{
			InvalidCastException exception = new InvalidCastException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// Used by CollectionInvalidType with three short type names as format arguments.
		/// </summary>
		protected static InvalidCastException InvalidCast(string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			InvalidCastException exception = new InvalidCastException(message);
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static InvalidOperationException InvalidOperation()
		{
			InvalidOperationException exception = new InvalidOperationException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		protected static InvalidOperationException InvalidOperation(string resString)
		{
			InvalidOperationException exception = new InvalidOperationException(resString);
			CommonTrace.TraceException(exception);
			return exception;
		}
		protected static InvalidOperationException InvalidOperation(string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			InvalidOperationException exception = new InvalidOperationException(message);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// Single-argument format plus inner exception, reached by CollectionTimedOut, GssError,
		/// UnableToLoadAssembly, UnableToLoadType and similar callers that pass one value and an
		/// Exception.
		/// </summary>
		protected static InvalidOperationException InvalidOperation(string resString, object argument, Exception inner)
		{
			string message = String.Format(resString, argument);
			InvalidOperationException exception = new InvalidOperationException(message, inner);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// Two-argument format plus inner exception; QueryFailed relies on it to put both the
		/// collection name and inner.Message into the text while keeping inner attached.
		/// </summary>
		protected static InvalidOperationException InvalidOperation(string resString, object argument1, object argument2, Exception inner)
		{
			string message = String.Format(resString, argument1, argument2);
			InvalidOperationException exception = new InvalidOperationException(message, inner);
			CommonTrace.TraceException(exception);
			return exception;
		}

		internal static IndexOutOfRangeException IndexOutOfRange()
		{
			IndexOutOfRangeException exception = new IndexOutOfRangeException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		protected static IndexOutOfRangeException IndexOutOfRange(string resString)
		{
			IndexOutOfRangeException exception = new IndexOutOfRangeException(resString);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// CollectionIndexString and CollectionIndexInt32 pass three or four values here through
		/// the params array.
		/// </summary>
		protected static IndexOutOfRangeException IndexOutOfRange(string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			IndexOutOfRangeException exception = new IndexOutOfRangeException(message);
			CommonTrace.TraceException(exception);
			return exception;
		}

		/// <summary>
		/// Builds an ArgumentOutOfRangeException with neither a parameter name nor a message; the
		/// overloads below carry the parameter name.
		/// </summary>
		[Obsolete("Use other overload with name of parameter", false)]
		internal static ArgumentOutOfRangeException ArgumentOutOfRange()
		{
			ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// The single string becomes ParamName, not the message.
		/// </summary>
		internal static ArgumentOutOfRangeException ArgumentOutOfRange(string parameter)
		{
			ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(parameter);
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// parameter becomes ParamName and the formatted resString becomes the message;
		/// InvalidEnumerationValue reaches this overload.
		/// </summary>
		protected static ArgumentOutOfRangeException ArgumentOutOfRange(string parameter, string resString, params object[] args)
		{
			string message = String.Format(resString, args);
			ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(parameter, message);
			CommonTrace.TraceException(exception);
			return exception;
		}

		protected static NoNullAllowedException NoNullAllowed(string resString)
		{
			NoNullAllowedException exception = new NoNullAllowedException(resString);
			CommonTrace.TraceException(exception);
			return exception;
		}

		/// <summary>
		/// These two feed the BulkCopyAborted factories; the message is used as given, without
		/// String.Format.
		/// </summary>
		protected static OperationCanceledException OperationCancelled(string resString)
		{
			OperationCanceledException exception = new OperationCanceledException(resString);
			CommonTrace.TraceException(exception);
			return exception;
		}

		protected static OperationCanceledException OperationCancelled(string resString, Exception inner)
		{
			OperationCanceledException exception = new OperationCanceledException(resString, inner);
			CommonTrace.TraceException(exception);
			return exception;
		}

		/// <summary>
		/// The keyword fills the resource message's placeholder through the params overload of
		/// Argument.
		/// </summary>
		internal static ArgumentException KeywordNotSupported(string keyword)
		{
			return Argument(CommonStrings.KEYWORD_NOT_SUPPORTED, keyword);
		}

		/// <summary>
		/// value is boxed into the params array and formatted into the message.
		/// </summary>
		internal static ArgumentException InvalidSizeValue(int value)
		{
			return Argument(CommonStrings.INVALID_SIZE_VALUE, value);
		}
		internal static InvalidOperationException ClosedConnectionError()
		{
			return InvalidOperation(CommonStrings.BAD_CONNECTION);
		}
		internal static InvalidOperationException TransactionNotActive()
		{
			return InvalidOperation(CommonStrings.TXN_NOT_ACTIVE);
		}
		internal static InvalidOperationException ReaderOpen()
		{
			return InvalidOperation(CommonStrings.READER_OPEN);
		}
		internal static InvalidOperationException ConnectionRequiredToDeriveParams()
		{
			return InvalidOperation(CommonStrings.CONNECTION_REQUIRED_TO_DERIVE_PARAMS);
		}
		internal static InvalidOperationException TransactionRequired()
		{
			return InvalidOperation(CommonStrings.TRANSACTION_REQURED);
		}
		internal static InvalidOperationException TransactionConnectionMismatch()
		{
			return InvalidOperation(CommonStrings.TRANSACTION_CONNECTION_MISMATCH);
		}
		internal static InvalidOperationException CommandTextNotInitialized()
		{
			return InvalidOperation(CommonStrings.CMDTXT_NOT_INITIALIZED);
		}
		internal static InvalidOperationException ConnectionStringNotInitialized()
		{
			return InvalidOperation(CommonStrings.CONSTR_NOT_INITIALIZED);
		}
		internal static InvalidOperationException NoDtcInstallation(Exception inner)
		{
			return InvalidOperation(CommonStrings.NO_DTC_INSTALLATION, inner);
		}
		internal static InvalidOperationException NoDtcInstallation()
		{
			return InvalidOperation(CommonStrings.NO_DTC_INSTALLATION);
		}
		internal static InvalidOperationException ConnectionPoolTimeout()
		{
			return InvalidOperation(CommonStrings.CONNECTION_POOL_TIMEOUT);
		}
		internal static InvalidOperationException ConnectionAlreadyOpen()
		{
			return InvalidOperation(CommonStrings.CONNECTION_ALREADY_OPEN);
		}
		internal static IndexOutOfRangeException ColumnIndexOutOfRange()
		{
			return IndexOutOfRange(CommonStrings.COLUMN_INDEX_OUT_OF_RANGE);
		}
		[Obsolete("Let the System.Array validate index", false)]
		internal static IndexOutOfRangeException InvalidColumnIndex()
		{
			return IndexOutOfRange(CommonStrings.INVALID_COLUMN_INDEX);
		}
		internal static ArgumentException InvalidParameterDbType()
		{
			return Argument(CommonStrings.INVALID_PARAMETER_DBTYPE);
		}
		/// <summary>
		/// Forwards the collection's runtime type rather than its declared interface, so the
		/// message names the concrete collection class; a null collection throws
		/// NullReferenceException here.
		/// </summary>
		internal static ArgumentNullException ParameterNull(string parameter, IDataParameterCollection collection, Type parameterType)
		{
			return CollectionNullValue(parameter, collection.GetType(), parameterType);
		}
		internal static ArgumentNullException CollectionNullValue(string parameter, Type collection, Type itemType)
		{
			return ArgumentNull(parameter, CommonStrings.COLLECTION_NULL_VALUE, collection, itemType);
		}
		internal static ArgumentException ConnectionStringSyntax(int index)
		{
			return Argument(CommonStrings.CONNECTION_STRING_SYNTAX, index);
		}
		/// <summary>
		/// Delegates with a null inner exception, so both overloads share one message path.
		/// </summary>
		internal static ArgumentException InvalidConnectionOptionValue(string key)
		{
			return InvalidConnectionOptionValue(key, null);
		}
		internal static ArgumentException InvalidMinMaxPoolSizeValues()
		{
			return Argument (CommonStrings.INVALID_MIN_MAX_POOL_SIZE_VALUES);
		}
		internal static ArgumentException InvalidConnectionOptionValue(string key, Exception inner)
		{
			return Argument(CommonStrings.INVALID_CONNECTION_OPTION_VALUE, key, inner);
		}
		/// <summary>
		/// Only ConnectionState.Open selects the open text; Closed, Connecting, Broken or any other
		/// value selects the closed text. Both property and that text are then formatted through
		/// the params overload.
		/// </summary>
		internal static InvalidOperationException OpenConnectionPropertySet(string property, ConnectionState state)
		{
			string resourceString = (ConnectionState.Open == state) ? CommonStrings.CONNECTION_STATE_OPEN : CommonStrings.CONNECTION_STATE_CLOSED;
			return InvalidOperation(CommonStrings.OPEN_CONNECTION_PROPERTY_SET, property, resourceString);
		}
		internal static InvalidOperationException TransactionPresent()
		{
			return InvalidOperation(CommonStrings.TRANSACTION_PRESENT);
		}
		/// <summary>
		/// type.Name serves twice, as ParamName and as the first format argument, with value as the
		/// second. For example, InvalidCommandType((CommandType)99) yields ParamName "CommandType"
		/// and the format arguments "CommandType" and 99.
		/// </summary>
		internal static ArgumentOutOfRangeException InvalidEnumerationValue(Type type, int value)
		{
			return ArgumentOutOfRange(type.Name, CommonStrings.INVALID_ENUMERATION_VALUE, type.Name, value);
		}
		/// <summary>
		/// Each enum wrapper casts to int, so InvalidEnumerationValue reports the raw number, which
		/// need not be a defined member.
		/// </summary>
		internal static ArgumentOutOfRangeException InvalidUpdateRowSource(UpdateRowSource value)
		{
			return InvalidEnumerationValue(typeof(UpdateRowSource), (int)value);
		}
		internal static ArgumentOutOfRangeException InvalidCommandType(CommandType value)
		{
			return InvalidEnumerationValue(typeof(CommandType), (int)value);
		}
		internal static ArgumentOutOfRangeException InvalidParameterDirection(ParameterDirection value)
		{
			return InvalidEnumerationValue(typeof(ParameterDirection), (int)value);
		}
		internal static ArgumentOutOfRangeException InvalidDataRowVersion(DataRowVersion value)
		{
			return InvalidEnumerationValue(typeof(DataRowVersion), (int)value);
		}
		internal static InvalidOperationException DataReaderNoData()
		{
			return InvalidOperation(CommonStrings.DATA_READER_NO_DATA);
		}
		internal static InvalidOperationException DataReaderIsClosed(string method)
		{
			return InvalidOperation(CommonStrings.DATA_READER_IS_CLOSED, method);
		}
		internal static ArgumentException InvalidOffsetValue(int value)
		{
			return Argument (CommonStrings.INVALID_OFFSET_VALUE, value);
		}
		/// <summary>
		/// Reports a failed name lookup by passing the literal "ParameterName" as the property,
		/// together with the collection's runtime type.
		/// </summary>
		internal static IndexOutOfRangeException ParametersSourceIndex(string parameterName, IDataParameterCollection collection, Type parameterType)
		{
			return CollectionIndexString(parameterType, "ParameterName", parameterName, collection.GetType());
		}
		/// <summary>
		/// itemType is passed as a Type object, so String.Format uses its ToString, while
		/// collection contributes only its short Name.
		/// </summary>
		internal static IndexOutOfRangeException CollectionIndexString(Type itemType, string propertyName, string propertyValue, Type collection)
		{
			return IndexOutOfRange(CommonStrings.COLLECTION_INDEX_STRING, itemType, propertyName, propertyValue, collection.Name);
		}
		internal static ArgumentException CollectionRemoveInvalidObject(Type itemType, System.Collections.ICollection collection)
		{
			return Argument(CommonStrings.COLLECTION_REMOVE_INVALID_OBJECT, itemType.Name, collection.GetType().Name);
		}
		/// <summary>
		/// Reads collection.Count when the exception is built, so the message shows the size at
		/// failure. For index 5 in a three-item collection, the arguments are 5, the collection
		/// type name and 3.
		/// </summary>
		internal static IndexOutOfRangeException ParametersMappingIndex(int index, IDataParameterCollection collection)
		{
			return CollectionIndexInt32(index, collection.GetType(), collection.Count);
		}
		internal static IndexOutOfRangeException CollectionIndexInt32(int index, Type collection, int count)
		{
			return IndexOutOfRange(CommonStrings.COLLECTION_INDEX_INT32, index, collection.Name, count);
		}
		internal static ArgumentException ParametersIsParent(Type parameterType, IDataParameterCollection collection)
		{
			return Argument(CommonStrings.COLLECTION_IS_PARENT, parameterType.Name, collection.GetType().Name);
		}
		/// <summary>
		/// Declared to return Exception although the value built is an ArgumentException, so a
		/// caller needing the specific type must cast.
		/// </summary>
		internal static Exception ParametersIsNotParent(Type parameterType, IDataParameterCollection collection)
		{
			return Argument(CommonStrings.COLLECTION_IS_NOT_PARENT, parameterType.Name, collection.GetType().Name);
		}
		internal static Exception InvalidParameterType(IDataParameterCollection collection, Type parameterType, object invalidValue)
		{
			return CollectionInvalidType(collection.GetType(), parameterType, invalidValue);
		}
		/// <summary>
		/// invalidValue must be non-null, since its runtime type name is formatted into the
		/// message; all three arguments are short type names.
		/// </summary>
		internal static InvalidCastException CollectionInvalidType(Type collection, Type itemType, object invalidValue)
		{
			return InvalidCast(CommonStrings.COLLECTION_INVALID_TYPE, collection.Name, itemType.Name, invalidValue.GetType().Name);
		}
		internal static ArgumentException TooManyRestrictions(string collectionName)
		{
			return Argument(CommonStrings.TOO_MANY_RESTRICTIONS, collectionName);
		}
		/// <summary>
		/// The collection name and inner.Message both go into the text, and inner also stays
		/// attached as InnerException.
		/// </summary>
		internal static InvalidOperationException QueryFailed(string collectionName, DbException inner)
		{
			return InvalidOperation(CommonStrings.QUERY_FAILED, collectionName, inner.Message, inner);
		}
		internal static InvalidOperationException CollectionTimedOut(string collectionName, DbException inner)
		{
			return InvalidOperation(CommonStrings.COLLECTION_TIMED_OUT, collectionName, inner);
		}
		internal static ArgumentException UndefinedCollection(string collectionName)
		{
			return Argument(CommonStrings.UNDEFINED_COLLECTION, collectionName);
		}
		internal static ArgumentException UnsupportedVersion(string collectionName)
		{
			return Argument(CommonStrings.UNSUPPORTED_VERSION, collectionName);
		}
		internal static ArgumentException MissingRestrictionDefault()
		{
			return Argument(CommonStrings.MISSING_RESTRICTION_DEFAULT);
		}
		internal static InvalidOperationException NoParallelTransactions()
		{
			return InvalidOperation(CommonStrings.NO_PARALLEL_TRANSACTIONS);
		}
		internal static InvalidOperationException EnlistFailed()
		{
			return InvalidOperation(CommonStrings.ENLIST_FAILED);
		}
		internal static ArgumentException EmptyDatabaseName()
		{
			return Argument(CommonStrings.EMPTY_DATABASE_NAME);
		}
		internal static ArgumentException RequiredRestrictionNotSpecified(string restrictionName)
		{
			return Argument(CommonStrings.REQUIRED_RESTRICTION_NOT_SPECIFIED, restrictionName);
		}
		/// <summary>
		/// Both counts are boxed into the params array, licensed count first and actual count
		/// second.
		/// </summary>
		internal static InvalidOperationException CpuCountViolation(int licensedCpuCount, int actualCpuCount)
		{
			return InvalidOperation(CommonStrings.CPU_COUNT_VIOLATION, licensedCpuCount, actualCpuCount);
		}
		internal static ArgumentException BadFieldOffset()
		{
			return Argument(CommonStrings.BAD_FIELD_OFFSET);
		}
		internal static InvalidOperationException NamedParameterMarkerMismatch(string parameterName)
		{
			return InvalidOperation(CommonStrings.NAMED_PARAMETER_MARKER_MISMATCH, parameterName);
		}
		internal static ArgumentException UnsupportedParameterMode()
		{
			return Argument(CommonStrings.UNSUPPORTED_PARAMETER_MODE);
		}
		/// <summary>
		/// Both overloads share HELPER_NOT_FOUND. This one binds to the two-argument overload with
		/// an inner exception; the next formats the same two values without one.
		/// </summary>
		internal static InvalidOperationException HelperNotFound(string assemblyName, string version, Exception innerException)
		{
			return InvalidOperation(CommonStrings.HELPER_NOT_FOUND, assemblyName, version, innerException);
		}
		internal static InvalidOperationException HelperNotFound(string assemblyName, string version)
		{
			return InvalidOperation(CommonStrings.HELPER_NOT_FOUND, assemblyName, version);
		}
		internal static InvalidOperationException CannotChangeCurrentUser()
		{
			return InvalidOperation(CommonStrings.CANNOT_CHANGE_CURRENTUSER);
		}
		internal static ArgumentException CannotSpecifyOptionAgain(string optionName)
		{
			return Argument(CommonStrings.CANNOT_SPECIFY_OPTION_AGAIN, optionName);
		}
		internal static InvalidOperationException GssError(string message, Exception innerException)
		{
			return InvalidOperation(CommonStrings.GSS_ERROR, message, innerException);
		}
		internal static ArgumentException SupersededOptionsCantCoexist(string supersededOptionName, string optionName)
		{
			return Argument(CommonStrings.SUPERSEDED_OPTIONS_CANT_COEXIST, supersededOptionName, optionName);
		}
		internal static InvalidOperationException PrepareRequiresParamSize()
		{
			return InvalidOperation(CommonStrings.PREPARE_REQUIRES_PARAM_SIZE);
		}
		internal static InvalidOperationException PrepareRequiresParamType()
		{
			return InvalidOperation(CommonStrings.PREPARE_REQUIRES_PARAM_TYPE);
		}
		internal static InvalidOperationException BulkCopyNonUniformColumnMappingCollection()
		{
			return InvalidOperation(CommonStrings.BULK_COPY_NON_UNIFORM_COLUMN_MAPPING_COLLECTION);
		}
		internal static InvalidOperationException BulkCopyUndefinedColumnMapping()
		{
			return InvalidOperation(CommonStrings.BULK_COPY_UNDEFINED_COLUMN_MAPPING);
		}
		internal static InvalidOperationException BulkCopyInProgressChangesProhibited()
		{
			return InvalidOperation(CommonStrings.BULK_COPY_IN_PROGRESS_CHANGES_PROHIBITED);
		}
		internal static InvalidOperationException BulkLoadConflictingTransactionOption()
		{
			return InvalidOperation(CommonStrings.BULK_COPY_CONFLICTING_TRANSACTION_OPTION);
		}
		internal static InvalidOperationException BulkSourceColumnNotFound(string columnName)
		{
			return InvalidOperation(CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND, columnName);
		}
		internal static InvalidOperationException BulkSourceColumnNotFound(string columnName, Exception innerException)
		{
			return InvalidOperation(CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND, columnName, innerException);
		}
		internal static InvalidOperationException BulkCopyConversionFailed(Exception innerException)
		{
			return InvalidOperation(CommonStrings.BULK_COPY_CONVERSION_FAILED, innerException);
		}
		internal static OperationCanceledException BulkCopyAborted()
		{
			return OperationCancelled(CommonStrings.BULK_COPY_ABORTED);
		}
		internal static OperationCanceledException BulkCopyAborted(Exception inner)
		{
			return OperationCancelled(CommonStrings.BULK_COPY_ABORTED, inner);
		}
		internal static InvalidOperationException BulkCopyInvalidDestinationTable(string tableName, Exception innerException)
		{
			return InvalidOperation(CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE, tableName, innerException);
		}
		internal static InvalidOperationException BulkCopyInvalidDestinationTable(string tableName)
		{
			return InvalidOperation(CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE, tableName);
		}
		internal static ArgumentException MutuallyExclusiveOptions(string option1, string option2)
		{
			return Argument(CommonStrings.MUTUALLY_EXCLUSIVE_OPTIONS, option1, option2);
		}
		internal static InvalidOperationException ReaderAlreadyActiveForConnection()
		{
			return InvalidOperation(CommonStrings.READER_ALREADY_ACTIVE_FOR_CONNECTION);
		}
		/// <summary>
		/// FormatException and ArithmeticException are built without a message, then traced and
		/// returned like the others.
		/// </summary>
		internal static FormatException InvalidFormat()
		{
			FormatException exception = new FormatException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		internal static ArithmeticException Arithmetic()
		{
			ArithmeticException exception = new ArithmeticException();
			CommonTrace.TraceException(exception);
			return exception;
		}
		/// <summary>
		/// Unlike its neighbours, this builds the exception directly with the unformatted message,
		/// so no CommonTrace.TraceException call happens.
		/// </summary>
		internal static InvalidOperationException BulkCopyEvalRowLimitExceeded()
		{
			return new InvalidOperationException(CommonStrings.BULK_COPY_ROW_LIMIT_EXCEEDED);
		}
		internal static InvalidOperationException UnableToLoadAssembly(string partialAssemblyName, Exception inner)
		{
			return InvalidOperation(CommonStrings.UNABLE_TO_LOAD_ASSEMBLY, partialAssemblyName, inner);
		}
		internal static InvalidOperationException UnableToLoadType(string typeName, Exception inner)
		{
			return InvalidOperation(CommonStrings.UNABLE_TO_LOAD_TYPE, typeName, inner);
		}
		/// <summary>
		/// Both names are strings, so this goes through the params overload and no inner exception
		/// is attached.
		/// </summary>
		internal static InvalidOperationException UnableToLoadMethod(string typeName, string methodName)
		{
			return InvalidOperation(CommonStrings.UNABLE_TO_LOAD_METHOD, typeName, methodName);
		}
	}
}
