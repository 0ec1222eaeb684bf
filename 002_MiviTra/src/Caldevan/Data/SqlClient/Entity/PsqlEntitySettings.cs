/*
 * Reads a configuration section into a settings object that has one string property,
 * "EdmSchemaRestrictions", with default "User", and makes that object the shared
 * CommonSettings.Instance. The static EdmSchemaRestrictions getter casts that shared instance back
 * to PsqlEntitySettings, so LoadSettings2 (or other code that stores a PsqlEntitySettings there)
 * has to run before it is first read. After the first read the value is cached, and later changes
 * to CommonSettings.Instance no longer reach it.
 */
using System;
using System.Configuration;

using MiviTra.Common;

namespace Caldevan.Data.SqlClient.Entity {

    internal class PsqlEntityHelper : MiviTra.Common.Entity.EntityExceptionFactory {
        
        public PsqlEntityHelper() {
        }
    }
    
    public class PsqlEntitySettings : CommonSettings {
        
        /// <summary>
        /// Tracks loading separately from the cached value, so a null or default result still
        /// counts as loaded and is not fetched again.
        /// </summary>
        private static bool restrictionsLoaded = false;
        
        private static EdmSchemaRestrictions restrictions;
        
        public PsqlEntitySettings() {
            Properties.Add(new ConfigurationProperty("EdmSchemaRestrictions", typeof(System.String), "User"));
        }
        
        internal static void LoadSettings2() {
            PsqlEntitySettings settings = ((PsqlEntitySettings)(System.Configuration.ConfigurationManager.GetSection("caldevan.data.sqlclient.entity")));
            // When the section is absent, a fresh instance is used, so reads fall back to the
            // "User" default from the constructor.
            if ((settings == null)) {
                settings = new PsqlEntitySettings();
            }
            CommonSettings.Instance = settings;
        }
        
        internal static EdmSchemaRestrictions EdmSchemaRestrictions {
            get {
                if ((restrictionsLoaded == false)) {
                    restrictions = ((PsqlEntitySettings)(CommonSettings.Instance)).EdmSchemaRestrictionsInternal;
                    restrictionsLoaded = true;
                }
                return restrictions;
            }
        }
        
        private EdmSchemaRestrictions EdmSchemaRestrictionsInternal {
            get {
                return base.GetSettingHelper<EdmSchemaRestrictions>("EdmSchemaRestrictions", PsqlEntitySettings.SettingNames.SchemaRestrictionsName);
            }
        }

        internal sealed class SettingNames {
            
            internal const string SchemaRestrictionsName = "EdmSchemaRestrictions";

            private SettingNames() {
            }
        }

        internal sealed class SettingKeys {
            
            internal const string SchemaRestrictionsKey = "EdmSchemaRestrictions";

            private SettingKeys() {
            }
        }
        
        internal sealed class DefaultRestrictions {
            
            internal const string UserValue = "User";

            private DefaultRestrictions() {
            }
        }
    }
}
