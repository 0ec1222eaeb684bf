/*
 * Mutable state for one SELECT statement being built: fragments for select, from, where, group by
 * and order by, plus the distinct flag, limit, column-name map, join list and outer-node map.
 * Select and From exist from construction. Where, GroupBy, OrderBy and OuterNodes are created the
 * first time they are read. That lets callers append without null checks, but it also means
 * reading one of them leaves an empty fragment behind rather than null.
 */
using System;
using System.Collections.Generic;

namespace MiviTra.Common.Entity {
    internal abstract partial class EntityBase : EntityOptions {
        
        private bool isDistinct;
        
        private Dictionary<String, SchemaNode> columnsByName;
        
        private bool isComplete;
        
        private List<SchemaNode> joinNodes;
        
        private List<SchemaNode> fromNodes;
        
        private Dictionary<SchemaNode, bool> outerNodes;
        
        private EntityWithFlagBase limit;
        
        private CompositeNode wherePart;

        private CompositeNode groupByPart;

        private CompositeNode orderByPart;

        private bool isMarked;
        
        /// <summary>
        /// Created up front, unlike the where, group by and order by parts, so these two are never
        /// null.
        /// </summary>
        private CompositeNode selectPart = new CompositeNode();
        
        private CompositeNode fromPart = new CompositeNode();
        
        internal Boolean IsDistinct {
            get {
                return isDistinct;;
            }
            set {
                isDistinct = value;;
            }
        }
        
        /// <summary>
        /// Not created lazily. It stays null until a caller assigns it, so readers must handle
        /// null.
        /// </summary>
        internal Dictionary<String, SchemaNode> ColumnsByName {
            get {
                return columnsByName;;
            }
            set {
                columnsByName = value;;
            }
        }
        
        internal List<SchemaNode> JoinNodes {
            get {
                return joinNodes;;
            }
            set {
                joinNodes = value;;
            }
        }
        
        /// <summary>
        /// Has no setter. The only way to get the map is this getter, which creates it the first
        /// time.
        /// </summary>
        internal Dictionary<SchemaNode, Boolean> OuterNodes {
            get {
                if ((outerNodes == null)) {
                    outerNodes = new Dictionary<SchemaNode, Boolean>();
                }
                return outerNodes;;
            }
        }
        
        /// <summary>
        /// Holds the wrapper built by the manifest's CreateTypeUsageFromSize or
        /// CreateTypeUsageFromType, or null when no limit is set.
        /// </summary>
        internal EntityWithFlagBase Limit {
            get {
                return limit;;
            }
            set {
                limit = value;;
            }
        }

        internal CompositeNode SelectPart => selectPart;

        internal CompositeNode FromPart => fromPart;

        internal CompositeNode WherePart {
            get {
                if ((wherePart == null)) {
                    wherePart = new CompositeNode();
                }
                return wherePart;;
            }
        }
        
        internal CompositeNode GroupByPart {
            get {
                if ((groupByPart == null)) {
                    groupByPart = new CompositeNode();
                }
                return groupByPart;;
            }
        }
        
        public CompositeNode OrderByPart  {
            get {
                if ((orderByPart == null)) {
                    orderByPart = new CompositeNode();
                }
                return orderByPart;;
            }
        }

        protected EntityBase() {
        }
    }
}
