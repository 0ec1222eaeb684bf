/*
 * Builds the exceptions the data layer raises and holds a few small shared checks. Most factory
 * methods construct an exception, pass it to TraceLog.LogError and return it without throwing. The
 * caller then writes throw with the result, and the error is logged at creation even if the throw
 * is later caught. The named factories further down pick a CommonStrings template and hand it,
 * with their arguments, to the generic New* methods, which run it through string.Format. The other
 * members test for null or DBNull, compare strings, read the ambient transaction and an SQL state,
 * and expose platform flags that the static constructor fills once.
 */
namespace Core.Common {
	using System;
	using System.Data;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Transactions;
	internal class CommonHelper {
		/// <summary>
		/// True when Environment.OSVersion reports the Win32NT platform. The value is fixed for the
		/// process once the static constructor has run.
		/// </summary>
		internal static readonly bool IsWindowsNT;

        /// <summary>
        /// True only on the NT platform with a major version of 5 or higher. The static constructor
        /// shows a worked case.
        /// </summary>
        internal static readonly bool IsWindows2000OrLater;

		internal const string SourceRevision = "$Revision$";

		/// <summary>
		/// Cached Type objects for the four exception types that IsRecoverable treats as
		/// unrecoverable. IsRecoverable compares each of them by exact equality with the runtime
		/// type of the exception it is given.
		/// </summary>
		private static readonly Type stackOverflowType = typeof(StackOverflowException);

		private static readonly Type outOfMemoryType = typeof(OutOfMemoryException);

		private static readonly Type threadAbortType = typeof(ThreadAbortException);

		private static readonly Type nullReferenceType = typeof(NullReferenceException);

