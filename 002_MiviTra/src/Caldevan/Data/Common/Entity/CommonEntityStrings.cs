using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Resources;

namespace Caldevan.Data.Common.Entity {
    
    [DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class CommonEntityStrings {

        private static ResourceManager resourceManager;

        private static CultureInfo resourceCulture;
        
        internal CommonEntityStrings() {
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceManager, null) == true)) {
                    ResourceManager temp = new ResourceManager("Caldevan.Data.Common.Entity.CommonEntityStrings", typeof(CommonEntityStrings).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return resourceCulture;;
            }
            set {
                resourceCulture = value;;
            }
        }
        
        internal static String COULD_NOT_DETERMINE_STORE_VERSION {
            get {
                return ResourceManager.GetString("COULD_NOT_DETERMINE_STORE_VERSION", resourceCulture);;
            }
        }
        
        internal static String EDM_CANONICAL_FUNCTION_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("EDM_CANONICAL_FUNCTION_NOT_SUPPORTED", resourceCulture);;
            }
        }
        
        internal static String EDMFUNCTION_PARAMETER_MISMATCH {
            get {
                return ResourceManager.GetString("EDMFUNCTION_PARAMETER_MISMATCH", resourceCulture);;
            }
        }
        
        internal static String IMPROPER_USE_OF_VARIABLE_REFERENCES {
            get {
                return ResourceManager.GetString("IMPROPER_USE_OF_VARIABLE_REFERENCES", resourceCulture);;
            }
        }
        
        internal static String NILADIC_FUNCTIONS_CANNOT_HAVE_ARGUMENTS {
            get {
                return ResourceManager.GetString("NILADIC_FUNCTIONS_CANNOT_HAVE_ARGUMENTS", resourceCulture);;
            }
        }
        
        internal static String NULL_INFORMATION_TYPE {
            get {
                return ResourceManager.GetString("NULL_INFORMATION_TYPE", resourceCulture);;
            }
        }
        
        internal static String OPERATOR_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("OPERATOR_NOT_SUPPORTED", resourceCulture);;
            }
        }
        
        internal static String OPTION_VALUE_INCOMPATIBLE_WITH_ENTITIES {
            get {
                return ResourceManager.GetString("OPTION_VALUE_INCOMPATIBLE_WITH_ENTITIES", resourceCulture);;
            }
        }
        
        internal static String PARAMETERS_NOT_PERMITTED {
            get {
                return ResourceManager.GetString("PARAMETERS_NOT_PERMITTED", resourceCulture);;
            }
        }
        
        internal static String REAUTHENTICATION_FAILED_USER_RESET {
            get {
                return ResourceManager.GetString("REAUTHENTICATION_FAILED_USER_RESET", resourceCulture);;
            }
        }
        
        internal static String STORE_TYPE_NOT_FOUND {
            get {
                return ResourceManager.GetString("STORE_TYPE_NOT_FOUND", resourceCulture);;
            }
        }
        
        internal static String UNABLE_TO_UPDATE_ENTITY_SET {
            get {
                return ResourceManager.GetString("UNABLE_TO_UPDATE_ENTITY_SET", resourceCulture);;
            }
        }
        
        internal static String UNKNOWN_PRIMITIVE_TYPE_KIND {
            get {
                return ResourceManager.GetString("UNKNOWN_PRIMITIVE_TYPE_KIND", resourceCulture);;
            }
        }
        
        internal static String UNSUPPORTED_EDM_TYPE {
            get {
                return ResourceManager.GetString("UNSUPPORTED_EDM_TYPE", resourceCulture);;
            }
        }
        
        internal static String UNSUPPORTED_EXPRESSION_TYPE {
            get {
                return ResourceManager.GetString("UNSUPPORTED_EXPRESSION_TYPE", resourceCulture);;
            }
        }
        
        internal static String UNSUPPORTED_STORE_GENERATED_PATTERN {
            get {
                return ResourceManager.GetString("UNSUPPORTED_STORE_GENERATED_PATTERN", resourceCulture);;
            }
        }
        
        internal static String UNSUPPORTED_STORE_TYPE {
            get {
                return ResourceManager.GetString("UNSUPPORTED_STORE_TYPE", resourceCulture);;
            }
        }
        
        internal static String WRONG_CONNECTION_TYPE {
            get {
                return ResourceManager.GetString("WRONG_CONNECTION_TYPE", resourceCulture);;
            }
        }
        
        internal static String WRONG_MANIFEST_TYPE {
            get {
                return ResourceManager.GetString("WRONG_MANIFEST_TYPE", resourceCulture);;
            }
        }
    }
}
