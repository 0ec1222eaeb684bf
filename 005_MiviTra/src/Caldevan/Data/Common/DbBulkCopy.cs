/*
 * Wraps a provider's own bulk-copy class behind one provider-neutral API, finding that class by
 * reflection from the runtime type of a DbConnection. Create derives a namespace prefix and a name
 * stem from the connection type, then locates the provider's BulkCopy and BulkCopyOptions types in
 * the same assembly. It then constructs the provider object that every later call targets. Each
 * property and method resolves the matching provider member once, caches its MethodInfo and calls
 * it through InvokeHelper. RowsCopied is bridged by a wrapper type emitted at run time, whose
 * OnEvent matches the provider's delegate and calls CallBack, which raises the event with
 * DbRowsCopiedEventArgs, itself a reflective wrapper over the provider's event arguments.
 */
namespace Caldevan.Data.Common {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.ComponentModel;

    public class DbBulkCopy : IDisposable, IDbEventCallBack {
        public delegate void DbRowsCopiedEventHandler (object sender, DbRowsCopiedEventArgs e);

        /// <summary>
        /// Bit flags read as an integer from the WorkAroundsSettingKey app setting; this class
        /// tests only NonJalroNiaSupportFlag (bit 2).
        /// </summary>
        internal const int ProviderCompatibilityFlag = 1;
        internal const int NonJalroNiaSupportFlag = 2;
        internal const string WorkAroundsSettingKey = "JalroNia.Data.Common.WorkArounds";


        #region Private Members
        DbBulkCopyColumnMappingCollection m_columnMappings = null;
        /// <summary>
        /// Set by Create and used by every later lookup: m_prefix is the connection type's
        /// namespace, m_suffix its name without "Connection", m_asm its assembly.
        /// </summary>
        string m_prefix = null;
        string m_suffix = null;
        Assembly m_asm = null;
        Type   m_bulkCopyType = null;

        /// <summary>
        /// Lazily filled MethodInfo cache, one field per forwarded member; each is resolved through
        /// GetMethodInfo on first use and reused afterwards.
        /// </summary>
        MethodInfo m_get_BatchSize = null;
        MethodInfo m_set_BatchSize = null;
        MethodInfo m_get_BulkCopyTimeout = null;
        MethodInfo m_set_BulkCopyTimeout = null;
        MethodInfo m_get_ColumnMappings = null;
        MethodInfo m_get_DestinationTableName = null;
        MethodInfo m_set_DestinationTableName = null;
        MethodInfo m_get_NotifyAfter = null;
        MethodInfo m_set_NotifyAfter = null;
        MethodInfo Close_method = null;
        MethodInfo WriteToServer_Reader_Method = null;
        MethodInfo WriteToServer_Table_Method = null;
        MethodInfo WriteToServer_Table_RowState_Method = null;
        MethodInfo WriteToServer_Rows_Method = null;
        MethodInfo ToString_method = null;
        MethodInfo Equals_method = null;
        MethodInfo GetHashCode_method = null;
        MethodInfo Dispose_method = null;
        MethodInfo m_addRowsCopied = null;
        MethodInfo m_removeRowsCopied = null;
        /// <summary>
        /// Holds the caller's RowsCopied handlers under the single key m_key; m_rowsCopiedForwarder
        /// is the provider-side delegate subscribed while at least one handler exists.
        /// </summary>
        EventHandlerList m_events = null;
        object m_key = new object();
        Type m_typeOfRowsCopied = null;
        Delegate m_rowsCopiedForwarder = null;

        /// <summary>
        /// The provider's bulk-copy instance, the target of every non-static call made by
        /// InvokeHelper.
        /// </summary>
        object m_bulkcopy = null;


        object Create(DbConnection connection) {
            return Create(connection, DbBulkCopyOptions.Default, null);
        }

        object Create(DbConnection connection, DbBulkCopyOptions copyOptions ) {
            return Create(connection, copyOptions, null);
        }

        /// <summary>
        /// Builds the provider object. With no transaction it prefers a (connection, options)
        /// constructor; if the provider lacks one, it uses the (connection, options, transaction)
        /// constructor with a null transaction. With a transaction, the constructor is matched on
        /// the transaction's runtime type.
        /// </summary>
        object Create(DbConnection connection, DbBulkCopyOptions copyOptions, DbTransaction externalTransaction) {
            if (connection == null) {
                throw (MiviTra.Common.ExceptionHelper.CreateArgumentNullExceptionWithParam("connection"));
            }

