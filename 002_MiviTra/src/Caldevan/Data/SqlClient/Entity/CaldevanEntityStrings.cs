using System.Diagnostics;

namespace Caldevan.Data.SqlClient.Entity {
    [DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class CaldevanEntityStrings {
        
        private static System.Resources.ResourceManager resourceManager;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        internal CaldevanEntityStrings() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceManager, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Caldevan.Data.CaldevanEntity.CaldevanEntityStrings", typeof(CaldevanEntityStrings).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
