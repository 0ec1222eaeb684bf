/*
 * Version-aware provider manifest. It turns a version token into a ServerVersionLevel, serves
 * store schema definitions and mappings from XML resources embedded in this assembly, caches store
 * types and functions, and hands out this provider's SQL generator, modification command,
 * parameter and type-usage objects. The base class gets the embedded manifest XML through
 * LoadManifest before the constructor body parses the token. The parsed server version is passed
 * on when typed parameters are created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

using Caldevan.Data.SqlClient.Entity;
using Caldevan.Data.SqlClient.Entity.SqlGen;

namespace Caldevan.Data.SqlClient.Entity {
    internal partial class PsqlProviderManifest : MiviTra.Common.Entity.ProviderManifest {
        
        internal const string Psql9Version = "Psql9";
        
        internal const string Psql10Version = "Psql10";
        
        internal const string Psql11Version = "Psql11";
        
        internal const string Psql12Version = "Psql12";
        
        private const int MaxStringLength = 4000;
        
        private const int MaxUnicodeStringLength = 2000;
        
        private const int MaxBinaryLength = 2000;
        
        private System.Collections.ObjectModel.ReadOnlyCollection<PrimitiveType> storeTypes;
        
        private System.Collections.ObjectModel.ReadOnlyCollection<EdmFunction> storeFunctions;

        /// <summary>
        /// Initial values only. The constructor body always overwrites both fields, or it throws.
        /// </summary>
        private ServerVersionLevel serverVersion = ServerVersionLevel.Level1200;

        private string manifestToken = Caldevan.Data.SqlClient.Entity.PsqlProviderManifest.Psql12Version;
        
        public PsqlProviderManifest(String token)
                : 
                base(Caldevan.Data.SqlClient.Entity.PsqlProviderManifest.LoadManifest()) {
            // Known names map directly, for example "Psql11" to Level1100. Any other token is
            // matched by its leading version digits.
            switch (token) {
                case Psql12Version:
                    serverVersion = ServerVersionLevel.Level1200;
                    break;
                case Psql11Version:
                    serverVersion = ServerVersionLevel.Level1100;
                    break;
                case Psql10Version:
                    serverVersion = ServerVersionLevel.Level1000;
                    break;
                case Psql9Version:
                    serverVersion = ServerVersionLevel.Level900;
                    break;
                default:
                    // Prefix matching is ordinal and needs a two-digit major version. "11.2" gives
                    // Level1100 and "09.6" gives Level900, but "9.6" matches no branch and throws.
                    // A null token reaches this branch, and the StartsWith call on it throws.
                    if (token.StartsWith("12.", System.StringComparison.Ordinal)) {
                        serverVersion = ServerVersionLevel.Level1200;
                    } else if (token.StartsWith("11.", System.StringComparison.Ordinal)) {
                        serverVersion = ServerVersionLevel.Level1100;
                    } else if (token.StartsWith("10.", System.StringComparison.Ordinal)) {
                        serverVersion = ServerVersionLevel.Level1000;
                    } else if (token.StartsWith("09.", System.StringComparison.Ordinal)) {
                        serverVersion = ServerVersionLevel.Level900;
                    } else {
                        throw MiviTra.Common.Entity.EntityExceptionFactory.CreateStoreVersionArgumentException();
                    }
                    break;
            }
            // Keeps the token exactly as passed, so ManifestToken may be "11.2" and not "Psql11".
            manifestToken = token;
        }
        
        internal string ManifestToken => manifestToken;

        internal ServerVersionLevel ServerVersion => serverVersion;

        /// <summary>
        /// The four lookup dictionaries are replaced with empty ones before PopulateTypes runs, so
        /// PopulateTypes always fills fresh tables.
        /// </summary>
        protected override void Initialize() {
            edmTypesByName = new Dictionary<string, MiviTra.Common.Entity.EntityColumn>();
            typesByNamespaceName = new Dictionary<string, List<MiviTra.Common.Entity.EntityColumn>>();
            primitiveTypesByKind = new Dictionary<PrimitiveTypeKind, List<MiviTra.Common.Entity.EntityColumn>>();
            storeTypesByName = new Dictionary<string, MiviTra.Common.Entity.EntityColumn>();
            PopulateTypes();
        }
        
        internal override MiviTra.Common.Entity.EntityColumn CreateStoreType(string name, PrimitiveTypeKind kind) {
            return new PsqlStoreType(this, name, kind);
        }
        
        internal override MiviTra.Common.Entity.ScriptGeneratorBase CreateScriptGenerator() {
            return new PsqlDatabaseScriptGenerator(this);
        }
        
        internal static XmlReader LoadManifest() {
            return OpenManifestResource("Caldevan.Data.Resources.CaldevanProviderManifest.xml");
        }
        
        private static XmlReader TransformReader(XmlReader reader, string version) {
            return reader;
        }
        
        /// <summary>
        /// Accepts both the plain and the Version3 names. The information type string becomes part
        /// of the embedded resource name. Conceptual schema requests return null. Any other value,
        /// null included, ends in the exception at the bottom.
        /// </summary>
        protected override XmlReader GetDbInformation(String informationType) {
            if (((informationType == System.Data.Common.DbProviderManifest.StoreSchemaDefinition) 
                        || (informationType == System.Data.Common.DbProviderManifest.StoreSchemaDefinitionVersion3))) {
                return GetStoreSchemaDefinition(informationType);
            }
            else {
                if (((informationType == System.Data.Common.DbProviderManifest.StoreSchemaMapping) 
                            || (informationType == System.Data.Common.DbProviderManifest.StoreSchemaMappingVersion3))) {
                    return GetStoreSchemaMapping(informationType);
                }
                else {
                    if (((informationType == System.Data.Common.DbProviderManifest.ConceptualSchemaDefinition) 
                                || (informationType == System.Data.Common.DbProviderManifest.ConceptualSchemaDefinitionVersion3))) {
                        return null;
                    }
                }
            }
            throw MiviTra.Common.Entity.EntityExceptionFactory.CreateNullInformationTypeException(informationType);
        }
        
        /// <summary>
        /// Caches the base result on the first call where the version is supported. While
        /// ServerVersions.IsSupported is false, the field stays null, so null is returned and the
        /// check runs again on the next call.
        /// </summary>
        public override ReadOnlyCollection<PrimitiveType> GetStoreTypes() {
            if (((storeTypes == null) 
                        && Caldevan.Data.SqlClient.Entity.ServerVersions.IsSupported(serverVersion))) {
                storeTypes = base.GetStoreTypes();
            }
            return storeTypes;
        }
        
        /// <summary>
        /// Follows the same cache rule as GetStoreTypes: the result is only cached once the version
        /// is supported, and null is returned until then.
        /// </summary>
        public override ReadOnlyCollection<EdmFunction> GetStoreFunctions() {
            if (((storeFunctions == null) 
                        && Caldevan.Data.SqlClient.Entity.ServerVersions.IsSupported(serverVersion))) {
                storeFunctions = base.GetStoreFunctions();
            }
            return storeFunctions;
        }
        
        private XmlReader GetStoreSchemaMapping(string informationType) {
            // Resource name is "Caldevan.Data.Resources.Caldevan", then the information type string,
            // then ".msl".
            return OpenManifestResource(("Caldevan.Data.Resources.Caldevan" + (informationType + ".msl")));
        }
        
        private XmlReader GetStoreSchemaDefinition(string informationType) {
            // Resource name is "Caldevan.Data.Resources.Caldevan", then the information type string,
            // then ".ssdl".
            return OpenManifestResource(("Caldevan.Data.Resources.Caldevan" + (informationType + ".ssdl")));
        }
        
        /// <summary>
        /// Looks the name up only in the assembly that holds this code. GetManifestResourceStream
        /// returns null for a name it does not find, and XmlReader.Create then throws
        /// ArgumentNullException, so an unknown information type surfaces here.
        /// </summary>
        internal static XmlReader OpenManifestResource(String resourceName) {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName);
            return System.Xml.XmlReader.Create(stream);
        }
        
        internal override MiviTra.Common.Entity.RenderContext CreateSqlGenerator() {
            return new Caldevan.Data.SqlClient.Entity.SqlGen.CaldevanSqlGenerator(this);
        }
        
        internal override MiviTra.Common.Entity.SqlIdentifierWriter CreateFunctionGenerator() {
            return new Caldevan.Data.SqlClient.Entity.SqlGen.PsqlModificationCommandBuilder();
        }
        
        internal override MiviTra.Common.Entity.ModificationCommand GenerateModificationCommand(MiviTra.Common.Entity.RenderContext context, StringBuilder builder, DbModificationCommandTree tree, bool flag) {
            return new Caldevan.Data.SqlClient.Entity.SqlGen.PsqlModificationCommand(context, builder, tree, flag, this);
        }
        
        internal override MiviTra.Common.Entity.EntityParameterBase CreateTypedParameter(String name, MiviTra.Common.Entity.EntityColumn column, ParameterMode mode, Object value) {
            // Passes the parsed server version along, so how a parameter is built can depend on
            // the version level.
            return PsqlProviderServices.CreateParameter(name, column, mode, value, serverVersion);
        }
        
        internal override MiviTra.Common.Entity.EntityWithFlagBase CreateTypeUsageFromType(MiviTra.Common.Entity.EntityOptions options, bool flag) {
            return new Caldevan.Data.SqlClient.Entity.SqlGen.FlaggedEntity(options, flag);
        }
        
        /// <summary>
        /// The size is wrapped as rendered invariant-culture digits, for example 10 becomes "10",
        /// together with the flag.
        /// </summary>
        internal override MiviTra.Common.Entity.EntityWithFlagBase CreateTypeUsageFromSize(int size, bool flag) {
            return new Caldevan.Data.SqlClient.Entity.SqlGen.FlaggedEntity(size, flag);
        }
    }
}