            // Example: a connection type Ns.XyzConnection gives prefix "Ns" and suffix "Xyz", so
            // the lookups below use Ns.XyzBulkCopy, Ns.XyzBulkCopyOptions and Ns.XyzTransaction.
            // These fields must be set before any other member runs, since all of them build names
            // from them.
            Type connectionType = connection.GetType();
            m_prefix = connectionType.Namespace;
            m_suffix = GetSuffix(connectionType);
            m_asm = connectionType.Assembly;

            // The public key token check runs unless the app setting has bit 2 set.
            if (!EnableNonJalroNiaProviderSupport) {
                VerifyAssemblyIsMiviTra();
            }

            string bulkCopyName = m_prefix + "." + m_suffix + "BulkCopy";
            m_bulkCopyType = m_asm.GetType(bulkCopyName);
            if (m_bulkCopyType == null) {
                throw (Caldevan.Data.Common.DCEM.UnableToLocateBulkCopyClass(bulkCopyName));
            }

            string bulkCopyOptionsName = m_prefix + "." + m_suffix + "BulkCopyOptions";
            Type bulkCopyOptionsType = m_asm.GetType(bulkCopyOptionsName);
            if (bulkCopyOptionsType == null) {
                throw (Caldevan.Data.Common.DCEM.UnableToLocateBulkCopyOptionsEnum(bulkCopyOptionsName));
            }

            // Maps the neutral enum onto the provider enum by member name, ignoring case; a
            // combined flags value converts through its comma-separated name list, and a name the
            // provider enum lacks makes Enum.Parse throw ArgumentException.
            object enumCopyOptions = Enum.Parse(bulkCopyOptionsType, copyOptions.ToString(), true);

            if (externalTransaction == null) {
                ConstructorInfo constructorInfoC2OptT =
                    m_bulkCopyType.GetConstructor(new Type[] {connectionType, bulkCopyOptionsType});
                if (constructorInfoC2OptT != null) {
                    return constructorInfoC2OptT.Invoke(new object[] {connection, enumCopyOptions});
                }

                // Reached only when the two-argument constructor is missing; the transaction type
                // serves only to select the three-argument constructor, which then receives the
                // null externalTransaction.
                string transactionTypeName = m_prefix + "." + m_suffix + "Transaction";
                Type transactionType = m_asm.GetType(transactionTypeName);

                if (transactionType == null) {
                    throw (Caldevan.Data.Common.DCEM.UnableToLocateTransactionClass(transactionTypeName));
                }

                ConstructorInfo constructorInfoC3OptT 
                    = m_bulkCopyType.GetConstructor(new Type[] { connectionType, bulkCopyOptionsType, transactionType });

                return constructorInfoC3OptT.Invoke(new object[] { connection, enumCopyOptions, externalTransaction });
            }

            // GetConstructor matches exact parameter types, so the provider must expose a
            // constructor taking this concrete transaction type.
            Type transactionType1 = externalTransaction.GetType();

            ConstructorInfo constructorInfo
                = m_bulkCopyType.GetConstructor(new Type[] {connectionType, bulkCopyOptionsType, transactionType1});
            return constructorInfo.Invoke(new object[] {connection, enumCopyOptions, externalTransaction});
        }

        /// <summary>
        /// Null until the setting is first read; after that it caches the result for this instance.
        /// </summary>
        bool? m_checkWorkarounds = null;

        bool EnableNonJalroNiaProviderSupport {
            get {
                // Example: a setting of "2" or "3" gives true and "1" gives false; a missing or
                // non-numeric value leaves false.
                if (m_checkWorkarounds == null) {
                    m_checkWorkarounds = false;

                    string workarounds = ConfigurationManager.AppSettings[WorkAroundsSettingKey];

                    if (workarounds != null) {
                        int workaround;

                        if (int.TryParse(workarounds, out workaround)) {
                            if ((workaround & NonJalroNiaSupportFlag) == 
                                NonJalroNiaSupportFlag) {
                                m_checkWorkarounds = true;
                            }
                        }
                    }
                }
                return (bool) m_checkWorkarounds;
            }
        }

