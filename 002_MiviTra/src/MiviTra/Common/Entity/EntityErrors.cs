/*
 * Gives the provider's argument and operation errors one name each and leaves building them to
 * EntityExceptionFactory. Every method returns the exception instead of throwing it, so the throw
 * stays visible at the call site.
 */
using System;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// The provider-specific errors, built through EntityExceptionFactory.
    /// </summary>
    internal static class EntityErrors
    {
        internal static ArgumentException WrongManifestType(Type manifestType)
        {
            return EntityExceptionFactory.CreateWrongManifestTypeException(manifestType);
        }

        internal static ArgumentException WrongConnectionType(Type connectionType)
        {
            return EntityExceptionFactory.CreateWrongConnectionTypeException(connectionType);
        }

        internal static ArgumentException InvalidProviderManifestToken()
        {
            return EntityExceptionFactory.CreateStoreVersionArgumentException();
        }

        /// <summary>
        /// Unlike the others this returns an InvalidOperationException rather than an
        /// ArgumentException, and it takes the primitive type kind that had no handling.
        /// </summary>
        internal static InvalidOperationException UnsupportedType(System.Data.Metadata.Edm.PrimitiveTypeKind kind)
        {
            return EntityExceptionFactory.CreateUnknownPrimitiveTypeException(kind);
        }

        internal static ArgumentException InvalidArgument(string message)
        {
            return EntityExceptionFactory.CreateArgumentException(message);
        }
    }
}
