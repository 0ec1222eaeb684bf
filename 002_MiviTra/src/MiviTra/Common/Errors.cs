/*
 * Builds exception objects of the standard framework types for callers to throw. Messages come
 * from the caller, from String.Format with the current culture, or from fixed English text. The
 * assembly and type load helpers keep the failure they wrap as InnerException, so its stack and
 * message stay available.
 */
using System;
using System.Globalization;

namespace MiviTra.Common
{
    /// <summary>
    /// Builds the plain framework exceptions of the entity services (this assembly's own copy of
    /// the common exception messages). Each method returns the exception; callers throw it.
    /// </summary>
    internal class Errors
    {
        internal static InvalidOperationException InvalidOperation(string message)
        {
            return new InvalidOperationException(message);
        }

        internal static InvalidOperationException InvalidOperation(string message, string details, Exception inner)
        {
            // When details is null, the message is used alone. Otherwise the two are joined by one
            // space, so "Failed." and "Retry later." give "Failed. Retry later.". The inner
            // exception is kept either way.
            return new InvalidOperationException(details == null ? message : message + " " + details, inner);
        }

        internal static ArgumentException Argument(string message)
        {
            return new ArgumentException(message);
        }

        internal static ArgumentException FormattedArgument(string format, params object[] args)
        {
            // String.Format throws FormatException if the format names a placeholder index beyond
            // args, so the format and argument count must agree.
            return new ArgumentException(String.Format(CultureInfo.CurrentCulture, format, args));
        }

        internal static NotSupportedException NotSupported(string message)
        {
            return new NotSupportedException(message);
        }

        internal static ArgumentNullException ArgumentNull(string parameter)
        {
            return new ArgumentNullException(parameter);
        }

        internal static ArgumentNullException CreateArgumentNullException(string parameter)
        {
            // Delegates to ArgumentNull, so both names give the same exception with the same
            // ParamName.
            return ArgumentNull(parameter);
        }

        internal static InvalidCastException InvalidConversion()
        {
            return new InvalidCastException();
        }

        internal static InvalidOperationException loadAssemblyException(string assemblyName, Exception inner)
        {
            return new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Unable to load assembly '{0}'.", assemblyName), inner);
        }

        internal static InvalidOperationException loadTypeException(string typeName, Exception inner)
        {
            return new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Unable to load type '{0}'.", typeName), inner);
        }

        internal static InvalidOperationException loadMethodException(string typeName, string methodName)
        {
            // The placeholders are swapped against the argument order. {1} is methodName and {0}
            // is typeName, so the method is named first even though the type is passed first.
            return new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Unable to find method '{1}' of type '{0}'.", typeName, methodName));
        }

        /// <summary>A fragment list holds something that is neither text nor a fragment.</summary>
        internal static InvalidOperationException UnknownFragment()
        {
            return new InvalidOperationException("A SQL fragment of an unknown kind cannot be written.");
        }

        /// <summary>A constant of a primitive kind the SQL generator does not handle.</summary>
        internal static NotSupportedException UnsupportedConstantKind()
        {
            return new NotSupportedException("The primitive type kind of the constant is not supported.");
        }
    }
}
