/*
 * Represents one source-to-destination column mapping in two modes: holding names and ordinals
 * locally, or wrapping a provider's mapping object whose members it calls by reflection. Each
 * property goes through the wrapped object when one exists and otherwise uses its own fields.
 * CreateInternal turns a locally built mapping into a provider object: it finds the provider type
 * from the name of a seed object and picks the constructor according to which ordinals are set.
 * From then on, all property access goes to the provider object.
 */
namespace Caldevan.Data.Common {
    using System;
    using System.Reflection;

    public class DbBulkCopyColumnMapping {
        #region Private Members

        string m_sourceColumn;
        string m_destinationColumn;
        /// <summary>
        /// A value of -1 marks an ordinal as unset, and CreateInternal then uses the matching
        /// column name instead.
        /// </summary>
        int m_sourceOrdinal = -1;
        int m_destinationOrdinal = -1;

        MethodInfo m_m_getDestinationColumn = null;
        MethodInfo m_m_setDestinationColumn = null;
        MethodInfo m_m_getDestinationOrdinal = null;
        MethodInfo m_m_setDestinationOrdinal = null;
        MethodInfo m_m_getSourceColumn = null;
        MethodInfo m_m_setSourceColumn = null;
        MethodInfo m_m_getSourceOrdinal = null;
        MethodInfo m_m_setSourceOrdinal = null;

        object m_bulkCopyColumnMapping = null;
        Type m_type = null;

        #endregion

        /// <summary>
        /// Wrapping constructor; a null value gives a mapping with no provider object and all local
        /// fields at their defaults.
        /// </summary>
        public DbBulkCopyColumnMapping(Object value) {
            m_bulkCopyColumnMapping = value;
            if (m_bulkCopyColumnMapping != null) {
                m_type = m_bulkCopyColumnMapping.GetType();
            } else {
                m_type = null;
            }
        }

        /// <summary>
        /// Each local constructor sets one source value and one destination value, leaving the
        /// other of each pair null or -1. That choice decides which constructor CreateInternal
        /// looks for later.
        /// </summary>
        public DbBulkCopyColumnMapping(string sourceColumn, string destinationColumn) {
            m_sourceColumn = sourceColumn;
            m_destinationColumn = destinationColumn;
        }

        public DbBulkCopyColumnMapping(int sourceColumnOrdinal, string destinationColumn) {
            m_sourceOrdinal = sourceColumnOrdinal;
            m_destinationColumn = destinationColumn;
        }

        public DbBulkCopyColumnMapping(string sourceColumn, int destinationOrdinal) {
            m_sourceColumn = sourceColumn;
            m_destinationOrdinal = destinationOrdinal;
        }

        public DbBulkCopyColumnMapping(int sourceColumnOrdinal, int destinationOrdinal) {
            m_sourceOrdinal = sourceColumnOrdinal;
            m_destinationOrdinal = destinationOrdinal;
        }

        #region Public Members

