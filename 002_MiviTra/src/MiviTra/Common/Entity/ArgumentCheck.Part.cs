/*
 * Each check forwards to RequireNotNull or RequireNotWhiteSpace and returns what that call
 * returns.
 */
using System;

namespace MiviTra.Common.Entity {

    internal static partial class ArgumentCheck {

        internal static T NotNull<T>(T value, String name) where T : class {
            return RequireNotNull(value, name);
        }

        internal static String NotEmpty(String value, String name) {
            return RequireNotWhiteSpace(value, name);
        }
    }
}
