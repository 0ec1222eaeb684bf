namespace Core.Common {
	using System;
	using System.Data;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Transactions;
	/// <summary>
	/// Shared factory for the provider's exceptions. Almost every New... helper passes the
	/// exception to TraceLog.LogError before returning it, so callers write "throw
	/// CommonHelper.X()" and the failure is traced exactly once, at creation.
	/// </summary>
	internal class CommonHelper {
		/// <summary>
		/// Set once in the static constructor from Environment.OSVersion and never changed
		/// afterwards.
		/// </summary>
		internal static readonly bool IsWindowsNT;

        internal static readonly bool IsWindows2000OrLater;

		internal const string SourceRevision = "$Revision$";

		private static readonly Type stackOverflowType = typeof(StackOverflowException);

		private static readonly Type outOfMemoryType = typeof(OutOfMemoryException);

		private static readonly Type threadAbortType = typeof(ThreadAbortException);

		private static readonly Type nullReferenceType = typeof(NullReferenceException);

		[Obsolete("Use generic methods instead like InvalidOperation or Argument or ...")]
		internal static Exception CreateExceptionForType(Type ba) {
			Exception bb = null;
			if (ba == typeof(IndexOutOfRangeException)) {
				bb = new IndexOutOfRangeException();
			} else {
				if (ba == typeof(ArgumentOutOfRangeException)) {
					bb = new ArgumentOutOfRangeException();
				} else {
					if (ba == typeof(InvalidOperationException)) {
						bb = new InvalidOperationException();
					} else {
						if (ba == typeof(InvalidCastException)) {
							bb = new InvalidCastException();
						} else {
							if (ba == typeof(ArgumentNullException)) {
								bb = new ArgumentNullException();
							} else {
								if (ba == typeof(ArgumentException)) {
									bb = new ArgumentException();
								} else {
									if (ba == typeof(NotSupportedException)) {
										bb = new NotSupportedException();
									} else {
										if (ba == typeof(NullReferenceException)) {
											bb = new NullReferenceException();
										} else {
											if (ba == typeof(OverflowException)) {
												bb = new OverflowException();
											} else {
												bb = new InvalidOperationException();
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Traced here, at creation, just like the New... helpers below.
			TraceLog.LogError(bb);
			return bb;
		}


		internal static Transaction GetCurrentTransaction() {
			return Transaction.Current;
		}

		/// <summary>
		/// Same result as string.IsNullOrEmpty: true for null and for a zero-length string.
		/// </summary>
		internal static bool IsNullOrEmpty(string ba) {
			return (ba == null) || (ba.Length == 0);
		}

		/// <summary>
		/// Treats a C# null and DBNull.Value alike, so callers can test for "no value" in one check
		/// whether the value came from a parameter or from a reader.
		/// </summary>
		internal static bool IsNullOrDBNull(object ba) {
			return (null == ba) || (System.DBNull.Value == ba);
		}

		/// <summary>
		/// The string != operator compares by value, not by reference. The result is only 0 (equal)
		/// or 1 (different), so it never gives an order and cannot be used for sorting.
		/// </summary>
		internal static int CompareReferences(string ba, string bb) {
			if (ba != bb) {
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Culture-independent comparison that ignores case, kana type and character width. For
		/// example, a full-width "Ａ" and "a" compare as 0.
		/// </summary>
		internal static int CompareStringsInvariant(string ba, string bb) {
			return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(ba, bb, System.Globalization.CompareOptions.IgnoreKanaType | System.Globalization.CompareOptions.IgnoreWidth | System.Globalization.CompareOptions.IgnoreCase);
		}

		/// <summary>
		/// Guard clause. It throws, and traces, an ArgumentNullException that names the parameter
		/// in bb.
		/// </summary>
		internal static void ThrowIfNull(object ba, string bb) {
			if (null == ba) {
				throw NewArgumentNullException(bb);
			}
		}

		/// <summary>
		/// Exact type match only, so a subclass of one of these four types counts as recoverable.
		/// Throws NullReferenceException if ba is null.
		/// </summary>
		internal static bool IsRecoverable(Exception ba) {
			Type bb = ba.GetType();
			return (((((bb != stackOverflowType) && (bb != outOfMemoryType)) && (bb != threadAbortType)) && (bb != nullReferenceType)));
		}
		/// <summary>
		/// Reads the SQL state that the provider stores in the exception's Data dictionary. If the
		/// entry is missing or is not a string, "00000" is returned, so the result is never null.
		/// </summary>
		internal static string GetSqlState(System.Data.Common.DbException ba) {
			string bb = null;
			if (null != ba.Data) {
				bb = (ba.Data["JalroNia.SQLState"] as string);
			}
			if (null == bb) {
				bb = "00000";
			}
			return bb;
		}


		/// <summary>
		/// Both flags are computed here, so they are fixed for the life of the process.
		/// IsWindows2000OrLater requires the NT platform and a major version of at least 5.
		/// </summary>
		static CommonHelper() {
			IsWindowsNT = (PlatformID.Win32NT == Environment.OSVersion.Platform);
			IsWindows2000OrLater = (IsWindowsNT && (5 <= Environment.OSVersion.Version.Major));
		}

		internal static NotSupportedException NewNotSupportedException() {
			NotSupportedException ba = new NotSupportedException();
			TraceLog.LogError(ba);
			return ba;
		}

		protected static NotSupportedException NewNotSupportedException(string ba) {
			NotSupportedException bb = new NotSupportedException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		protected static NotSupportedException NewNotSupportedException(string ba, params object[] bb) {
			// string.Format throws FormatException if the template references more arguments than
			// bb holds. The same applies to every params overload below.
			NotSupportedException bc = new NotSupportedException(string.Format(ba, bb));
			TraceLog.LogError(bc);
			return bc;
		}

		internal static ArgumentException NewArgumentException() {
			ArgumentException ba = new ArgumentException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static ArgumentException NewArgumentException(string ba) {
			ArgumentException bb = new ArgumentException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		protected static ArgumentException NewArgumentException(string ba, params object[] bb) {
			ArgumentException bc = new ArgumentException(string.Format(ba, bb));
			TraceLog.LogError(bc);
			return bc;
		}

		protected static ArgumentException NewArgumentException(string ba, object bb, Exception bc) {
			// bb fills the {0} placeholder, and bc becomes the InnerException so the original
			// failure is kept.
			ArgumentException bd = new ArgumentException(string.Format(ba, bb), bc);
			TraceLog.LogError(bd);
			return bd;
		}

		internal static NullReferenceException NewNullReferenceException() {
			NullReferenceException ba = new NullReferenceException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static OverflowException NewOverflowException() {
			OverflowException ba = new OverflowException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static ArgumentNullException NewArgumentNullException() {
			ArgumentNullException ba = new ArgumentNullException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static ArgumentNullException NewArgumentNullException(string ba) {
			ArgumentNullException bb = new ArgumentNullException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		/// <summary>
		/// ba is the parameter name and bb the message, matching the argument order of the
		/// ArgumentNullException constructor.
		/// </summary>
		protected static ArgumentNullException NewArgumentNullException(string ba, string bb) {
			ArgumentNullException bc = new ArgumentNullException(ba, bb);
			TraceLog.LogError(bc);
			return bc;
		}

		protected static ArgumentNullException NewArgumentNullException(string ba, string bb, params object[] bc) {
			string bd = string.Format(bb, bc);
			ArgumentNullException be = new ArgumentNullException(ba, bd);
			TraceLog.LogError(be);
			return be;
		}

		internal static InvalidCastException NewInvalidCastException() {
			InvalidCastException ba = new InvalidCastException();
			TraceLog.LogError(ba);
			return ba;
		}

		protected static InvalidCastException NewInvalidCastException(string ba, params object[] bb) {
			InvalidCastException bc = new InvalidCastException(string.Format(ba, bb));
			TraceLog.LogError(bc);
			return bc;
		}

		internal static InvalidOperationException NewInvalidOperationException() {
			InvalidOperationException ba = new InvalidOperationException();
			TraceLog.LogError(ba);
			return ba;
		}

		protected static InvalidOperationException NewInvalidOperationException(string ba) {
			InvalidOperationException bb = new InvalidOperationException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		protected static InvalidOperationException NewInvalidOperationException(string ba, params object[] bb) {
			InvalidOperationException bc = new InvalidOperationException(string.Format(ba, bb));
			TraceLog.LogError(bc);
			return bc;
		}

		protected static InvalidOperationException NewInvalidOperationException(string ba, object bb, Exception bc) {
			InvalidOperationException bd = new InvalidOperationException(string.Format(ba, bb), bc);
			TraceLog.LogError(bd);
			return bd;
		}
		protected static InvalidOperationException NewInvalidOperationException(string ba, object bb, object bc, Exception bd) {
			// Two format arguments plus an inner exception. QueryFailed and HelperNotFound rely on
			// this overload.
			InvalidOperationException be = new InvalidOperationException(string.Format(ba, bb, bc), bd);
			TraceLog.LogError(be);
			return be;
		}

		internal static IndexOutOfRangeException NewIndexOutOfRangeException() {
			IndexOutOfRangeException ba = new IndexOutOfRangeException();
			TraceLog.LogError(ba);
			return ba;
		}

		protected static IndexOutOfRangeException NewIndexOutOfRangeException(string ba) {
			IndexOutOfRangeException bb = new IndexOutOfRangeException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		protected static IndexOutOfRangeException NewIndexOutOfRangeException(string ba, params object[] bb) {
			IndexOutOfRangeException bc = new IndexOutOfRangeException(string.Format(ba, bb));
			TraceLog.LogError(bc);
			return bc;
		}

		[Obsolete("Use other overload with name of parameter", false)]
		internal static ArgumentOutOfRangeException NewArgumentOutOfRangeException() {
			ArgumentOutOfRangeException ba = new ArgumentOutOfRangeException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static ArgumentOutOfRangeException NewArgumentOutOfRangeException(string ba) {
			ArgumentOutOfRangeException bb = new ArgumentOutOfRangeException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		/// <summary>
		/// ba is the parameter name. The message is formatted from bb and bc.
		/// </summary>
		protected static ArgumentOutOfRangeException NewArgumentOutOfRangeException(string ba, string bb, params object[] bc) {
			string bd = string.Format(bb, bc);
			ArgumentOutOfRangeException be = new ArgumentOutOfRangeException(ba, bd);
			TraceLog.LogError(be);
			return be;
		}

		protected static NoNullAllowedException NewNoNullAllowedException(string ba) {
			NoNullAllowedException bb = new NoNullAllowedException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		protected static OperationCanceledException NewOperationCanceledException(string ba) {
			OperationCanceledException bb = new OperationCanceledException(ba);
			TraceLog.LogError(bb);
			return bb;
		}

		protected static OperationCanceledException NewOperationCanceledException(string ba, Exception bb) {
			OperationCanceledException bc = new OperationCanceledException(ba, bb);
			TraceLog.LogError(bc);
			return bc;
		}

		internal static ArgumentException KeywordNotSupported(string ba) {
			// Each helper from here on pairs a fixed CommonStrings template with its arguments, so
			// the wording stays the same wherever the error is raised.
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.KEYWORD_NOT_SUPPORTED), new object[] {
				ba
			});
		}

		internal static ArgumentException InvalidSizeValue(int ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_SIZE_VALUE), new object[] {
				ba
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

		internal static InvalidOperationException NoDtcInstallation(Exception ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.NO_DTC_INSTALLATION), new object[] {
				ba
			});
		}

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

		[Obsolete("Let the System.Array validate index", false)]
		internal static IndexOutOfRangeException InvalidColumnIndex() {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.INVALID_COLUMN_INDEX));
		}

		internal static ArgumentException InvalidParameterDbType() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_PARAMETER_DBTYPE));
		}

		internal static ArgumentNullException CollectionNullValue(string ba, IDataParameterCollection bb, Type bc) {
			// Only the collection's runtime type goes into the message. Throws
			// NullReferenceException if bb is null.
			return CollectionNullValue(ba, bb.GetType(), bc);
		}

		internal static ArgumentNullException CollectionNullValue(string ba, Type bb, Type bc) {
			return NewArgumentNullException(ba, (Caldevan.Data.Common.CommonStrings.COLLECTION_NULL_VALUE), new object[] {
				bb,
				bc
			});
		}

		internal static ArgumentException ConnectionStringSyntax(int ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.CONNECTION_STRING_SYNTAX), new object[] {
				ba
			});
		}

		internal static ArgumentException InvalidConnectionOptionValue(string ba) {
			// Delegates with no inner exception.
			return InvalidConnectionOptionValue(ba, null);
		}

		internal static ArgumentException InvalidMinMaxPoolSizeValues() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_MIN_MAX_POOL_SIZE_VALUES));
		}

		internal static ArgumentException InvalidConnectionOptionValue(string ba, Exception bb) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_CONNECTION_OPTION_VALUE), ba, bb);
		}

		internal static InvalidOperationException OpenConnectionPropertySet(string ba, ConnectionState bb) {
			// The state is shown as one of two fixed words. Any state other than Open, for example
			// Connecting, is reported as closed.
			string bc = (bb == ConnectionState.Open)? (Caldevan.Data.Common.CommonStrings.CONNECTION_STATE_OPEN) : (Caldevan.Data.Common.CommonStrings.CONNECTION_STATE_CLOSED);
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.OPEN_CONNECTION_PROPERTY_SET), new object[] {
				ba,
				bc
			});
		}

		internal static InvalidOperationException TransactionPresent() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.TRANSACTION_PRESENT));
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(Type ba, int bb) {
			// The enum's type name serves as the parameter name and also fills the first
			// placeholder. The raw integer value fills the second.
			return NewArgumentOutOfRangeException(ba.Name, (Caldevan.Data.Common.CommonStrings.INVALID_ENUMERATION_VALUE), new object[] {
				ba.Name,
				bb
			});
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(UpdateRowSource ba) {
			return InvalidEnumerationValue(typeof(UpdateRowSource), (int)ba);
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(CommandType ba) {
			return InvalidEnumerationValue(typeof(CommandType), (int)ba);
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(ParameterDirection ba) {
			return InvalidEnumerationValue(typeof(ParameterDirection), (int)ba);
		}

		internal static ArgumentOutOfRangeException InvalidEnumerationValue(DataRowVersion ba) {
			return InvalidEnumerationValue(typeof(DataRowVersion), (int)ba);
		}

		internal static InvalidOperationException DataReaderNoData() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.DATA_READER_NO_DATA));
		}

		internal static InvalidOperationException DataReaderIsClosed(string ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.DATA_READER_IS_CLOSED), new object[] {
				ba
			});
		}

		internal static ArgumentException InvalidOffsetValue(int ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.INVALID_OFFSET_VALUE), new object[] {
				ba
			});
		}

		internal static IndexOutOfRangeException CollectionIndexString(string ba, IDataParameterCollection bb, Type bc) {
			// The argument order is rearranged to (item type, "ParameterName", requested name,
			// collection type), which matches the template's placeholders.
			return CollectionIndexString(bc, "ParameterName", ba, bb.GetType());
		}

		internal static IndexOutOfRangeException CollectionIndexString(Type ba, string bb, string bc, Type bd) {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.COLLECTION_INDEX_STRING), new object[] {
				ba,
				bb,
				bc,
				bd.Name
			});
		}

		internal static ArgumentException CollectionRemoveInvalidObject(Type ba, System.Collections.ICollection bb) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.COLLECTION_REMOVE_INVALID_OBJECT), new object[] {
				ba.Name,
				bb.GetType().Name
			});
		}

		internal static IndexOutOfRangeException CollectionIndexInt32(int ba, IDataParameterCollection bb) {
			// The collection's current Count goes into the message so the valid range can be read
			// from the error.
			return CollectionIndexInt32(ba, bb.GetType(), bb.Count);
		}

		internal static IndexOutOfRangeException CollectionIndexInt32(int ba, Type bb, int bc) {
			return NewIndexOutOfRangeException((Caldevan.Data.Common.CommonStrings.COLLECTION_INDEX_INT32), new object[] {
				ba,
				bb.Name,
				bc
			});
		}

		internal static ArgumentException CollectionIsParent(Type ba, IDataParameterCollection bb) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.COLLECTION_IS_PARENT), new object[] {
				ba.Name,
				bb.GetType().Name
			});
		}

		internal static Exception CollectionIsNotParent(Type ba, IDataParameterCollection bb) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.COLLECTION_IS_NOT_PARENT), new object[] {
				ba.Name,
				bb.GetType().Name
			});
		}

		internal static Exception CollectionInvalidType(IDataParameterCollection ba, Type bb, object bc) {
			return CollectionInvalidType(ba.GetType(), bb, bc);
		}

		internal static InvalidCastException CollectionInvalidType(Type ba, Type bb, object bc) {
			// bc must not be null, because its runtime type name is part of the message.
			return NewInvalidCastException((Caldevan.Data.Common.CommonStrings.COLLECTION_INVALID_TYPE), new object[] {
				ba.Name,
				bb.Name,
				bc.GetType().Name
			});
		}

		internal static ArgumentException TooManyRestrictions(string ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.TOO_MANY_RESTRICTIONS), new object[] {
				ba
			});
		}

		internal static InvalidOperationException QueryFailed(string ba, System.Data.Common.DbException bb) {
			// The server message is copied into the text, and bb is also kept as the
			// InnerException.
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.QUERY_FAILED), ba, bb.Message, bb);
		}

		internal static InvalidOperationException CollectionTimedOut(string ba, System.Data.Common.DbException bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.COLLECTION_TIMED_OUT), ba, bb);
		}

		internal static ArgumentException UndefinedCollection(string ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.UNDEFINED_COLLECTION), new object[] {
				ba
			});
		}

		internal static ArgumentException UnsupportedVersion(string ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.UNSUPPORTED_VERSION), new object[] {
				ba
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

		internal static ArgumentException RequiredRestrictionNotSpecified(string ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.REQUIRED_RESTRICTION_NOT_SPECIFIED), new object[] {
				ba
			});
		}

		internal static InvalidOperationException CpuCountViolation(int ba, int bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CPU_COUNT_VIOLATION), new object[] {
				ba,
				bb
			});
		}

		internal static ArgumentException BadFieldOffset() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.BAD_FIELD_OFFSET));
		}

		internal static InvalidOperationException NamedParameterMarkerMismatch(string ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.NAMED_PARAMETER_MARKER_MISMATCH), new object[] {
				ba
			});
		}

		internal static ArgumentException UnsupportedParameterMode() {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.UNSUPPORTED_PARAMETER_MODE));
		}

		internal static InvalidOperationException HelperNotFound(string ba, string bb, Exception bc) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.HELPER_NOT_FOUND), ba, bb, bc);
		}

		internal static InvalidOperationException HelperNotFound(string ba, string bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.HELPER_NOT_FOUND), new object[] {
				ba,
				bb
			});
		}

		internal static InvalidOperationException CannotChangeCurrentUser() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.CANNOT_CHANGE_CURRENTUSER));
		}

		internal static ArgumentException CannotSpecifyOptionAgain(string ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.CANNOT_SPECIFY_OPTION_AGAIN), new object[] {
				ba
			});
		}

		internal static InvalidOperationException GssError(string ba, Exception bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.GSS_ERROR), ba, bb);
		}

		internal static ArgumentException SupersededOptionsCantCoexist(string ba, string bb) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.SUPERSEDED_OPTIONS_CANT_COEXIST), new object[] {
				ba,
				bb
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

		internal static InvalidOperationException BulkSourceColumnNotFound(string ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND), new object[] {
				ba
			});
		}

		internal static InvalidOperationException BulkSourceColumnNotFound(string ba, Exception bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_SOURCE_COLUMN_NOT_FOUND), ba, bb);
		}

		internal static InvalidOperationException BulkCopyConversionFailed(Exception ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_CONVERSION_FAILED), new object[] {
				ba
			});
		}

		internal static OperationCanceledException BulkCopyAborted() {
			return NewOperationCanceledException((Caldevan.Data.Common.CommonStrings.BULK_COPY_ABORTED));
		}

		internal static OperationCanceledException BulkCopyAborted(Exception ba) {
			return NewOperationCanceledException((Caldevan.Data.Common.CommonStrings.BULK_COPY_ABORTED), ba);
		}

		internal static InvalidOperationException BulkCopyInvalidDestinationTable(string ba, Exception bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE), ba, bb);
		}

		internal static InvalidOperationException BulkCopyInvalidDestinationTable(string ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_INVALID_DESTINATION_TABLE), new object[] {
				ba
			});
		}

		internal static ArgumentException MutuallyExclusiveOptions(string ba, string bb) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.MUTUALLY_EXCLUSIVE_OPTIONS), new object[] {
				ba,
				bb
			});
		}

		internal static InvalidOperationException ReaderAlreadyActiveForConnection() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.READER_ALREADY_ACTIVE_FOR_CONNECTION));
		}

		internal static FormatException NewFormatException() {
			FormatException ba = new FormatException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static ArithmeticException NewArithmeticException() {
			ArithmeticException ba = new ArithmeticException();
			TraceLog.LogError(ba);
			return ba;
		}

		internal static InvalidOperationException BulkCopyRowLimitExceeded() {
			// This helper builds the exception directly rather than through
			// NewInvalidOperationException, so it is not passed to TraceLog.
			return new InvalidOperationException((Caldevan.Data.Common.CommonStrings.BULK_COPY_ROW_LIMIT_EXCEEDED));
		}

		internal static InvalidOperationException UnableToLoadAssembly(string ba, Exception bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.UNABLE_TO_LOAD_ASSEMBLY), ba, bb);
		}

		internal static InvalidOperationException UnableToLoadType(string ba, Exception bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.UNABLE_TO_LOAD_TYPE), ba, bb);
		}

		internal static InvalidOperationException UnableToLoadMethod(string ba, string bb) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.UNABLE_TO_LOAD_METHOD), new object[] {
				ba,
				bb
			});
		}

		internal static Exception InvalidMixedCredentialUsage() {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.INVALID_MIXED_USAGE_OF_SECURE_AND_CLEAR_CREDENTIAL));
		}

		internal static Exception InvalidMixedSecureCredentialAndAuthentication(string ba) {
			return NewInvalidOperationException((Caldevan.Data.Common.CommonStrings.INVALID_MIXED_USAGE_OF_SECURE_CREDENTIAL_AND_AUTHENTICATION_METHOD), new object[] {
				ba
			});
		}

		internal static ArgumentException MustBeReadOnly(string ba) {
			return NewArgumentException((Caldevan.Data.Common.CommonStrings.MUST_BE_READ_ONLY), new object[] {
				ba
			});
		}

	}

}
