/*
 * Guard helpers that return their argument, so a check can sit inside an assignment. A null
 * reference throws through Errors. A null, empty or whitespace-only string throws an argument
 * exception that names the parameter.
 */
using System;

namespace MiviTra.Common.Entity {
    
    internal static partial class ArgumentCheck {
        
        internal static T RequireNotNull<T>(T value, String name) where T : class {
            if ((value == null)) {
                throw Errors.CreateArgumentNullException(name);
            }
            return value;
        }
        
        internal static String RequireNotWhiteSpace(String value, String name) {
            if (String.IsNullOrWhiteSpace(value)) {
                throw EntityExceptionFactory.CreateArgumentException(name);
            }
            return value;
        }
    }
}
