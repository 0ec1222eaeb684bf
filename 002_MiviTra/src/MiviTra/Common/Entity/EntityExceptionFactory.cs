/*
 * Builds provider exceptions and returns them without throwing, so the caller writes the throw.
 * Five base creators make ProviderIncompatible, InvalidOperation, Argument, NotSupported and
 * Metadata exceptions, either with a constructor or with an Errors helper. Each base creator
 * passes the new exception to LabLogBridge.LogException when
 * CommonSettings.EnableLoggingApplicationBlock is on, and some also call Tracer.LogError. Most
 * other methods fill a CommonEntityStrings template with String.Format and delegate to one of the
 * base creators, so they inherit its logging. CreateOptionIncompatibleException and
 * CreateReauthenticationException instead call Errors directly and skip the logging done here.
 */
using System;
using System.Data;
using System.Data.Metadata.Edm;
using Caldevan.Data.Common.Entity;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// Static functions that generate common exceptions.
    /// </summary>
    internal class EntityExceptionFactory : Errors
    {
        /// <summary>
        /// Built with a plain constructor. It is always written to Tracer.LogError, and is also
        /// written to the logging bridge when that setting is enabled.
        /// </summary>
        internal static ProviderIncompatibleException CreateProviderIncompatibleException(string message)
        {
            ProviderIncompatibleException exception = new ProviderIncompatibleException(message);
            Tracer.LogError(exception);
            if (CommonSettings.EnableLoggingApplicationBlock)
            {
                LabLogBridge.LogException(exception);
            }
            return exception;
        }

        /// <summary>
        /// Built by Errors.InvalidOperation. Unlike the ProviderIncompatible, NotSupported and
        /// Metadata creators, it makes no Tracer.LogError call, so only the optional bridge logging
        /// applies.
        /// </summary>
        internal static InvalidOperationException CreateInvalidOperationException(string message)
        {
            InvalidOperationException exception = Errors.InvalidOperation(message);
            if (CommonSettings.EnableLoggingApplicationBlock)
            {
                LabLogBridge.LogException(exception);
            }
            return exception;
        }
        /// <summary>
        /// Like the InvalidOperation creator, it has no Tracer.LogError call and is logged only
        /// through the bridge when the setting is on.
        /// </summary>
        internal static ArgumentException CreateArgumentException(string message)
        {
            ArgumentException exception = Errors.Argument(message);
            if (CommonSettings.EnableLoggingApplicationBlock)
            {
                LabLogBridge.LogException(exception);
            }
            return exception;
        }
        /// <summary>
        /// Logged to Tracer and, when enabled, to the bridge. Every unsupported-type,
        /// unsupported-expression and operator message in this class ends up here.
        /// </summary>
        internal static NotSupportedException CreateNotSupportedException(string message)
        {
            NotSupportedException exception = Errors.NotSupported(message);
            Tracer.LogError(exception);
            if (CommonSettings.EnableLoggingApplicationBlock)
            {
                LabLogBridge.LogException(exception);
            }
            return exception;
        }
        /// <summary>
        /// Built with a plain constructor and logged through both Tracer and, when enabled, the
        /// bridge.
        /// </summary>
        internal static MetadataException CreateMetadataException(string message)
        {
            MetadataException exception = new MetadataException(message);
            Tracer.LogError(exception);
            if (CommonSettings.EnableLoggingApplicationBlock)
            {
                LabLogBridge.LogException(exception);
            }
            return exception;
        }

        #region FromSqlGenerator
        internal static ArgumentException CreateStoreVersionArgumentException()
        {
            // The message is used unformatted, so no argument is substituted into it.
            return EntityExceptionFactory.CreateArgumentException(CommonEntityStrings.COULD_NOT_DETERMINE_STORE_VERSION);
        }

        internal static ProviderIncompatibleException CreateNullInformationTypeException(string informationType)
        {
            // The informationType text fills the single placeholder of NULL_INFORMATION_TYPE.
            return EntityExceptionFactory.CreateProviderIncompatibleException(String.Format(CommonEntityStrings.NULL_INFORMATION_TYPE, informationType));
        }

        internal static NotSupportedException CreateUnsupportedStoreTypeException( string versionString )
        {
			return EntityExceptionFactory.CreateNotSupportedException(String.Format(CommonEntityStrings.UNSUPPORTED_STORE_TYPE, versionString));
        }

        internal static NotSupportedException CreateUnsupportedEdmTypeException(TypeUsage typeUsage)
        {
            // Builds the detail text as the type's ToString, then " : ", then one "Name = Value;"
            // pair for each facet. For example, MaxLength 50 and Nullable true give "T : MaxLength
            // = 50;Nullable = True;", where T is the type text. A type with no facets gives just
            // "T : ".
            String errorValue = typeUsage.ToString() + " : ";
            foreach (Facet facet in typeUsage.Facets)
            {
                errorValue += facet.Name + " = " + facet.Value + ";";
            }
            return EntityExceptionFactory.CreateNotSupportedException(String.Format(CommonEntityStrings.UNSUPPORTED_EDM_TYPE, errorValue));
        }

        internal static NotSupportedException CreateStoreTypeNotFoundException(TypeUsage typeUsage, PrimitiveTypeKind modelTypeKind)
        {
            // Both the type usage and the primitive kind are rendered with ToString into the
            // template's two placeholders, in that order.
            return EntityExceptionFactory.CreateNotSupportedException(String.Format(CommonEntityStrings.STORE_TYPE_NOT_FOUND, typeUsage.ToString(), modelTypeKind.ToString()));
        }
        #endregion

        #region TokenPasting
        internal static ArgumentException CreateWrongManifestTypeException(Type manifestType)
        {
            // manifestType is dereferenced for ToString, so a null argument raises
            // NullReferenceException here before any exception object is built.
            return EntityExceptionFactory.CreateArgumentException(String.Format(CommonEntityStrings.WRONG_MANIFEST_TYPE, manifestType.ToString()));
        }

        internal static InvalidOperationException CreateParametersNotPermittedException()
        {
            return EntityExceptionFactory.CreateInvalidOperationException(CommonEntityStrings.PARAMETERS_NOT_PERMITTED);
        }

        internal static ArgumentException CreateWrongConnectionTypeException( Type t )
        {
            // The connection type's ToString fills the template. A null t fails before the factory
            // is reached.
            return EntityExceptionFactory.CreateArgumentException(String.Format(CommonEntityStrings.WRONG_CONNECTION_TYPE, t.ToString()));
        }
        #endregion

        #region CqlVisitor
        internal static InvalidOperationException CreateUnknownPrimitiveTypeException(PrimitiveTypeKind typeKind)
        {
            // The enum value's name, from ToString, is what appears in the message.
            return EntityExceptionFactory.CreateInvalidOperationException(String.Format(CommonEntityStrings.UNKNOWN_PRIMITIVE_TYPE_KIND, typeKind.ToString()));
        }

        internal static NotSupportedException CreateUnsupportedExpressionException(string expressionType)
        {
            // The caller supplies the expression type text. The visitor's fallback, for example,
            // passes the full CLR type name.
            return EntityExceptionFactory.CreateNotSupportedException(String.Format(CommonEntityStrings.UNSUPPORTED_EXPRESSION_TYPE, expressionType));
        }
        #endregion

        internal static InvalidOperationException CreateUnableToUpdateEntitySetException( string message, string databaseOperation, string tableName )
        {
            // The arguments fill the placeholders in the order message, databaseOperation,
            // tableName, so the template must expect them in that order.
            return EntityExceptionFactory.CreateInvalidOperationException(
                String.Format(CommonEntityStrings.UNABLE_TO_UPDATE_ENTITY_SET, message, databaseOperation, tableName));
        }

        internal static NotSupportedException CreateImproperVariableReferenceException()
        {
            // A fixed message with no arguments, routed through the NotSupported creator.
            return EntityExceptionFactory.CreateNotSupportedException(CommonEntityStrings.IMPROPER_USE_OF_VARIABLE_REFERENCES);
        }
        internal static NotSupportedException CreateOperatorNotSupportedException(string p)
        {
            // p fills the template's single placeholder.
            return EntityExceptionFactory.CreateNotSupportedException(String.Format(CommonEntityStrings.OPERATOR_NOT_SUPPORTED, p));
        }

        internal static MetadataException CreateNiladicArgumentsException()
        {
            // The only Metadata exception made in this class, logged as described for the base
            // Metadata creator.
            return EntityExceptionFactory.CreateMetadataException(CommonEntityStrings.NILADIC_FUNCTIONS_CANNOT_HAVE_ARGUMENTS);
        }

        internal static ArgumentException CreateOptionIncompatibleException( string optionName, string matchType )
        {
            // Goes straight to Errors.FormattedArgument with both values in an object array. It
            // bypasses CreateArgumentException, so no bridge logging happens here.
            return Errors.FormattedArgument(
                CommonEntityStrings.OPTION_VALUE_INCOMPATIBLE_WITH_ENTITIES, new object[] { optionName, matchType });
        }

        internal static InvalidOperationException CreateEdmFunctionMismatchException(string name)
        {
            return EntityExceptionFactory.CreateInvalidOperationException(String.Format(CommonEntityStrings.EDMFUNCTION_PARAMETER_MISMATCH, name));
        }

        internal static InvalidOperationException CreateReauthenticationException(Exception originalError)
        {
            // originalError is passed to Errors.InvalidOperation together with a null middle
            // argument. No Tracer or bridge logging is done by this class for this path.
            return Errors.InvalidOperation(CommonEntityStrings.REAUTHENTICATION_FAILED_USER_RESET, null, originalError);
        }
    }
}