        /// <summary>
        /// Once a provider object is wrapped, both getter and setter go to it, and the local field
        /// is neither read nor kept in step; the other three properties work the same way.
        /// </summary>
        public string DestinationColumn {
            get {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_getDestinationColumn == null) {
                        m_m_getDestinationColumn = GetMethodInfo("get_DestinationColumn", Type.EmptyTypes);
                    }
                    return (string) InvokeHelper(m_m_getDestinationColumn);
                }
                return m_destinationColumn;
            }
            set {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_setDestinationColumn == null) {
                        m_m_setDestinationColumn = GetMethodInfo("set_DestinationColumn", new Type[]{typeof(string)});
                    }
                    InvokeHelper(m_m_setDestinationColumn, new object[]{value});
                    return;
                }
                m_destinationColumn = value;
            }
        }

        public int DestinationOrdinal {
            get {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_getDestinationOrdinal == null) {
                        m_m_getDestinationOrdinal = GetMethodInfo("get_DestinationOrdinal", Type.EmptyTypes);
                    }
                    return (int)InvokeHelper(m_m_getDestinationOrdinal);
                }
                return m_destinationOrdinal;
            }
            set {
                if (m_bulkCopyColumnMapping != null){
                    if (m_m_setDestinationOrdinal == null) {
                        m_m_setDestinationOrdinal = GetMethodInfo("set_DestinationOrdinal", new Type[] { typeof(int) });
                    }
                    InvokeHelper(m_m_setDestinationOrdinal, new object[] { value });
                    return;
                }
                m_destinationOrdinal = value;
            }
        }

        public string SourceColumn {
            get {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_getSourceColumn == null) {
                        m_m_getSourceColumn = GetMethodInfo("get_SourceColumn", Type.EmptyTypes);
                    }
                    return (string)InvokeHelper(m_m_getSourceColumn);
                }
                return m_sourceColumn;
            }
            set {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_setSourceColumn == null) {
                        m_m_setSourceColumn = GetMethodInfo("set_SourceColumn", new Type[] { typeof(string) });
                    }
                    InvokeHelper(m_m_setSourceColumn, new object[] { value });
                    return;
                }
                m_sourceColumn = value;
            }
        }

        public int SourceOrdinal {
            get {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_getSourceOrdinal == null) {
                        m_m_getSourceOrdinal = GetMethodInfo("get_SourceOrdinal", Type.EmptyTypes);
                    }
                    return (int)InvokeHelper(m_m_getSourceOrdinal);
                }
                return m_sourceOrdinal;
            }
            set {
                if (m_bulkCopyColumnMapping != null) {
                    if (m_m_setSourceOrdinal == null) {
                        m_m_setSourceOrdinal = GetMethodInfo("set_SourceOrdinal", new Type[] { typeof(int) });
                    }
                    InvokeHelper(m_m_setSourceOrdinal, new object[] { value });
                    return;
                }
                m_sourceOrdinal = value;
            }
        }

        /// <summary>
        /// Appends the provider mapping's text in parentheses when one is wrapped.
        /// </summary>
        public override string ToString() {
            if (m_bulkCopyColumnMapping != null) {
                return base.ToString() + " (" + m_bulkCopyColumnMapping.ToString() + ")";
            }
            return base.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the wrapped object unchanged if one exists, or null for a null seed. Otherwise
        /// it builds a provider object, stores it and returns it. It returns null if the provider
        /// type or a matching constructor is absent.
        /// </summary>
        public object CreateInternal(object seed) {
            m_type = (m_bulkCopyColumnMapping != null) ? m_bulkCopyColumnMapping.GetType() : null;
            if (seed == null || m_bulkCopyColumnMapping != null) {
                return m_bulkCopyColumnMapping;
            }

            Type seedType = seed.GetType();
            string seedName = seedType.Name;
            string prefix = "";

            // The longest name is tested first because each later name is contained in the earlier
            // ones. For example, seed type XyzBulkCopyColumnMappingCollection gives prefix "Xyz",
            // not "XyzColumnMappingCollection". If no name matches, prefix stays empty.
            if (seedName.Contains("BulkCopyColumnMappingCollection")) {
                prefix = seedName.Replace("BulkCopyColumnMappingCollection", "");
            } else if (seedName.Contains("BulkCopyColumnMapping")) {
                prefix = seedName.Replace("BulkCopyColumnMapping", "");
            } else if (seedName.Contains("BulkCopy")) {
                prefix = seedName.Replace("BulkCopy", "");
            } else if (seedName.Contains("Connection")) {
                prefix = seedName.Replace("Connection", "");
            }

            // The mapping type is looked up in the seed's own assembly and namespace, e.g.
            // Ns.XyzBulkCopyColumnMapping.
            string typecmap = seedType.Namespace + "." + prefix + "BulkCopyColumnMapping";
            m_type = seedType.Assembly.GetType(typecmap);
            if (m_type == null) {
                return null;
            }

            object[] values;

            // Example: a mapping built as (2, "Target") has m_sourceOrdinal 2 and
            // m_destinationOrdinal -1, so values becomes {2, "Target"} and the (int, string)
            // constructor is sought.
            if (m_sourceOrdinal == -1) {
                if (m_destinationOrdinal == -1) {
                    values = new object[] { m_sourceColumn,m_destinationColumn };
                } else {
                    values = new object[] { m_sourceColumn, m_destinationOrdinal };
                }
            } else {
                if (m_destinationOrdinal == -1) {
                    values = new object[] { m_sourceOrdinal, m_destinationColumn };
                } else {
                    values = new object[] { m_sourceOrdinal, m_destinationOrdinal };
                }
            }


            // Parameter types come from the runtime types of the values, so a null column name
            // makes Type.GetTypeArray throw ArgumentNullException.
            Type[] types = Type.GetTypeArray(values);

            ConstructorInfo constructorInfo = m_type.GetConstructor(types);

            if (constructorInfo == null) {
                return null;
            }

            m_bulkCopyColumnMapping = constructorInfo.Invoke(values);

            return m_bulkCopyColumnMapping;
        }

        #region Internal Members

        /// <summary>
        /// Replacing the wrapped object also resets m_type and clears every cached MethodInfo, so
        /// later property calls resolve members on the new object's type.
        /// </summary>
        public Object Internal {
            get {
                return m_bulkCopyColumnMapping;
            }
            set {
                m_bulkCopyColumnMapping = value;
                m_type = (value != null) ? value.GetType() : null;
                m_m_getDestinationColumn = m_m_setDestinationColumn = null;
                m_m_getDestinationOrdinal = m_m_setDestinationOrdinal = null;
                m_m_getSourceColumn = m_m_setSourceColumn = null;
                m_m_getSourceOrdinal = m_m_setSourceOrdinal = null;
            }
        }

        /// <summary>
        /// Resolves by exact signature when types are given, else by name only; a missing member
        /// raises the MethodNotSupported error. The properties call it only while a provider object
        /// is wrapped, which is when m_type has been set.
        /// </summary>
        public MethodInfo GetMethodInfo(string name, params Type[] types) {
            MethodInfo mi = null;
            if (types.Length > 0) {
                mi = m_type.GetMethod(name, types);
            }
            else {
                mi = m_type.GetMethod(name);
            }
            if (mi == null) {
                throw (Caldevan.Data.Common.DCEM.MethodNotSupported(m_type.ToString(), name));
            }
            return mi;
        }

        /// <summary>
        /// Invokes on the wrapped mapping, or with a null target for static members, and rethrows
        /// the inner exception of a TargetInvocationException.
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
                    return method.Invoke(m_bulkCopyColumnMapping, args);
                }
            } catch (TargetInvocationException e) {
                throw e.InnerException;
            }
        }
        #endregion
    }
}