		/// <summary>
		/// Maps a Type to a new instance of that exception type with no message, using a chain of
		/// exact equality checks, then logs it and returns it for the caller to throw. The
		/// attribute marks it obsolete with a warning only, so existing calls still compile.
		/// </summary>
		[Obsolete("Use generic methods instead like InvalidOperation or Argument or ...")]
		internal static Exception CreateExceptionForType(Type type) {
			Exception exception = null;
			// The comparisons are exact, so a subclass of a listed type matches none of the
			// branches and falls through to the default at the end.
			if (type == typeof(IndexOutOfRangeException)) {
				exception = new IndexOutOfRangeException();
			} else {
				if (type == typeof(ArgumentOutOfRangeException)) {
					exception = new ArgumentOutOfRangeException();
				} else {
					if (type == typeof(InvalidOperationException)) {
						exception = new InvalidOperationException();
					} else {
						if (type == typeof(InvalidCastException)) {
							exception = new InvalidCastException();
						} else {
							if (type == typeof(ArgumentNullException)) {
								exception = new ArgumentNullException();
							} else {
								if (type == typeof(ArgumentException)) {
									exception = new ArgumentException();
								} else {
									if (type == typeof(NotSupportedException)) {
										exception = new NotSupportedException();
									} else {
										if (type == typeof(NullReferenceException)) {
											exception = new NullReferenceException();
										} else {
											if (type == typeof(OverflowException)) {
												exception = new OverflowException();
											} else {
												// Any type not listed, including a null type, ends
												// here. For example, typeof(FormatException) yields
												// a plain InvalidOperationException.
												exception = new InvalidOperationException();
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Logged at creation, before the caller throws, like the other factories.
			TraceLog.LogError(exception);
			return exception;
		}


		/// <summary>
		/// Returns the ambient System.Transactions transaction, which is null when no ambient
		/// transaction is active.
		/// </summary>
		internal static Transaction GetCurrentTransaction() {
			return Transaction.Current;
		}

		/// <summary>
		/// Only null or zero length count, so a string holding a single space returns false.
		/// </summary>
		internal static bool IsNullOrEmpty(string value) {
			return (value == null) || (value.Length == 0);
		}

		/// <summary>
		/// DBNull.Value is one shared instance, so this object comparison catches every database
		/// null as well as a C# null.
		/// </summary>
		internal static bool IsNullOrDBNull(object value) {
			return (null == value) || (System.DBNull.Value == value);
		}

		/// <summary>
		/// The string != operator compares contents ordinally, so two distinct string objects with
		/// the same text give 0. The result is only ever 0 or 1 and never negative, so it reports
		/// equality but no order: "a" against "b" and "b" against "a" both give 1.
		/// </summary>
		internal static int CompareReferences(string strA, string strB) {
			if (strA != strB) {
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Culture-neutral comparison that ignores case, kana type and character width, so "abc"
		/// and "ABC" compare as 0, as do a full-width letter and its half-width form. The sign
		/// follows CompareInfo.Compare and is negative when strA sorts first.
		/// </summary>
		internal static int CompareStringsInvariant(string strA, string strB) {
			return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(strA, strB, System.Globalization.CompareOptions.IgnoreKanaType | System.Globalization.CompareOptions.IgnoreWidth | System.Globalization.CompareOptions.IgnoreCase);
		}

		/// <summary>
		/// Guard clause. It throws, and traces, an ArgumentNullException that names the parameter
		/// in parameterName.
		/// </summary>
		internal static void ThrowIfNull(object value, string parameterName) {
			if (null == value) {
				throw NewArgumentNullException(parameterName);
			}
		}

		/// <summary>
		/// Exact type match only, so a subclass of one of these four types counts as recoverable.
		/// Throws NullReferenceException if exception is null.
		/// </summary>
		internal static bool IsRecoverable(Exception exception) {
			Type type = exception.GetType();
			return (((((type != stackOverflowType) && (type != outOfMemoryType)) && (type != threadAbortType)) && (type != nullReferenceType)));
		}
		/// <summary>
		/// Reads the SQL state that a provider stored in the exception's Data dictionary under the
		/// key shown, and never returns null. A null exception throws NullReferenceException at the
		/// first access.
		/// </summary>
		internal static string GetSqlState(System.Data.Common.DbException exception) {
			string sqlState = null;
			if (null != exception.Data) {
				// The as cast gives null when the key is missing or its value is not a string, so
				// both cases take the default below.
				sqlState = (exception.Data["JalroNia.SQLState"] as string);
			}
			if (null == sqlState) {
				// Fallback used whenever no string state was found.
				sqlState = "00000";
			}
			return sqlState;
		}


		/// <summary>
		/// Runs once before CommonHelper is first used and fills both readonly platform flags,
		/// which cannot change afterwards.
		/// </summary>
		static CommonHelper() {
			IsWindowsNT = (PlatformID.Win32NT == Environment.OSVersion.Platform);
			// Depends on IsWindowsNT having been assigned on the line above. Win32NT with major
			// version 6 gives true, Win32NT with major version 4 gives false, and any other
			// platform gives false whatever its version.
			IsWindows2000OrLater = (IsWindowsNT && (5 <= Environment.OSVersion.Version.Major));
		}

		/// <summary>
		/// The generic factories start here, and each overload constructs, logs and returns its
		/// exception. Overloads marked protected can be called only from this class or a subclass.
		/// Outside code reaches them through the named factories further down.
		/// </summary>
		internal static NotSupportedException NewNotSupportedException() {
			NotSupportedException exception = new NotSupportedException();
			TraceLog.LogError(exception);
			return exception;
		}

		protected static NotSupportedException NewNotSupportedException(string message) {
			NotSupportedException exception = new NotSupportedException(message);
			TraceLog.LogError(exception);
			return exception;
		}

		protected static NotSupportedException NewNotSupportedException(string format, params object[] args) {
			// string.Format throws FormatException if the template references more arguments than
			// args holds. The same applies to every params overload below.
			NotSupportedException exception = new NotSupportedException(string.Format(format, args));
			TraceLog.LogError(exception);
			return exception;
		}

		internal static ArgumentException NewArgumentException() {
			ArgumentException exception = new ArgumentException();
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// A call with a single string binds here rather than to the params overload, because C#
		/// prefers a method applicable in its normal form. The text is therefore used as given, and
		/// any braces in it are not formatted. BadConnection, InvalidParameterDbType and the other
		/// single-template factories rely on this.
		/// </summary>
		internal static ArgumentException NewArgumentException(string message) {
			ArgumentException exception = new ArgumentException(message);
			TraceLog.LogError(exception);
			return exception;
		}

		protected static ArgumentException NewArgumentException(string format, params object[] args) {
			ArgumentException exception = new ArgumentException(string.Format(format, args));
			TraceLog.LogError(exception);
			return exception;
		}

		protected static ArgumentException NewArgumentException(string format, object arg0, Exception innerException) {
			// arg0 fills the {0} placeholder, and innerException becomes the InnerException so the original
			// failure is kept.
			ArgumentException exception = new ArgumentException(string.Format(format, arg0), innerException);
			TraceLog.LogError(exception);
			return exception;
		}

		internal static NullReferenceException NewNullReferenceException() {
			NullReferenceException exception = new NullReferenceException();
			TraceLog.LogError(exception);
			return exception;
		}

		internal static OverflowException NewOverflowException() {
			OverflowException exception = new OverflowException();
			TraceLog.LogError(exception);
			return exception;
		}

		internal static ArgumentNullException NewArgumentNullException() {
			ArgumentNullException exception = new ArgumentNullException();
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// For ArgumentNullException the single string is the parameter name, not the message,
		/// unlike NewArgumentException(string). The framework builds the message itself.
		/// </summary>
		internal static ArgumentNullException NewArgumentNullException(string parameterName) {
			ArgumentNullException exception = new ArgumentNullException(parameterName);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// parameterName is the parameter name and message the message, matching the argument order of the
		/// ArgumentNullException constructor.
		/// </summary>
		protected static ArgumentNullException NewArgumentNullException(string parameterName, string message) {
			ArgumentNullException exception = new ArgumentNullException(parameterName, message);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// parameterName becomes ParamName and the formatted text becomes the message.
		/// CollectionNullValue reaches this overload with its collection and item types as the
		/// arguments.
		/// </summary>
		protected static ArgumentNullException NewArgumentNullException(string parameterName, string format, params object[] args) {
			string message = string.Format(format, args);
			ArgumentNullException exception = new ArgumentNullException(parameterName, message);
			TraceLog.LogError(exception);
			return exception;
		}

		internal static InvalidCastException NewInvalidCastException() {
			InvalidCastException exception = new InvalidCastException();
			TraceLog.LogError(exception);
			return exception;
		}

		protected static InvalidCastException NewInvalidCastException(string format, params object[] args) {
			InvalidCastException exception = new InvalidCastException(string.Format(format, args));
			TraceLog.LogError(exception);
			return exception;
		}

		internal static InvalidOperationException NewInvalidOperationException() {
			InvalidOperationException exception = new InvalidOperationException();
			TraceLog.LogError(exception);
			return exception;
		}

		protected static InvalidOperationException NewInvalidOperationException(string message) {
			InvalidOperationException exception = new InvalidOperationException(message);
			TraceLog.LogError(exception);
			return exception;
		}

		protected static InvalidOperationException NewInvalidOperationException(string format, params object[] args) {
			InvalidOperationException exception = new InvalidOperationException(string.Format(format, args));
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// A call with a string template, one value and an Exception binds here rather than to the
		/// params overload, since a normal-form match beats an expanded one. That is how GssError,
		/// BulkSourceColumnNotFound and the UnableToLoad factories keep their inner exception.
		/// </summary>
		protected static InvalidOperationException NewInvalidOperationException(string format, object arg0, Exception innerException) {
			InvalidOperationException exception = new InvalidOperationException(string.Format(format, arg0), innerException);
			TraceLog.LogError(exception);
			return exception;
		}
		/// <summary>
		/// Same as the overload above but with two placeholders: arg0 fills {0} and arg1 fills {1}.
		/// QueryFailed, and HelperNotFound when it has an inner exception, land here.
		/// </summary>
		protected static InvalidOperationException NewInvalidOperationException(string format, object arg0, object arg1, Exception innerException) {
			InvalidOperationException exception = new InvalidOperationException(string.Format(format, arg0, arg1), innerException);
			TraceLog.LogError(exception);
			return exception;
		}

		internal static IndexOutOfRangeException NewIndexOutOfRangeException() {
			IndexOutOfRangeException exception = new IndexOutOfRangeException();
			TraceLog.LogError(exception);
			return exception;
		}

		protected static IndexOutOfRangeException NewIndexOutOfRangeException(string message) {
			IndexOutOfRangeException exception = new IndexOutOfRangeException(message);
			TraceLog.LogError(exception);
			return exception;
		}

		protected static IndexOutOfRangeException NewIndexOutOfRangeException(string format, params object[] args) {
			IndexOutOfRangeException exception = new IndexOutOfRangeException(string.Format(format, args));
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// Creates an ArgumentOutOfRangeException with neither a parameter name nor a message. The
		/// false argument of the attribute makes calls a compiler warning, not an error.
		/// </summary>
		[Obsolete("Use other overload with name of parameter", false)]
		internal static ArgumentOutOfRangeException NewArgumentOutOfRangeException() {
			ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException();
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// As with ArgumentNullException, the single string is the parameter name, and the
		/// framework supplies the message.
		/// </summary>
		internal static ArgumentOutOfRangeException NewArgumentOutOfRangeException(string parameterName) {
			ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(parameterName);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// parameterName is the parameter name. The message is formatted from format and args.
		/// </summary>
		protected static ArgumentOutOfRangeException NewArgumentOutOfRangeException(string parameterName, string format, params object[] args) {
			string message = string.Format(format, args);
			ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(parameterName, message);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// NoNullAllowedException is the System.Data type, and the message is used as given.
		/// </summary>
		protected static NoNullAllowedException NewNoNullAllowedException(string message) {
			NoNullAllowedException exception = new NoNullAllowedException(message);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// OperationCanceledException is the type the BulkCopyAborted factories return, both with
		/// and without an inner exception.
		/// </summary>
		protected static OperationCanceledException NewOperationCanceledException(string message) {
			OperationCanceledException exception = new OperationCanceledException(message);
			TraceLog.LogError(exception);
			return exception;
		}

		protected static OperationCanceledException NewOperationCanceledException(string message, Exception innerException) {
			OperationCanceledException exception = new OperationCanceledException(message, innerException);
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// Passing an explicit object array calls the params overload in its normal form, so
		/// keyword fills {0} of the template. Every named factory that builds a new object[]
		/// follows this pattern.
		/// </summary>
		internal static ArgumentException KeywordNotSupported(string keyword) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.KEYWORD_NOT_SUPPORTED), new object[] {
				keyword
			});
		}

		/// <summary>
		/// size is boxed into the array, and string.Format writes it using the current culture.
		/// </summary>
		internal static ArgumentException InvalidSizeValue(int size) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_SIZE_VALUE), new object[] {
				size
			});
		}

		internal static InvalidOperationException BadConnection() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BAD_CONNECTION));
		}

		internal static InvalidOperationException TransactionNotActive() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.TXN_NOT_ACTIVE));
		}

		internal static InvalidOperationException ReaderOpen() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.READER_OPEN));
		}

		internal static InvalidOperationException ConnectionRequiredToDeriveParams() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CONNECTION_REQUIRED_TO_DERIVE_PARAMS));
		}

		internal static InvalidOperationException TransactionRequired() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.TRANSACTION_REQURED));
		}

		internal static InvalidOperationException TransactionConnectionMismatch() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.TRANSACTION_CONNECTION_MISMATCH));
		}

		internal static InvalidOperationException CommandTextNotInitialized() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CMDTXT_NOT_INITIALIZED));
		}

		internal static InvalidOperationException ConnectionStringNotInitialized() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CONSTR_NOT_INITIALIZED));
		}

		/// <summary>
		/// The exception is an element of the format array, so its ToString text goes into {0} of
		/// the message. It is not attached as InnerException, unlike the factories that take an
		/// innerException parameter.
		/// </summary>
		internal static InvalidOperationException NoDtcInstallation(Exception exception) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.NO_DTC_INSTALLATION), new object[] {
				exception
			});
		}

		/// <summary>
		/// Same template with no argument. It binds to the message overload, so any placeholder in
		/// the text stays literal.
		/// </summary>
		internal static InvalidOperationException NoDtcInstallation() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.NO_DTC_INSTALLATION));
		}

		internal static InvalidOperationException ConnectionPoolTimeout() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CONNECTION_POOL_TIMEOUT));
		}

		internal static InvalidOperationException ConnectionAlreadyOpen() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CONNECTION_ALREADY_OPEN));
		}

		internal static IndexOutOfRangeException ColumnIndexOutOfRange() {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.COLUMN_INDEX_OUT_OF_RANGE));
		}

		/// <summary>
		/// Obsolete with a warning only. The INVALID_COLUMN_INDEX template is used unformatted.
		/// </summary>
		[Obsolete("Let the System.Array validate index", false)]
		internal static IndexOutOfRangeException InvalidColumnIndex() {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.INVALID_COLUMN_INDEX));
		}

		internal static ArgumentException InvalidParameterDbType() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_PARAMETER_DBTYPE));
		}

		internal static ArgumentNullException CollectionNullValue(string parameterName, IDataParameterCollection collection, Type itemType) {
			// Only the collection's runtime type goes into the message. Throws
			// NullReferenceException if collection is null.
			return CollectionNullValue(parameterName, collection.GetType(), itemType);
		}

		/// <summary>
		/// parameterName becomes ParamName. Both Type objects are formatted through Type.ToString,
		/// so they appear with their namespaces, not by their short Name as in most other
		/// factories.
		/// </summary>
		internal static ArgumentNullException CollectionNullValue(string parameterName, Type collectionType, Type itemType) {
			return NewArgumentNullException(parameterName, (Caldevan.Data.Common.CommonStrings.COLLECTION_NULL_VALUE), new object[] {
				collectionType,
				itemType
			});
		}

		internal static ArgumentException ConnectionStringSyntax(int index) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.CONNECTION_STRING_SYNTAX), new object[] {
				index
			});
		}

		/// <summary>
		/// Delegates with a null inner exception, so both overloads share one template and one code
		/// path.
		/// </summary>
		internal static ArgumentException InvalidConnectionOptionValue(string optionName) {
			return InvalidConnectionOptionValue(optionName, null);
		}

		internal static ArgumentException InvalidMinMaxPoolSizeValues() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_MIN_MAX_POOL_SIZE_VALUES));
		}

		/// <summary>
		/// Binds to the NewArgumentException overload that takes arg0 and innerException, so
		/// optionName fills {0}. A null innerException leaves InnerException null.
		/// </summary>
		internal static ArgumentException InvalidConnectionOptionValue(string optionName, Exception innerException) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_CONNECTION_OPTION_VALUE), optionName, innerException);
		}

		internal static InvalidOperationException OpenConnectionPropertySet(string propertyName, ConnectionState state) {
			// Exact equality on the ConnectionState flags means only the plain Open value picks
			// the open text. Open combined with Executing has the value 5, not 1, so that
			// combination and every other state, such as Broken, get the closed text.
			string stateText = (state == ConnectionState.Open)? (Caldevan.Data.Common.CommonStrings.CONNECTION_STATE_OPEN) : (Caldevan.Data.Common.CommonStrings.CONNECTION_STATE_CLOSED);
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.OPEN_CONNECTION_PROPERTY_SET), new object[] {
				propertyName,
				stateText
			});
		}

		internal static InvalidOperationException TransactionPresent() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.TRANSACTION_PRESENT));
		}

		/// <summary>
		/// enumType.Name is used twice: as ParamName and as {0} of the message, with the numeric
		/// value in {1}. For CommandType with value 3 this gives ParamName "CommandType" and the
		/// format arguments ("CommandType", 3). A null enumType throws NullReferenceException.
		/// </summary>
		internal static ArgumentOutOfRangeException InvalidEnumerationValue(Type enumType, int value) {
			return NewArgumentOutOfRangeException(enumType.Name, (Caldevan.Data.Common.CommonStrings.INVALID_ENUMERATION_VALUE), new object[] {
				enumType.Name,
				value
			});
		}

		/// <summary>
		/// The typed overloads pass the enum's Type so its name is reported, and cast the value to
		/// int so the message shows its number.
		/// </summary>
		internal static ArgumentOutOfRangeException InvalidEnumerationValue(UpdateRowSource value) {
			return InvalidEnumerationValue(typeof(UpdateRowSource), (int)value);
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(CommandType value) {
			return InvalidEnumerationValue(typeof(CommandType), (int)value);
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(ParameterDirection value) {
			return InvalidEnumerationValue(typeof(ParameterDirection), (int)value);
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(DataRowVersion value) {
			return InvalidEnumerationValue(typeof(DataRowVersion), (int)value);
		}

		internal static InvalidOperationException DataReaderNoData() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.DATA_READER_NO_DATA));
		}

		internal static InvalidOperationException DataReaderIsClosed(string methodName) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.DATA_READER_IS_CLOSED), new object[] {
				methodName
			});
		}

		internal static ArgumentException InvalidOffsetValue(int offset) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_OFFSET_VALUE), new object[] {
				offset
			});
		}

		/// <summary>
		/// The name that was looked up becomes the property value, and the property name is fixed
		/// as "ParameterName". The arguments are therefore reordered into (itemType,
		/// "ParameterName", parameterName, collection type). A null collection throws
		/// NullReferenceException.
		/// </summary>
		internal static IndexOutOfRangeException CollectionIndexString(string parameterName, IDataParameterCollection collection, Type itemType) {
			return CollectionIndexString(itemType, "ParameterName", parameterName, collection.GetType());
		}

		/// <summary>
		/// itemType is formatted through Type.ToString and appears with its namespace, while the
		/// collection type appears by its short Name.
		/// </summary>
		internal static IndexOutOfRangeException CollectionIndexString(Type itemType, string propertyName, string propertyValue, Type collectionType) {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.COLLECTION_INDEX_STRING), new object[] {
				itemType,
				propertyName,
				propertyValue,
				collectionType.Name
			});
		}

		internal static ArgumentException CollectionRemoveInvalidObject(Type itemType, System.Collections.ICollection collection) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.COLLECTION_REMOVE_INVALID_OBJECT), new object[] {
				itemType.Name,
				collection.GetType().Name
			});
		}

		/// <summary>
		/// Reads the current Count so the message can show it. For index 5 on a collection of three
		/// items, the arguments are (5, type name, 3).
		/// </summary>
		internal static IndexOutOfRangeException CollectionIndexInt32(int index, IDataParameterCollection collection) {
			return CollectionIndexInt32(index, collection.GetType(), collection.Count);
		}

		internal static IndexOutOfRangeException CollectionIndexInt32(int index, Type collectionType, int count) {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.COLLECTION_INDEX_INT32), new object[] {
				index,
				collectionType.Name,
				count
			});
		}

		internal static ArgumentException CollectionIsParent(Type itemType, IDataParameterCollection collection) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.COLLECTION_IS_PARENT), new object[] {
				itemType.Name,
				collection.GetType().Name
			});
		}

		/// <summary>
		/// The declared return type is Exception although the object is an ArgumentException, so a
		/// caller must cast to reach ArgumentException members.
		/// </summary>
		internal static Exception CollectionIsNotParent(Type itemType, IDataParameterCollection collection) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.COLLECTION_IS_NOT_PARENT), new object[] {
				itemType.Name,
				collection.GetType().Name
			});
		}

		/// <summary>
		/// Returns Exception while the overload it calls returns InvalidCastException. collection
		/// must not be null, because its runtime type is read.
		/// </summary>
		internal static Exception CollectionInvalidType(IDataParameterCollection collection, Type itemType, object invalidValue) {
			return CollectionInvalidType(collection.GetType(), itemType, invalidValue);
		}

		internal static InvalidCastException CollectionInvalidType(Type collectionType, Type itemType, object invalidValue) {
			// invalidValue must not be null, because its runtime type name is part of the message.
			return NewInvalidCastException((Caldevan.Data.Common.CommonStrings.COLLECTION_INVALID_TYPE), new object[] {
				collectionType.Name,
				itemType.Name,
				invalidValue.GetType().Name
			});
		}

		internal static ArgumentException TooManyRestrictions(string collectionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.TOO_MANY_RESTRICTIONS), new object[] {
				collectionName
			});
		}

		internal static InvalidOperationException QueryFailed(string collectionName, System.Data.Common.DbException innerException) {
			// The server message is copied into the text, and innerException is also kept as the
			// InnerException.
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.QUERY_FAILED), collectionName, innerException.Message, innerException);
		}

		/// <summary>
		/// Binds to the overload with one value and an inner exception, so collectionName fills
		/// {0}. The DbException is attached as InnerException, but its message is not copied into
		/// the text as QueryFailed does.
		/// </summary>
		internal static InvalidOperationException CollectionTimedOut(string collectionName, System.Data.Common.DbException innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.COLLECTION_TIMED_OUT), collectionName, innerException);
		}

		internal static ArgumentException UndefinedCollection(string collectionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.UNDEFINED_COLLECTION), new object[] {
				collectionName
			});
		}

		internal static ArgumentException UnsupportedVersion(string collectionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.UNSUPPORTED_VERSION), new object[] {
				collectionName
			});
		}

		internal static ArgumentException MissingRestrictionDefault() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.MISSING_RESTRICTION_DEFAULT));
		}

		internal static InvalidOperationException NoParallelTransactions() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.NO_PARALLEL_TRANSACTIONS));
		}

		internal static InvalidOperationException EnlistFailed() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.ENLIST_FAILED));
		}

		internal static ArgumentException EmptyDatabaseName() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.EMPTY_DATABASE_NAME));
		}

		internal static ArgumentException RequiredRestrictionNotSpecified(string restrictionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.REQUIRED_RESTRICTION_NOT_SPECIFIED), new object[] {
				restrictionName
			});
		}

		/// <summary>
		/// ba fills {0} and bb fills {1}, in that order.
		/// </summary>
		internal static InvalidOperationException CpuCountViolation(int ba, int bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CPU_COUNT_VIOLATION), new object[] {
				ba,
				bb
			});
		}

		internal static ArgumentException BadFieldOffset() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.BAD_FIELD_OFFSET));
		}

		internal static InvalidOperationException NamedParameterMarkerMismatch(string parameterName) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.NAMED_PARAMETER_MARKER_MISMATCH), new object[] {
				parameterName
			});
		}

		internal static ArgumentException UnsupportedParameterMode() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.UNSUPPORTED_PARAMETER_MODE));
		}

		/// <summary>
		/// The four arguments bind to the overload with two values and an inner exception, so
		/// assemblyName fills {0} and version fills {1}.
		/// </summary>
		internal static InvalidOperationException HelperNotFound(string assemblyName, string version, Exception innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.HELPER_NOT_FOUND), assemblyName, version, innerException);
		}

		/// <summary>
		/// Same template without an inner exception, built through the params overload.
		/// </summary>
		internal static InvalidOperationException HelperNotFound(string assemblyName, string version) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.HELPER_NOT_FOUND), new object[] {
				assemblyName,
				version
			});
		}

		internal static InvalidOperationException CannotChangeCurrentUser() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CANNOT_CHANGE_CURRENTUSER));
		}

		internal static ArgumentException CannotSpecifyOptionAgain(string optionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.CANNOT_SPECIFY_OPTION_AGAIN), new object[] {
				optionName
			});
		}

		/// <summary>
		/// errorMessage fills {0}, and innerException is kept as InnerException.
		/// </summary>
		internal static InvalidOperationException GssError(string errorMessage, Exception innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.GSS_ERROR), errorMessage, innerException);
		}

		internal static ArgumentException SupersededOptionsCantCoexist(string supersededOptionName, string supersedingOptionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.SUPERSEDED_OPTIONS_CANT_COEXIST), new object[] {
				supersededOptionName,
				supersedingOptionName
			});
		}

		internal static InvalidOperationException PrepareRequiresParamSize() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.PREPARE_REQUIRES_PARAM_SIZE));
		}

		internal static InvalidOperationException PrepareRequiresParamType() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.PREPARE_REQUIRES_PARAM_TYPE));
		}

		internal static InvalidOperationException BulkCopyNonUniformColumnMapping() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_NON_UNIFORM_COLUMN_MAPPING_COLLECTION));
		}

		internal static InvalidOperationException BulkCopyUndefinedColumnMapping() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_UNDEFINED_COLUMN_MAPPING));
		}

		internal static InvalidOperationException BulkCopyInProgressChangesProhibited() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_IN_PROGRESS_CHANGES_PROHIBITED));
		}

		internal static InvalidOperationException BulkCopyConflictingTransactionOption() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_CONFLICTING_TRANSACTION_OPTION));
		}

		internal static InvalidOperationException BulkSourceColumnNotFound(string columnName) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND), new object[] {
				columnName
			});
		}

		/// <summary>
		/// columnName fills {0}. The overload above builds the same text without an InnerException.
		/// </summary>
		internal static InvalidOperationException BulkSourceColumnNotFound(string columnName, Exception innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND), columnName, innerException);
		}

		/// <summary>
		/// As in NoDtcInstallation(Exception), the exception is formatted into the message text and
		/// is not attached as InnerException.
		/// </summary>
		internal static InvalidOperationException BulkCopyConversionFailed(Exception exception) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_CONVERSION_FAILED), new object[] {
				exception
			});
		}

		internal static OperationCanceledException BulkCopyAborted() {
			return NewOperationCanceledException((Caldevan.Data.Common.CommonStrings.BULK_COPY_ABORTED));
		}

		/// <summary>
		/// Same message as the parameterless overload, with innerException attached.
		/// </summary>
		internal static OperationCanceledException BulkCopyAborted(Exception innerException) {
			return NewOperationCanceledException((Caldevan.Data.Common.CommonStrings.BULK_COPY_ABORTED), innerException);
		}

		internal static InvalidOperationException BulkCopyInvalidDestinationTable(string tableName, Exception innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE), tableName, innerException);
		}

		internal static InvalidOperationException BulkCopyInvalidDestinationTable(string tableName) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE), new object[] {
				tableName
			});
		}

		internal static ArgumentException MutuallyExclusiveOptions(string firstOptionName, string secondOptionName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.MUTUALLY_EXCLUSIVE_OPTIONS), new object[] {
				firstOptionName,
				secondOptionName
			});
		}

		internal static InvalidOperationException ReaderAlreadyActiveForConnection() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.READER_ALREADY_ACTIVE_FOR_CONNECTION));
		}

		/// <summary>
		/// The parameterless FormatException and ArithmeticException factories follow the same
		/// construct, log and return pattern, with the framework's default messages.
		/// </summary>
		internal static FormatException NewFormatException() {
			FormatException exception = new FormatException();
			TraceLog.LogError(exception);
			return exception;
		}

		internal static ArithmeticException NewArithmeticException() {
			ArithmeticException exception = new ArithmeticException();
			TraceLog.LogError(exception);
			return exception;
		}

		/// <summary>
		/// Constructed directly rather than through NewInvalidOperationException, so no TraceLog
		/// entry is written when it is created.
		/// </summary>
		internal static InvalidOperationException BulkCopyRowLimitExceeded() {
			return new InvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_ROW_LIMIT_EXCEEDED));
		}

		internal static InvalidOperationException UnableToLoadAssembly(string assemblyName, Exception innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.UNABLE_TO_LOAD_ASSEMBLY), assemblyName, innerException);
		}

		internal static InvalidOperationException UnableToLoadType(string typeName, Exception innerException) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.UNABLE_TO_LOAD_TYPE), typeName, innerException);
		}

		internal static InvalidOperationException UnableToLoadMethod(string typeName, string methodName) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.UNABLE_TO_LOAD_METHOD), new object[] {
				typeName,
				methodName
			});
		}

		/// <summary>
		/// Declared as Exception. The object is an InvalidOperationException carrying the
		/// unformatted template.
		/// </summary>
		internal static Exception InvalidMixedCredentialUsage() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.INVALID_MIXED_USAGE_OF_SECURE_AND_CLEAR_CREDENTIAL));
		}

		/// <summary>
		/// authenticationMethod fills {0}, and the declared return type is Exception.
		/// </summary>
		internal static Exception InvalidMixedSecureCredentialAndAuthentication(string authenticationMethod) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.INVALID_MIXED_USAGE_OF_SECURE_CREDENTIAL_AND_AUTHENTICATION_METHOD), new object[] {
				authenticationMethod
			});
		}

		internal static ArgumentException MustBeReadOnly(string propertyName) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.MUST_BE_READ_ONLY), new object[] {
				propertyName
			});
		}

	}

}