        /// <summary>
        /// Requires the provider assembly's public key token to begin with the same bytes as this
        /// assembly's token, and throws otherwise. If this assembly's token is empty, the length
        /// test and the loop both pass without comparing anything.
        /// </summary>
        void VerifyAssemblyIsMiviTra() {
            byte[] thisToken = this.GetType().Assembly.GetName().GetPublicKeyToken();
            byte[] bulkcopyToken = m_asm.GetName().GetPublicKeyToken();

            // Testing the length first keeps the loop from indexing past the end of a shorter
            // provider token.
            if (thisToken.Length > 0 && (bulkcopyToken == null || bulkcopyToken.Length < thisToken.Length)) {
                throw (Caldevan.Data.Common.DCEM.NonJalroNiaProvidersNotSupported());
            }

            for (int i = 0; i < thisToken.Length; i++) {
                if (thisToken[i] != bulkcopyToken[i]) {
                    throw (Caldevan.Data.Common.DCEM.NonJalroNiaProvidersNotSupported());
                }
            }
        }
        /// <summary>
        /// Returns the type name up to the first "Connection", e.g. "XyzConnection" gives "Xyz";
        /// for a name without it, IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        string GetSuffix(Type connectionType) {
            string connectionTypeName = connectionType.Name;
            return 
                connectionTypeName.Substring(0, connectionTypeName.IndexOf("Connection"));
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Each constructor builds the provider object at once, so a provider lacking the expected
        /// types fails here rather than on first use.
        /// </summary>
        public DbBulkCopy(DbConnection connection) {
            m_bulkcopy = Create(connection);
        }

        public DbBulkCopy(DbConnection connection , DbBulkCopyOptions copyOptions ) {
            m_bulkcopy = Create(connection, copyOptions);
        }

        public DbBulkCopy(DbConnection connection , DbBulkCopyOptions copyOptions, DbTransaction externalTransaction) {
            m_bulkcopy = Create(connection, copyOptions, externalTransaction);
        }

        /// <summary>
        /// Every forwarding member follows one pattern: resolve the provider member by exact
        /// signature on first use, cache it, then invoke it on m_bulkcopy.
        /// </summary>
        public int BatchSize {
            get {
                if (m_get_BatchSize == null) {
                    m_get_BatchSize =
                        GetMethodInfo("get_BatchSize", Type.EmptyTypes);
                }
                return (int) InvokeHelper(m_get_BatchSize);
            }
            set {
                if (m_set_BatchSize == null) {
                    m_set_BatchSize =
                        GetMethodInfo("set_BatchSize", new Type[] {typeof (int)});
                }
                InvokeHelper(m_set_BatchSize, new object[] {value});
            }
        }

        public int BulkCopyTimeout {
            get {
                if (m_get_BulkCopyTimeout == null) {
                    m_get_BulkCopyTimeout =
                        GetMethodInfo("get_BulkCopyTimeout", Type.EmptyTypes);
                }
                return (int) InvokeHelper(m_get_BulkCopyTimeout);
            }
            set {
                if (m_set_BulkCopyTimeout == null) {
                    m_set_BulkCopyTimeout =
                        GetMethodInfo("set_BulkCopyTimeout", new Type[] {typeof (int)});
                }
                InvokeHelper(m_set_BulkCopyTimeout, new object[] {value});
            }
        }

        /// <summary>
        /// The wrapper collection is built once over the provider's collection object and returned
        /// on every later read, so callers share one instance.
        /// </summary>
        public DbBulkCopyColumnMappingCollection ColumnMappings {
            get {
                if (m_columnMappings == null) {
                    if (m_get_ColumnMappings == null) {
                        m_get_ColumnMappings =
                            GetMethodInfo("get_ColumnMappings", Type.EmptyTypes);
                    }
                    m_columnMappings = 
                        new DbBulkCopyColumnMappingCollection(InvokeHelper(m_get_ColumnMappings));
                }
                return m_columnMappings;
            }
        }

        public string DestinationTableName {
            get {
                if (m_get_DestinationTableName == null) {
                    m_get_DestinationTableName =
                        GetMethodInfo("get_DestinationTableName", Type.EmptyTypes);
                }
                return (string) InvokeHelper(m_get_DestinationTableName);
            }
            set {
                if (m_set_DestinationTableName == null) {
                    m_set_DestinationTableName =
                        GetMethodInfo("set_DestinationTableName", new Type[] {typeof (string)});
                }
                InvokeHelper(m_set_DestinationTableName, new object[] {value});
            }
        }

