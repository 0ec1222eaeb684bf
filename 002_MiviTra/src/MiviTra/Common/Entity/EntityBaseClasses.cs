/*
 * Wraps a provider's parameters and parameter collection, and gives provider manifests a base for
 * mapping EDM and store types and for rewriting SSDL defining queries. The collection keeps a list
 * of wrappers that lines up index by index with the wrapped collection. Name lookups and the count
 * go to the inner collection, while enumeration and indexed access return wrappers. The manifest
 * fills its type caches lazily through the derived Initialize, which EnsureInitialized calls
 * before each cache lookup. Its two XML rewrites load the SSDL, edit the text of each
 * DefiningQuery in the 'Schema' container, and return a new reader over the edited document.
 */
namespace MiviTra.Common.Entity
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Common.CommandTrees;
    using System.Data.Metadata.Edm;
    using System.IO;
    using System.Text;
    using System.Xml;

    internal abstract partial class EntityParameterCollectionBase : DbParameterCollection
    {
        /// <summary>
        /// Wrapped parameter collection
        /// </summary>
        private DbParameterCollection innerCollection;

        /// <summary>
        /// Wrappers for the parameters of the wrapped collection
        /// </summary>
        private List<EntityParameterBase> wrappedParameters = new List<EntityParameterBase>();

        /// <summary>
        /// The wrapper list starts empty even when wr already holds parameters, so RebuildWrappers
        /// must run before wrappers exist for them.
        /// </summary>
        internal EntityParameterCollectionBase(DbParameterCollection wr)
        {
            this.innerCollection = wr;
        }

        /// <summary>
        /// Both lists are cleared so that index i in the wrapper list keeps pointing at the wrapper
        /// for index i of the inner collection.
        /// </summary>
        public override void Clear()
        {
            this.wrappedParameters.Clear();
            innerCollection.Clear();
        }

        /// <summary>
        /// Name lookups go to the inner collection, which owns the parameter names; the wrappers
        /// only forward them.
        /// </summary>
        public override bool Contains(string value)
        {
            return innerCollection.Contains(value);
        }

        /// <summary>
        /// The copy comes from the wrapper list, so callers receive wrapper objects rather than the
        /// provider's own parameters.
        /// </summary>
        public override void CopyTo(Array array, int index)
        {
            this.wrappedParameters.CopyTo((EntityParameterBase[])array, index);
        }
        /// <summary>
        /// Derived classes build the provider-specific wrapper for one inner parameter;
        /// RebuildWrappers calls this once for each inner entry, in order.
        /// </summary>
        protected abstract EntityParameterBase WrapParameter(DbParameter nat);

        /// <summary>
        /// The count comes from the inner collection, so it matches the wrapper list only while
        /// both are kept in step.
        /// </summary>
        public override int Count
        {
            get
            {
                return innerCollection.Count;
            }
        }

        /// <summary>
        /// Enumeration yields wrappers, not inner parameters, so callers only ever see
        /// EntityParameterBase instances.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            return this.wrappedParameters.GetEnumerator();
        }

        /// <summary>
        /// The position is found by name in the inner collection and then used as an index into the
        /// wrapper list, which relies on the two lists being aligned.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);

            if (i >= 0)
            {
                return this.wrappedParameters[i];
            }

            return this.innerCollection[i];
        }

        /// <summary>
        /// Indexed access returns the wrapper at the same position as the inner parameter.
        /// </summary>
        protected override DbParameter GetParameter(int index)
        {
            return this.wrappedParameters[index];
        }

        public override int IndexOf(string parameterName)
        {
            return this.innerCollection.IndexOf(parameterName);
        }

        public override bool IsFixedSize
        {
            get
            {
                return innerCollection.IsFixedSize;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return innerCollection.IsReadOnly;
            }
        }

        public override bool IsSynchronized
        {
            get
            {
                return innerCollection.IsSynchronized;
            }
        }

        /// <summary>
        /// The index is found before the inner removal, because after removal the name no longer
        /// resolves; the wrapper and the inner entry are then removed at that same position.
        /// </summary>
        public override void RemoveAt(string parameterName)
        {
            int i = this.IndexOf(parameterName);

            this.wrappedParameters.RemoveAt(i);
            this.innerCollection.RemoveAt(parameterName);
        }

        /// <summary>
        /// Both lists drop the entry at the same index to keep them aligned.
        /// </summary>
        public override void RemoveAt(int index)
        {
            this.wrappedParameters.RemoveAt(index);
            this.innerCollection.RemoveAt(index);
        }

        public override object SyncRoot
        {
            get
            {
                return innerCollection.SyncRoot;
            }
        }

        /// <summary>
        /// Replaces the wrapped collection and rebuilds every wrapper from scratch in inner order,
        /// so any earlier wrappers are dropped. For example, an inner collection with parameters a
        /// and b produces wrappers [Wrap(a), Wrap(b)].
        /// </summary>
        internal void RebuildWrappers(DbParameterCollection co)
        {
            this.wrappedParameters = new List<EntityParameterBase>();
            this.innerCollection = co;

            for (int i = 0; i < this.innerCollection.Count; i++)
            {
                this.wrappedParameters.Add(this.WrapParameter(this.innerCollection[i]));
            }
        }
    }

    /// <summary>
    /// Wraps a <see cref="DbParameter"/>.
    /// </summary>
    internal abstract partial class EntityParameterBase : DbParameter
    {
        /// <summary>
        /// Every property of this wrapper reads and writes through this field, so it must be set,
        /// for example through InnerDbParameter, before any property is used.
        /// </summary>
        protected DbParameter innerParameter;

        /// <summary>
        /// Lets the owning code swap the underlying provider parameter without creating a new
        /// wrapper.
        /// </summary>
        internal DbParameter InnerDbParameter
        {
            get
            {
                return innerParameter;
            }
            set
            {
                innerParameter = value;
            }
        }

        /// <summary>
        /// Setting the type on the wrapper changes the inner parameter directly; the wrapper stores
        /// no copy of it.
        /// </summary>
        public override DbType DbType
        {
            get
            {
                return innerParameter.DbType;
            }
            set
            {
                innerParameter.DbType = value;
            }
        }

        public override ParameterDirection Direction
        {
            get
            {
                return innerParameter.Direction;
            }
            set
            {
                innerParameter.Direction = value;
            }
        }

        public override bool IsNullable
        {
            get
            {
                return innerParameter.IsNullable;
            }
            set
            {
                innerParameter.IsNullable = value;
            }
        }

        public override string ParameterName
        {
            get
            {
                return innerParameter.ParameterName;
            }
            set
            {
                innerParameter.ParameterName = value;
            }
        }

        /// <summary>
        /// Resetting is passed to the inner parameter, so the provider's own rules for inferring
        /// the type apply.
        /// </summary>
        public override void ResetDbType()
        {
            innerParameter.ResetDbType();
        }

        public override int Size
        {
            get
            {
                return innerParameter.Size;
            }
            set
            {
                innerParameter.Size = value;
            }
        }

        public override DataRowVersion SourceVersion
        {
            get
            {
                return innerParameter.SourceVersion;
            }
            set
            {
                innerParameter.SourceVersion = value;
            }
        }

        /// <summary>
        /// The value is stored only on the inner parameter, which is what the provider command
        /// reads.
        /// </summary>
        public override object Value
        {
            get
            {
                return innerParameter.Value;
            }
            set
            {
                innerParameter.Value = value;
            }
        }
    }

    /// <summary>
    /// Abstract class for deriving provider-specific provider manifest classes.
    /// </summary>
    internal abstract partial class ProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Key searched for inside a type-name placeholder comment; ParseAliasName reads the text
        /// after its '=' sign.
        /// </summary>
        protected const string AliasNameKey = "AliasName";

        /// <summary>
        /// A comment indicating the start of a type name.
        /// </summary>
        protected const string TypeNameStartMarker = "/* JalroNiaTypeNameStart ";

        /// <summary>
        /// A comment indicating the end of a type name.
        /// </summary>
        protected const string TypeNameEndMarker = "/* JalroNiaTypeNameEnd */";

        /// <summary>
        /// Indicator for user defined table list
        /// </summary>
        protected const string UserDefinedListMarker = "/* UserDefinedList */";

        /// <summary>
        /// Cache filled by the derived Initialize; in this class it is only cleared.
        /// </summary>
        protected Dictionary<string, EntityColumn> edmTypesByName;

        /// <summary>
        /// Candidate store types grouped by lowercased base type name, which FindStoreTypeByUsage
        /// searches. EnsureInitialized treats a null value here as "not yet initialized".
        /// </summary>
        protected Dictionary<string, List<EntityColumn>> typesByNamespaceName;

        /// <summary>
        /// Candidate store types per primitive kind. List order matters: GetDefaultStoreType takes
        /// the first entry and GetPrimitiveStoreType takes the first match.
        /// </summary>
        protected Dictionary<PrimitiveTypeKind, List<EntityColumn>> primitiveTypesByKind;

        /// <summary>
        /// Direct name-to-store-type cache used by GetStoreTypeByName before it falls back to a
        /// usage search.
        /// </summary>
        protected Dictionary<string, EntityColumn> storeTypesByName;

        internal bool isInitialized = false;

        internal abstract RenderContext CreateSqlGenerator();

        internal abstract ModificationCommand GenerateModificationCommand(RenderContext context, StringBuilder builder, DbModificationCommandTree command, bool flag);

        internal abstract EntityParameterBase CreateParameter(string name, int size, ParameterDirection direction);

        internal abstract EntityParameterBase CreateTypedParameter(string name, EntityColumn storeType, ParameterMode mode, object value);

        internal abstract SqlIdentifierWriter CreateFunctionGenerator();

        internal abstract EntityWithFlagBase CreateTypeUsageFromType(EntityOptions options, bool flag);

        internal abstract EntityWithFlagBase CreateTypeUsageFromSize(int size, bool flag);

        internal abstract ScriptGeneratorBase CreateScriptGenerator();

        internal abstract EntityColumn CreateStoreType(string name, PrimitiveTypeKind kind);

        /// <summary>
        /// Derived classes fill the caches here. EnsureInitialized calls it while
        /// typesByNamespaceName is null, so leaving that field null makes every lookup call it
        /// again.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Initializes a new instance for use by a derived class
        /// </summary>
        /// <param name="reader">Reader pointing to an SSDL document</param>
        public ProviderManifest(XmlReader reader)
            : base(reader)
        { }

        /// <summary>
        /// Builds a parenthesised SQL list of quoted schema names from the comma-separated
        /// CommonSettings.SchemaList. For example, "dbo, sales" becomes "('DBO' , 'SALES') ", and a
        /// single entry "dbo" becomes "('dbo') ".
        /// </summary>
        internal virtual string SchemaNameList
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("(");
                string[] typeNames = CommonSettings.SchemaList.Split(',');

                // A list with no comma splits into one element equal to the whole setting, which
                // is quoted as it stands, with no trimming and no upper-casing.
                if (typeNames.Length == 1 && String.Equals(typeNames[0], CommonSettings.SchemaList, StringComparison.InvariantCultureIgnoreCase))
                {
                    builder.Append("'" + CommonSettings.SchemaList + "'");
                }
                else
                {
                    builder.Append("'");

                    bool isFirst = true;
                    int index = 0;
                    // The first name gets no separator. Each later name is preceded by "' , '",
                    // which closes the previous quote and opens the next.
                    do
                    {
                        if (!isFirst)
                        {
                            builder.Append("' , '");
                        }
                        isFirst = false;

                        builder.Append(typeNames[index++].Trim().ToUpper());
                    } while (index < typeNames.Length);

                    builder.Append("'");
                }
                builder.Append(") ");

                return builder.ToString();
            }
        }

        internal virtual XmlReader ReplaceUserDefinedTypes(XmlReader navigator)
        {
            // The schema list is computed once and reused for every query and every marker.
            string op = SchemaNameList;
            XmlDocument document = new XmlDocument();
            document.Load(navigator);

            XmlNamespaceManager man = new XmlNamespaceManager(document.NameTable);
            man.AddNamespace("ssdl", "http://schemas.microsoft.com/ado/2006/04/edm/ssdl");
            
            // Only defining queries of entity sets in the container named 'Schema' are rewritten.
            XmlNodeList savedQueryNodes = document.SelectNodes("/ssdl:Schema/ssdl:EntityContainer[@Name='Schema']/ssdl:EntitySet/ssdl:DefiningQuery", man);

            string currentUserDefinedMarker;
            int userDftIndex;
            StringBuilder builder;
            foreach (XmlNode node in savedQueryNodes)
            {
                currentUserDefinedMarker = node.FirstChild.Value;
                userDftIndex = currentUserDefinedMarker.IndexOf(UserDefinedListMarker);
                builder = new StringBuilder(2048);
                // Each pass appends the text before the marker plus the schema list, then keeps
                // only the text after the marker. Queries without a marker never enter the loop
                // and stay unchanged.
                while (userDftIndex != -1)
                {
                    builder.Append(currentUserDefinedMarker.Substring(0, userDftIndex));
                    builder.Append(op);

                    currentUserDefinedMarker = currentUserDefinedMarker.Substring(userDftIndex + UserDefinedListMarker.Length);
                    userDftIndex = currentUserDefinedMarker.IndexOf(UserDefinedListMarker);

                    // After the last marker the remaining tail is appended, and only then is the
                    // node text replaced with the rebuilt query.
                    if (userDftIndex == -1)
                    {
                        builder.Append(currentUserDefinedMarker);
                        node.FirstChild.Value = builder.ToString();
                    }
                }
            }

            MemoryStream memoryStream = new MemoryStream();
            // CloseOutput is false so that flushing the writer leaves the memory stream open for
            // the reader returned below.
            XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = true, CloseOutput = false });
            document.WriteTo(writer);
            writer.Flush();
            // The stream is rewound so the new reader starts at the beginning of the rewritten
            // document.
            memoryStream.Seek(0, SeekOrigin.Begin);
            return XmlReader.Create(memoryStream);
        }

        /// <summary>
        /// Types in the "Edm" namespace are matched by primitive kind; all other types are looked
        /// up as store types. The match found then builds the column for this specific usage.
        /// </summary>
        internal virtual EntityColumn FitProperty(TypeUsage typeUsage)
        {
            EntityColumn storeType;
            if (typeUsage.EdmType.NamespaceName == "Edm")
            {
                storeType = this.GetPrimitiveStoreType(typeUsage);
            }
            else
            {
                storeType = this.FindStoreTypeByUsage(typeUsage);
            }

            return storeType.CreateForUsage(typeUsage);
        }

        /// <summary>
        /// The caches are emptied but left non-null, so EnsureInitialized will not call Initialize
        /// again afterwards.
        /// </summary>
        protected void ClearCaches()
        {
            this.edmTypesByName.Clear();
            this.typesByNamespaceName.Clear();
            this.primitiveTypesByKind.Clear();
            this.storeTypesByName.Clear();
        }

        internal EntityColumn FindStoreTypeByUsage(TypeUsage storeTypeUsage)
        {
            this.EnsureInitialized();
            // Both names start as the lowercased type name. Only baseName is cut at "_as_", so for
            // example "int_as_bool" gives the base name "int".
            string fullName = storeTypeUsage.EdmType.Name.ToLowerInvariant();
            string baseName = storeTypeUsage.EdmType.Name.ToLowerInvariant();
            int asIndex = fullName.IndexOf("_as_");
            if (asIndex != -1)
            {
                baseName = fullName.Substring(0, asIndex);
            }
            // Table-valued function types are resolved by name only, without matching usage
            // facets.
            if (SqlTypeHelper.IsTableValuedFunctionStoreType(storeTypeUsage))
            {
                return this.GetStoreTypeByName(baseName);
            }

            if (this.typesByNamespaceName.ContainsKey(baseName))
            {
                List<EntityColumn> candidates = typesByNamespaceName[baseName];
                // Returns the first candidate whose facets match this usage, so the order of the
                // list decides ties; no match gives null.
                foreach (EntityColumn column in candidates)
                {
                    if (column.MatchesStoreType(storeTypeUsage))
                    {
                        return column;
                    }
                }
            }

            return null;
        }

        protected void EnsureInitialized()
        {
            if (this.typesByNamespaceName == null)
            {
                this.Initialize();
            }
        }

        /// <summary>
        /// Only primitive EDM types can match. Any other type, or a kind with no matching
        /// candidate, gives null.
        /// </summary>
        internal EntityColumn GetPrimitiveStoreType(TypeUsage edmTypeUsage)
        {
            this.EnsureInitialized();
            PrimitiveType primitiveType = edmTypeUsage.EdmType as PrimitiveType;
            if (primitiveType != null)
            {
                PrimitiveTypeKind kind = primitiveType.PrimitiveTypeKind;
                if (this.primitiveTypesByKind.ContainsKey(kind))
                {
                    List<EntityColumn> candidates = primitiveTypesByKind[kind];
                    foreach (EntityColumn column in candidates)
                    {
                        if (column.MatchesEdmType(edmTypeUsage))
                        {
                            return column;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The default store type for a kind is simply the first candidate registered for it; an
        /// empty or missing list gives null.
        /// </summary>
        internal EntityColumn GetDefaultStoreType(PrimitiveTypeKind primitiveTypeKind)
        {
            this.EnsureInitialized();
            if (this.primitiveTypesByKind.ContainsKey(primitiveTypeKind))
            {
                List<EntityColumn> candidates = primitiveTypesByKind[primitiveTypeKind];
                if (candidates.Count > 0)
                {
                    return candidates[0];
                }
            }

            return null;
        }

        /// <summary>
        /// An exact name hit in the cache is returned directly; otherwise a usage is built from the
        /// name and searched with its facets.
        /// </summary>
        internal EntityColumn GetStoreTypeByName(string storeTypeName)
        {
            this.EnsureInitialized();
            if (this.storeTypesByName.ContainsKey(storeTypeName))
            {
                return storeTypesByName[storeTypeName];
            }

            return this.FindStoreTypeByUsage(this.CreateStoreTypeUsage(storeTypeName));
        }

        /// <summary>
        /// Unlike TryGetStorePrimitiveType, an unknown name throws instead of returning a flag.
        /// </summary>
        internal PrimitiveType GetStorePrimitiveType(string storeTypeName)
        {
            if (StoreTypeNameToStorePrimitiveType.ContainsKey(storeTypeName))
            {
                return StoreTypeNameToStorePrimitiveType[storeTypeName];
            }

            throw EntityExceptionFactory.CreateUnsupportedStoreTypeException(storeTypeName);
        }

        /// <summary>
        /// An unknown name sets primitiveType to null and returns false, so callers can test
        /// without catching exceptions.
        /// </summary>
        internal bool TryGetStorePrimitiveType(string storeTypeName, out PrimitiveType primitiveType)
        {
            if (StoreTypeNameToStorePrimitiveType.ContainsKey(storeTypeName))
            {
                primitiveType = StoreTypeNameToStorePrimitiveType[storeTypeName];
                return true;
            }

            primitiveType = null;
            return false;
        }

        /// <summary>
        /// Returns false by default; derived manifests can override it to report support for
        /// rewriting defining queries.
        /// </summary>
        protected virtual bool SupportsDefiningQueryRewrite()
        {
            return false;
        }

        protected virtual XmlReader ReplaceTypeNamePlaceholders(XmlReader navigator)
        {
            XmlDocument document = new XmlDocument();
            document.Load(navigator);

            XmlNamespaceManager man = new XmlNamespaceManager(document.NameTable);
            man.AddNamespace("ssdl", "http://schemas.microsoft.com/ado/2006/04/edm/ssdl");

            XmlNodeList savedQueryNodes = document.SelectNodes("/ssdl:Schema/ssdl:EntityContainer[@Name='Schema']/ssdl:EntitySet/ssdl:DefiningQuery", man);

            string navigatorValue;
            int startNameTag;
            int endNameTag;
            string typeName;
            foreach (XmlNode node in savedQueryNodes)
            {
                navigatorValue = node.FirstChild.Value;

                // Only the first start marker in each query is examined; later placeholders in the
                // same query are left as they are.
                startNameTag = navigatorValue.IndexOf(TypeNameStartMarker);

                if (startNameTag != -1)
                {
                    endNameTag = navigatorValue.IndexOf(TypeNameEndMarker);

                    typeName = this.ParseAliasName(navigatorValue, startNameTag);

                    if (typeName != null)
                    {
                        string alias = this.ResolveAliasedTypeName(typeName);

                        // The base ResolveAliasedTypeName returns null, so without an override no
                        // query text is changed.
                        if (alias != null)
                        {
                            StringBuilder builder = new StringBuilder(2048);
                            builder.Append(navigatorValue.Substring(0, startNameTag));
                            builder.Append(alias);
                            builder.Append(navigatorValue.Substring(endNameTag + TypeNameEndMarker.Length));

                            node.FirstChild.Value = builder.ToString();
                        }
                    }
                }
            }

            MemoryStream memoryStream = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = true, CloseOutput = false });
            document.WriteTo(writer);
            writer.Flush();
            memoryStream.Seek(0, SeekOrigin.Begin);
            return XmlReader.Create(memoryStream);
        }

        /// <summary>
        /// For the specified type name, returns the name that should replace the type name
        /// placeholder, or null if there is no replacement.
        /// </summary>
        /// <param name="typeName">Name of the type of interest</param>
        /// <returns>The replacement name for the type, or null if there is none.</returns>
        protected virtual string ResolveAliasedTypeName(string typeName)
        {
            return null;
        }

        /// <summary>
        /// Attempt to parse an alias from a type name section of the form "AliasName=Name */".
        /// </summary>
        /// <param name="navigatorValue">Full text that may or may not contain an embedded alias declaration.</param>
        /// <param name="startPervDataTypeSection">Character position where the search for the alias starts.</param>
        /// <returns>The trimmed value to the right of the '=' sign, or null if no alias is present.</returns>
        private string ParseAliasName(string navigatorValue, int startPervDataTypeSection)
        {
            string name = null;
            // The key is searched from the start marker onward, so an AliasName earlier in the
            // query is ignored.
            int aliasIndex = navigatorValue.IndexOf(AliasNameKey, startPervDataTypeSection);

            if (aliasIndex != -1)
            {
                int endComment = navigatorValue.IndexOf("*/", aliasIndex);
                string alias = navigatorValue.Substring(aliasIndex, endComment - aliasIndex);

                //Take the value on the right hand side of the equals sign
                string[] nameValue = alias.Split('=');

                // Exactly one '=' is required; text with none or with several gives no name. For
                // example, "AliasName=Foo " yields "Foo" after trimming.
                if (nameValue.Length == 2)
                {
                    name = nameValue[1].Trim();
                }
            }

            return name;
        }
    }
}
