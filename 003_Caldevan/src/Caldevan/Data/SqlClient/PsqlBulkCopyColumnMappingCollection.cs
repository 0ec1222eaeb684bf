/*
 * Keeps an ordered list of column mappings on top of CollectionBase. Every changing member first
 * calls AssertWriteAccess, which throws while the owning bulk copy has set WritingToServer. Add
 * and Insert also pass the mapping's kind to ValidateCollectionMap. That rejects incomplete
 * mappings, lets the first accepted mapping fix the kind for the whole collection, and rejects any
 * later mapping of another kind. Clear, or removing the last entry, resets the kind so a different
 * kind can be used.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    /// <exclude/>
    public sealed class PsqlBulkCopyColumnMappingCollection : CollectionBase
    {
        internal const string RevisionTag = "$Revision$";

        internal bool isWriting = false;
        /// <summary>
        /// Stays None until the first mapping is accepted, and is reset when the list becomes
        /// empty.
        /// </summary>
        internal ConnectionPhase mappingKind = ConnectionPhase.None;

        internal PsqlBulkCopyColumnMappingCollection()
        {

        }

        /// <exclude/>
        public PsqlBulkCopyColumnMapping Add(PsqlBulkCopyColumnMapping bulkCopyColumnMapping)
        {
            // The write check comes first, so a call made during a copy throws before mappingKind
            // can change.
            AssertWriteAccess();
            ValidateCollectionMap(bulkCopyColumnMapping.MappingType);

            InnerList.Add(bulkCopyColumnMapping);
            return bulkCopyColumnMapping;
        }

        /// <exclude/>
        public PsqlBulkCopyColumnMapping Add(int sourceOrdinal, int destinationOrdinal)
        {
            // The mapping constructor rejects negative ordinals before anything is added.
            PsqlBulkCopyColumnMapping bulkCopyColumnMapping = new PsqlBulkCopyColumnMapping(sourceOrdinal, destinationOrdinal);
            return Add(bulkCopyColumnMapping);
        }

        /// <exclude/>
        public PsqlBulkCopyColumnMapping Add(int sourceOrdinal, string destinationColumn)
        {
            PsqlBulkCopyColumnMapping bulkCopyColumnMapping = new PsqlBulkCopyColumnMapping(sourceOrdinal, destinationColumn);
            return Add(bulkCopyColumnMapping);
        }

        /// <exclude/>
        public PsqlBulkCopyColumnMapping Add(string sourceColumn, int destinationOrdinal)
        {
            PsqlBulkCopyColumnMapping bulkCopyColumnMapping = new PsqlBulkCopyColumnMapping(sourceColumn, destinationOrdinal);
            return Add(bulkCopyColumnMapping);
        }

        /// <exclude/>
        public PsqlBulkCopyColumnMapping Add(string sourceColumn, string destinationColumn)
        {
            PsqlBulkCopyColumnMapping bulkCopyColumnMapping = new PsqlBulkCopyColumnMapping(sourceColumn, destinationColumn);
            return Add(bulkCopyColumnMapping);
        }

        /// <exclude/>
        public void Clear()
        {
            AssertWriteAccess();

            base.Clear();
            mappingKind = ConnectionPhase.None;
        }

        /// <exclude/>
        public bool Contains(PsqlBulkCopyColumnMapping value)
        {
            // The mapping class does not override Equals, so this matches by reference, and an
            // equal-looking new mapping is not found.
            return (-1 != InnerList.IndexOf(value));
        }

        /// <exclude/>
        public void CopyTo(PsqlBulkCopyColumnMapping[] array, int index)
        {
            InnerList.CopyTo(array, index);
        }

        /// <exclude/>
        public int IndexOf(PsqlBulkCopyColumnMapping value)
        {
            return InnerList.IndexOf(value);
        }

        /// <exclude/>
        public void Insert(int index, PsqlBulkCopyColumnMapping value)
        {
            AssertWriteAccess();
            // Validated the same way as Add, so an inserted mapping must match the kind already
            // fixed.
            ValidateCollectionMap(value.MappingType);

            InnerList.Insert(index, value);
        }

        /// <exclude/>
        public void Remove(PsqlBulkCopyColumnMapping value)
        {
            AssertWriteAccess();

            // Removing an item that is not in the list changes nothing. The kind is only reset
            // once the list is empty, because every remaining entry shares it.
            InnerList.Remove(value);
            if (InnerList.Count == 0)
            {
                mappingKind = ConnectionPhase.None;
            }
        }

        /// <exclude/>
        public void RemoveAt(int index)
        {
            AssertWriteAccess();

            base.RemoveAt(index);
            if (InnerList.Count == 0)
            {
                mappingKind = ConnectionPhase.None;
            }
        }

        /// <exclude/>
        public PsqlBulkCopyColumnMapping this[int index]
        {
            // Read-only, so replacing an entry means Remove or RemoveAt followed by Insert, which
            // keeps every entry validated.
            get { return (PsqlBulkCopyColumnMapping)List[index]; }
        }

        private void AssertWriteAccess()
        {
            if (isWriting)
            {
                throw ErrorFactory.InvalidOperationInsideEvent();
            }
        }

        /// <summary>
        /// For example, after Add(0, 1) fixes the kind as Pending, Add("a", "b") (Faulted) throws
        /// CannotMixSchemaAndNonSchemaBasedColumnMapping. A mapping of kind None is always
        /// rejected.
        /// </summary>
        private void ValidateCollectionMap(ConnectionPhase mapType)
        {
            if (mapType == ConnectionPhase.None)
            {
                throw ErrorFactory.InvalidBulkLoadColumnMapping();
            }
            else if (this.mappingKind == ConnectionPhase.None)
            {
                this.mappingKind = mapType;
            }
            else if (this.mappingKind != mapType)
            {
                throw ErrorFactory.CannotMixSchemaAndNonSchemaBasedColumnMapping();
            }
        }

        internal bool WritingToServer
        {
            // Write-only; PsqlBulkCopy sets it to true before each write and back to false in its
            // finally block.
            set { isWriting = value; }
        }
    }

}