        public int NotifyAfter {
            get {
                if (m_get_NotifyAfter == null) {
                    m_get_NotifyAfter =
                        GetMethodInfo("get_NotifyAfter", Type.EmptyTypes);
                }
                return (int) InvokeHelper(m_get_NotifyAfter);
            }
            set {
                if (m_set_NotifyAfter == null) {
                    m_set_NotifyAfter =
                        GetMethodInfo("set_NotifyAfter", new Type[] {typeof (int)});
                }
                InvokeHelper(m_set_NotifyAfter, new object[] {value});
            }
        }

        public void Close() {
            if (Close_method == null) {
                Close_method =
                    GetMethodInfo("Close", Type.EmptyTypes);
            }

            InvokeHelper(Close_method);
        }

        public void WriteToServer(IDataReader reader) {
            if (WriteToServer_Reader_Method == null) {
                WriteToServer_Reader_Method =
                    GetMethodInfo("WriteToServer", new Type[] { typeof(IDataReader) });
            }

            InvokeHelper(WriteToServer_Reader_Method, new object[] {reader});
        }

        public void WriteToServer(DataTable table) {
            if (WriteToServer_Table_Method == null) {
                WriteToServer_Table_Method = 
                    GetMethodInfo("WriteToServer", new Type[] { typeof(DataTable)});
            }

            InvokeHelper(WriteToServer_Table_Method, new object[]{table});
        }

        public void WriteToServer(DataTable table, DataRowState rowState) {
            if (WriteToServer_Table_RowState_Method == null) {
                WriteToServer_Table_RowState_Method =
                    GetMethodInfo("WriteToServer", new Type[] { typeof(DataTable), typeof(DataRowState)});
            }

            InvokeHelper(WriteToServer_Table_RowState_Method, new object[] { table, rowState });
        }

        public void WriteToServer(DataRow[] rows) {
            if (WriteToServer_Rows_Method == null) {
                WriteToServer_Rows_Method =
                    GetMethodInfo("WriteToServer", new Type[] { typeof(DataRow[]) });
            }

            InvokeHelper(WriteToServer_Rows_Method, new object[] { rows });
        }

        /// <summary>
        /// ToString, Equals and GetHashCode forward to the provider object rather than working on
        /// the wrapper itself.
        /// </summary>
        public override string ToString() {
            if (ToString_method == null) {
                ToString_method =
                    GetMethodInfo("ToString", Type.EmptyTypes);
            }

            return (string) InvokeHelper(ToString_method);
        }

        public override bool Equals(object obj) {
            if (Equals_method == null) {
                Equals_method =
                    GetMethodInfo("Equals", new Type[] { typeof(object) });
            }

            return (bool) InvokeHelper(Equals_method, new object[] {obj});
        }

        public override int GetHashCode() {
            if (GetHashCode_method == null) {
                GetHashCode_method =
                    GetMethodInfo("GetHashCode", Type.EmptyTypes);
            }

            return (int) InvokeHelper(GetHashCode_method);
        }

        /// <summary>
        /// Disposes the provider object and drops the wrapper collection; a later ColumnMappings
        /// read would build a new wrapper from the provider.
        /// </summary>
        public void Dispose() {
            if (Dispose_method == null) {
                Dispose_method =
                    GetMethodInfo("Dispose", Type.EmptyTypes);
            }

            InvokeHelper(Dispose_method);

            m_columnMappings = null;
        }


