/*
 * Builds the exceptions raised by the data layer's bulk copy, bulk CSV and provider-lookup code.
 * Each method formats a message from DataCommonStrings with the caller's values and returns the
 * exception for the caller to throw, since none of them throws it. The first eight log the
 * exception through CommonTrace.TraceException before returning it. The rest, except
 * InvalidCharacterSetName, hand off to the inherited CEM.Argument or InvalidOperation helpers.
 */
using System;
using MiviTra.Common;

namespace Caldevan.Data.Common
{
    /// <summary>
    /// Holds only static factories and adds no state to CEM. The unqualified InvalidOperation calls
    /// below resolve to the inherited helper.
    /// </summary>
    internal class DCEM : CEM
    {
        #region Exceptions

        internal static InvalidOperationException UnableToLocateBulkCopyClass(string triedTypeName)
        {
            // The resource text takes the type name as its one placeholder. string.Format throws
            // FormatException if the text refers to an index beyond the supplied arguments, so the
            // text and the argument count must match.
            InvalidOperationException e = new InvalidOperationException(string.Format(DataCommonStrings.UNABLE_TO_LOCATE_BULKCOPY_CLASS, triedTypeName));
            // Tracing happens when the exception is created, so an exception that is built but
            // never thrown is still logged, and building one twice logs it twice.
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException UnableToLocateBulkCopyOptionsEnum(string triedTypeName)
        {
            InvalidOperationException e = new InvalidOperationException(string.Format(DataCommonStrings.UNABLE_TO_LOCATE_BULKCOPYOPTIONS_ENUM, triedTypeName));
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException UnableToLocateTransactionClass(string triedTypeName)
        {
            InvalidOperationException e = new InvalidOperationException(string.Format(DataCommonStrings.UNABLE_TO_LOCATE_TRANSACTION_CLASS, triedTypeName));
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException UnableToLocateEventArgsClass(string triedTypeName1, string triedTypeName2)
        {
            // The two tried type names fill {0} and {1}, in that order.
            InvalidOperationException e = new InvalidOperationException(string.Format(
                DataCommonStrings.UNABLE_TO_LOCATE_EVENTARGS_CLASS, triedTypeName1, triedTypeName2));
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException UnableToLocateEventHandlerDelegate(string prefix, string triedTypeName1, string triedTypeName2)
        {
            // Argument order matters: prefix fills {0}, then the two tried names fill {1} and {2}.
            InvalidOperationException e = new InvalidOperationException(string.Format(
                DataCommonStrings.UNABLE_TO_LOCATE_EVENTHANDLER_DELEGATE, prefix, triedTypeName1, triedTypeName2));
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException MethodNotSupported(string type, string method)
        {
            InvalidOperationException e = new InvalidOperationException(string.Format(
                DataCommonStrings.METHOD_NOT_SUPPORTED, type, method));
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException BulkCsvConfigFileAlreadyExists(string fileName)
        {
            InvalidOperationException e = new InvalidOperationException(string.Format(
                DataCommonStrings.BULK_CSV_CONFIG_FILE_ALREADY_EXISTS, fileName));
            CommonTrace.TraceException(e);
            return e;
        }

        internal static InvalidOperationException BulkCsvFileAlreadyExists(string fileName)
        {
            InvalidOperationException e = new InvalidOperationException(string.Format(
                DataCommonStrings.BULK_CSV_FILE_ALREADY_EXISTS, fileName));
            CommonTrace.TraceException(e);
            return e;
        }

        /// <summary>
        /// The row and column ordinals go straight to CEM.Argument as format values; for example,
        /// row 3 and column 5 fill {0} and {1}.
        /// </summary>
        internal static ArgumentException BulkCsvSyntaxErrorAtColumnEnd(int rowOrdinal, int columnOrdinal)
        {
            return CEM.Argument(DataCommonStrings.BULK_CSV_SYNTAX_ERROR_AT_COLUMN_END, rowOrdinal, columnOrdinal);
        }

        internal static ArgumentException BulkCsvSyntaxErrorAtRowEnd(int rowOrdinal)
        {
            return CEM.Argument(DataCommonStrings.BULK_CSV_SYNTAX_ERROR_AT_ROW_END, rowOrdinal);
        }

        internal static ArgumentException BulkCsvSyntaxErrorAtCommentEnd(int rowOrdinal)
        {
            return CEM.Argument(DataCommonStrings.BULK_CSV_SYNTAX_ERROR_AT_COMMENT_END, rowOrdinal);
        }

        internal static ArgumentException BulkCsvUnexpectedEndOfFile(int rowOrdinal, int columnOrdinal)
        {
            return CEM.Argument(DataCommonStrings.BULK_CSV_UNEXPECTED_END_OF_FILE, rowOrdinal, columnOrdinal);
        }

        /// <summary>
        /// The values are passed as row, expected count, then actual count, so swapping the last
        /// two would invert the message.
        /// </summary>
        internal static ArgumentException BulkCsvUnexpectedColumnCount(int rowOrdinal, int expectedColumnCount, int ActualColumnCount)
        {
            return CEM.Argument(DataCommonStrings.BULK_CSV_UNEXPECTED_COLUMN_COUNT, rowOrdinal, expectedColumnCount, ActualColumnCount);
        }

        /// <summary>
        /// Unlike the file-exists factories above, this one and the next leave formatting and any
        /// tracing to the InvalidOperation helper instead of calling CommonTrace here.
        /// </summary>
        internal static InvalidOperationException BulkCsvFileDoesNotExist(string fileName)
        {
            return InvalidOperation(DataCommonStrings.BULK_CSV_FILE_DOES_NOT_EXIST, fileName);
        }

        internal static InvalidOperationException BulkCsvConfigFileDoesNotExist(string fileName)
        {
            return InvalidOperation(DataCommonStrings.BULK_CSV_CONFIG_FILE_DOES_NOT_EXIST, fileName);
        }

        /// <summary>
        /// Wraps the failure from the character set lookup as the inner exception, with no
        /// DataCommonStrings text formatted and no tracing done here.
        /// </summary>
        internal static ArgumentOutOfRangeException InvalidCharacterSetName(Exception innerException)
        {
            return new ArgumentOutOfRangeException("CsvCharacterSetName", innerException);
        }

        /// <summary>
        /// Passes no values, so the resource text should carry no placeholders.
        /// </summary>
        internal static InvalidOperationException NonJalroNiaProvidersNotSupported()
        {
            return InvalidOperation(DataCommonStrings.BULK_NON_JALRONIA_PROVIDERS_NOT_SUPPORTED);
        }

        #endregion Exceptions
    }
}
