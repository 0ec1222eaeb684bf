using System.Collections.Generic;

namespace MiviTra.Common.Entity {
    internal abstract partial class EntityBase {

        /// <summary>The extents named in the FROM clause.</summary>
        internal List<SchemaNode> FromNodes {
            get {
                if (fromNodes == null) {
                    fromNodes = new List<SchemaNode>();
                }
                return fromNodes;
            }
        }

        /// <summary>The statement is the outermost one, so its ORDER BY is kept.</summary>
        internal bool IsMarked {
            get { return isMarked; }
            set { isMarked = value; }
        }

        /// <summary>The output columns were renamed, so ColumnsByName holds the new names.</summary>
        internal bool IsComplete {
            get { return isComplete; }
            set { isComplete = value; }
        }
    }
}