        /// <summary>
        /// Builds a provider delegate that routes the provider's event into CallBack. For the
        /// argument type it tries {prefix}.{suffix}{event}EventArgs, then ...Args. For the delegate
        /// type it tries ...EventHandler, then ...Handler. It throws if either type is not found.
        /// Each call emits a new dynamic wrapper type.
        /// </summary>
        Delegate CreateDelegate(string eventHandler) {
            string eventArgNameIQ = m_prefix + "." + m_suffix + eventHandler + "EventArgs";
            string eventArgNameOQ = eventArgNameIQ;

            Type eventArgsType = m_asm.GetType(eventArgNameIQ);
            if (eventArgsType == null) {
                eventArgNameOQ = m_prefix + "." + m_suffix + eventHandler + "Args";
                eventArgsType = m_asm.GetType(eventArgNameOQ);
            }
            if (eventArgsType == null) {
                throw(Caldevan.Data.Common.DCEM.UnableToLocateEventArgsClass(eventArgNameIQ, eventArgNameOQ));
            }

            string delegateNameIQ = m_prefix + "." + m_suffix + eventHandler + "EventHandler";
            string delegateNameOQ = delegateNameIQ;

            Type delegateType = m_asm.GetType(delegateNameIQ);
            if (delegateType == null) {
                delegateNameOQ = m_prefix + "." + m_suffix + eventHandler + "Handler";
                delegateType = m_asm.GetType(delegateNameOQ);
            }
            if (delegateType == null) {
                throw (Caldevan.Data.Common.DCEM.UnableToLocateEventHandlerDelegate(eventHandler, delegateNameIQ, delegateNameOQ));
            }

            // The wrapper's OnEvent has the signature (object, provider args), so
            // Delegate.CreateDelegate can bind the provider's delegate type to it; the wrapper
            // instance carries this as its IDbEventCallBack.
            Type typeOfCallBackDelegate = GenerateDynamicCallBack(eventArgsType);


            ConstructorInfo constructorInfo = typeOfCallBackDelegate.GetConstructor(new Type[] { typeof(IDbEventCallBack) });
            object dynamicDelegate = constructorInfo.Invoke(new object[] { this });

            return Delegate.CreateDelegate(delegateType, dynamicDelegate, "OnEvent");
        }

        internal EventHandlerList Events {
            get {
                if (m_events == null){
                    m_events = new EventHandlerList();
                }
                return m_events;
            }
        }

        /// <summary>
        /// Subscribes one generated forwarder to the provider's event on the first add, and
        /// unsubscribes it when the last handler is removed; the caller's handlers are stored
        /// locally, keyed by m_key. Provider events then reach the caller through CallBack and
        /// OnRowsCopied.
        /// </summary>
        public event DbRowsCopiedEventHandler RowsCopied {
            add {
                // A delegate is built on every add, even when a forwarder already exists, because
                // its type is needed for the member lookup.
                Delegate dynamicDelegate = CreateDelegate("RowsCopied");
                m_typeOfRowsCopied = dynamicDelegate.GetType();

                if (m_addRowsCopied == null) {
                    // Tries the provider-prefixed name first, e.g. add_XyzRowsCopied, then falls
                    // back to add_RowsCopied when that lookup throws InvalidOperationException.
                    try {
                        m_addRowsCopied =
                            GetMethodInfo("add_" + m_suffix + "RowsCopied",
                                          new Type[] {m_typeOfRowsCopied});
                    } catch (InvalidOperationException) {
                        m_addRowsCopied =
                            GetMethodInfo("add_RowsCopied",
                                          new Type[] {m_typeOfRowsCopied});
                    }
                }

                // Only the first subscriber attaches a forwarder to the provider, so the provider
                // makes one callback however many handlers are added.
                if (m_rowsCopiedForwarder == null) {
                    InvokeHelper(m_addRowsCopied, new Object[] {dynamicDelegate});
                    m_rowsCopiedForwarder = dynamicDelegate;
                }

                Events.AddHandler(m_key,value);
            }
            remove {
                Delegate dynamicDelegate = CreateDelegate("RowsCopied");
                m_typeOfRowsCopied = dynamicDelegate.GetType();

                if (m_removeRowsCopied == null) {
                    try {
                        m_removeRowsCopied =
                            GetMethodInfo("remove_" + m_suffix + "RowsCopied",
                                          new Type[] {m_typeOfRowsCopied});
                    } catch (InvalidOperationException) {
                        m_removeRowsCopied =
                            GetMethodInfo("remove_RowsCopied",
                                          new Type[] {m_typeOfRowsCopied});
                    }
                }
                // The forwarder is detached only once no handler remains under m_key. The stored
                // forwarder, not the newly built delegate, is passed on unsubscribe, because a
                // fresh wrapper instance would not match the one the provider holds.
                Events.RemoveHandler(m_key,value);
                if (Events[m_key] == null) {
                    InvokeHelper(m_removeRowsCopied, new Object[] { m_rowsCopiedForwarder });
                    m_rowsCopiedForwarder = null;
                }
            }
        }

        /// <summary>
        /// Called by the emitted OnEvent; it dispatches on the runtime name of the argument type,
        /// so any type whose name contains "RowsCopied" raises RowsCopied.
        /// </summary>
        public void CallBack(object sender, EventArgs eventArgs) {
            if (eventArgs.GetType().Name.Contains("RowsCopied")) {
                OnRowsCopied(sender, eventArgs);
            }
        }

        /// <summary>
        /// Raises the combined handler from Events with this wrapper as sender; because the
        /// provider args are wrapped, a handler that sets Abort writes through to the provider's
        /// args.
        /// </summary>
        void OnRowsCopied(object sender, EventArgs eventArgs) {
            DbRowsCopiedEventHandler handler = (DbRowsCopiedEventHandler) Events[m_key];
            if (handler != null) {
                handler(this, new DbRowsCopiedEventArgs(eventArgs));
            }
        }

        /// <summary>
        /// Emits a new run-only dynamic assembly, named after the args type plus "Wrapper" and
        /// versioned like this assembly. It holds a public class with a private IDbEventCallBack
        /// field and a constructor that stores its argument there. Its OnEvent(object, args) method
        /// passes both arguments to that field's CallBack.
        /// </summary>
        Type GenerateDynamicCallBack(Type delegateArgs) {
            string wrapper = "Wrapper";
            string typeName = delegateArgs.Name + wrapper;
            AssemblyName an = new AssemblyName();
            an.Version = this.GetType().Assembly.GetName().Version;
            an.Name = typeName;

            AssemblyBuilder assemblyBuilder =
                System.AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);

            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(typeName);
            TypeBuilder typeBuilder = moduleBuilder.DefineType(typeName, TypeAttributes.Public);

            // create backing field
            FieldBuilder fbCallBack = typeBuilder.DefineField("m_fakeCallBack",
                                                              typeof (IDbEventCallBack), FieldAttributes.Private);

            // create a constructor that takes an IDbEventCallBack
            ConstructorBuilder constructor =
                typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] {typeof (IDbEventCallBack)});

            ILGenerator il = constructor.GetILGenerator();

            // Call the base constructor (object class)
            il.Emit(OpCodes.Ldarg_0);
            // The object base constructor is called before the field is stored, as a compiled C#
            // constructor does.
            il.Emit(OpCodes.Call, typeof (object).GetConstructor(Type.EmptyTypes));

            il.Emit(OpCodes.Ldarg_0); // set item
            il.Emit(OpCodes.Ldarg_1); // to arg0
            il.Emit(OpCodes.Stfld, fbCallBack); // this.m_fakeCallBack = value
            il.Emit(OpCodes.Ret);

            MethodBuilder methodBuilder = 
                typeBuilder.DefineMethod("OnEvent", MethodAttributes.Public, CallingConventions.Standard,
                                         typeof(void), new Type[] {typeof(object), delegateArgs});

            il = methodBuilder.GetILGenerator();

            // Loads the stored callback, then the sender and the args, and calls CallBack through
            // the interface; the args object is passed unchanged as CallBack's EventArgs
            // parameter.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, fbCallBack);
            il.Emit(OpCodes.Ldarg_1); // first arg
            il.Emit(OpCodes.Ldarg_2); // second arg
            il.Emit(OpCodes.Callvirt, typeof (IDbEventCallBack).GetMethod("CallBack"));
            il.Emit(OpCodes.Ret);

            return typeBuilder.CreateType();
        }
        #endregion

        #region Internal members

        /// <summary>
        /// Exposes the provider object. Setting it changes the target of later forwarded calls,
        /// while the cached MethodInfo fields keep the members of the type found by Create.
        /// </summary>
        public Object Internal {
            get {
                return m_bulkcopy;
            }
            set {
                m_bulkcopy = value;
            }
        }

        /// <summary>
        /// With types, GetMethod matches that exact signature. With none, including
        /// Type.EmptyTypes, it matches by name only, and reflection throws AmbiguousMatchException
        /// if the name is overloaded. A missing member raises the MethodNotSupported error.
        /// </summary>
        public MethodInfo GetMethodInfo(string name, params Type[] types) {
            MethodInfo mi = null;
            if (types.Length > 0) {
                mi = m_bulkCopyType.GetMethod(name, types);
            }
            else {
                mi = m_bulkCopyType.GetMethod(name);
            }
            if (mi == null) {
                throw (Caldevan.Data.Common.DCEM.MethodNotSupported(m_bulkCopyType.ToString(), name));
            }
            return mi;
        }

        /// <summary>
        /// Static members are invoked with a null target, and a TargetInvocationException is
        /// unwrapped so callers see the provider's own exception.
        /// </summary>
        public object InvokeHelper(MethodInfo method, params object[] args) {
            if (method == null) {
                throw (MiviTra.Common.ExceptionHelper.CreateArgumentNullExceptionWithParam("method"));
            }
            try {
                if (method.IsStatic) {
                    return method.Invoke(null, args);
                }
                else {
                    return method.Invoke(m_bulkcopy, args);
                }
            } catch (TargetInvocationException e) {
                throw e.InnerException;
            }
        }

        #endregion
    }


    /// <summary>
    /// Either wraps a provider's event-args object and forwards Abort and RowsCopied to it by
    /// reflection, or keeps both values in local fields when built from a count or from null.
    /// </summary>
    public class DbRowsCopiedEventArgs : EventArgs {
        #region Private Members
        long m_rowsCopied;
        bool m_abort;
        Type m_type = null;
        MethodInfo m_m_getAbort = null;
        MethodInfo m_m_setAbort = null;
        MethodInfo m_m_getRowsCopied = null;
        Object m_ddmEvents;

        #endregion
        /// <summary>
        /// A null value leaves m_type null, and the properties then use the local fields.
        /// </summary>
        public DbRowsCopiedEventArgs(object value) {
            m_ddmEvents = value;
            if (m_ddmEvents != null) {
                m_type = m_ddmEvents.GetType();
            }
        }
        public DbRowsCopiedEventArgs(long rowsCopied) {
            m_rowsCopied = rowsCopied;
        }

        #region Public Members

        public bool Abort {
            get {
                if (m_ddmEvents != null) {
                    if (m_m_getAbort == null) {
                        m_m_getAbort = GetMethodInfo("get_Abort", Type.EmptyTypes);
                    }
                    return (bool)InvokeHelper(m_m_getAbort);
                }
                return m_abort;
            }
            set {
                if (m_ddmEvents != null) {
                    if (m_m_setAbort == null) {
                        m_m_setAbort = GetMethodInfo("set_Abort", new Type[] { typeof(bool) });
                    }
                    InvokeHelper(m_m_setAbort, new object[] { value });
                    return;
                }
                    
                m_abort = value;
            }
        }

        public long RowsCopied {
            get {
                if (m_ddmEvents != null) {
                    if (m_m_getRowsCopied == null) {
                        m_m_getRowsCopied = GetMethodInfo("get_RowsCopied", Type.EmptyTypes);
                    }
                    // The provider may report the count as int or long. A boxed int cannot be
                    // unboxed to long directly, so it is unboxed as int and widened; e.g. a boxed
                    // 500 gives 500L.
                    object o = InvokeHelper(m_m_getRowsCopied);
                    if (o is int) {
                        return (int)o;
                    }
                    return (long)o;
                }
                return m_rowsCopied;
            }
        }

        #endregion
    #region Internal Members

        public Object Internal {
            get {
                return m_ddmEvents;
            }
            set {
                m_ddmEvents = value;
            }
        }

        /// <summary>
        /// Same lookup and invoke rules as DbBulkCopy's helpers, applied to the wrapped event-args
        /// object.
        /// </summary>
        public MethodInfo GetMethodInfo(string name, params Type[] types) {
            MethodInfo mi = null;
            if (types.Length > 0) {
                mi = m_type.GetMethod(name, types);
            } else {
                mi = m_type.GetMethod(name);
            }
            if (mi == null) {
                throw (Caldevan.Data.Common.DCEM.MethodNotSupported(m_type.ToString(), name));
            }
            return mi;
        }

        public object InvokeHelper(MethodInfo method, params object[] args) {
            if (method == null) {
                throw (MiviTra.Common.ExceptionHelper.CreateArgumentNullExceptionWithParam("method"));
            }
            try {
                if (method.IsStatic) {
                    return method.Invoke(null, args);
                }
                else {
                    return method.Invoke(m_ddmEvents, args);
                }
            } catch (TargetInvocationException e) {
                throw e.InnerException;
            }
        }
        #endregion

    }
}
