/*
 * Ordered list of column mappings that enforces two rules. First, no edits while a write is
 * running, as flagged by PsqlBulkCopy through WritingToServer. Second, every added mapping must
 * have the same MappingType as the first one accepted. mappingType holds that shared kind and
 * returns to Forward, meaning none yet, when the list is cleared or emptied by removal.
 */
using System;
using System.Collections;
using System.Data;
using Core.Common;


namespace Caldevan.Data.SqlClient
{
    public sealed class PsqlBulkCopyColumnMappingCollection : CollectionBase
    {
        internal const string RevisionTag = "$Revision$";
        internal bool writingToServer;
        internal CursorType mappingType = CursorType.Forward;


        internal PsqlBulkCopyColumnMappingCollection()
            : base()
        {
        }

        /// <summary>
        /// Both checks run before insertion, so a rejected mapping leaves the list unchanged. A
        /// null argument throws NullReferenceException when MappingType is read.
        /// </summary>
        public PsqlBulkCopyColumnMapping Add(PsqlBulkCopyColumnMapping bulkCopyColumnMapping)
        {
            ValidateCollectionChange();
            ValidateSqlBulkCopyColumnMappingType(bulkCopyColumnMapping.MappingType);
            InnerList.Add(bulkCopyColumnMapping);
            return bulkCopyColumnMapping;
        }

        public PsqlBulkCopyColumnMapping Add(Int32 sourceOrdinal, Int32 destinationOrdinal)
        {
            PsqlBulkCopyColumnMapping columnMapping = new PsqlBulkCopyColumnMapping(sourceOrdinal, destinationOrdinal);
            return Add(columnMapping);
        }
        public PsqlBulkCopyColumnMapping Add(Int32 sourceOrdinal, String destinationColumn)
        {
            PsqlBulkCopyColumnMapping columnMapping = new PsqlBulkCopyColumnMapping(sourceOrdinal, destinationColumn);
            return Add(columnMapping);
        }
        public PsqlBulkCopyColumnMapping Add(String sourceColumn, Int32 destinationOrdinal)
        {
            PsqlBulkCopyColumnMapping columnMapping = new PsqlBulkCopyColumnMapping(sourceColumn, destinationOrdinal);
            return Add(columnMapping);
        }
        public PsqlBulkCopyColumnMapping Add(String sourceColumn, String destinationColumn)
        {
            PsqlBulkCopyColumnMapping columnMapping = new PsqlBulkCopyColumnMapping(sourceColumn, destinationColumn);
            return Add(columnMapping);
        }

        /// <summary>
        /// This new Clear is not virtual, so the in-progress check and the kind reset only run when
        /// it is called through this type.
        /// </summary>
        public void Clear()
        {
            ValidateCollectionChange();
            base.Clear();
            mappingType = CursorType.Forward;
        }

        public bool Contains(PsqlBulkCopyColumnMapping value)
        {
            return (-1 != InnerList.IndexOf(value));
        }

        public void CopyTo(PsqlBulkCopyColumnMapping[] array, Int32 index)
        {
            InnerList.CopyTo(array, index);
        }

        public Int32 IndexOf(PsqlBulkCopyColumnMapping value)
        {
            return InnerList.IndexOf(value);
        }

        /// <summary>
        /// Same checks as Add. The inner ArrayList enforces the index range.
        /// </summary>
        public void Insert(Int32 index, PsqlBulkCopyColumnMapping value)
        {
            ValidateCollectionChange();
            ValidateSqlBulkCopyColumnMappingType(value.MappingType);
            InnerList.Insert(index, value);
        }

        /// <summary>
        /// Removing a mapping that is not in the list does nothing. Only an empty list resets the
        /// kind, so removing all but one mapping keeps the original kind.
        /// </summary>
        public void Remove(PsqlBulkCopyColumnMapping value)
        {
            ValidateCollectionChange();
            InnerList.Remove(value);

            if(InnerList.Count == 0) {
                mappingType = CursorType.Forward;
            }
        }

        /// <summary>
        /// CollectionBase.RemoveAt throws ArgumentOutOfRangeException for a bad index before the
        /// reset check is reached.
        /// </summary>
        public void RemoveAt(Int32 index)
        {
            ValidateCollectionChange();
            base.RemoveAt(index);

            if(InnerList.Count == 0) {
                mappingType = CursorType.Forward;
            }
        }


        /// <summary>
        /// Read-only. Replacing an entry has to go through RemoveAt and Insert so the checks apply.
        /// </summary>
        public PsqlBulkCopyColumnMapping this[Int32 index]
        {
            get {
                return (PsqlBulkCopyColumnMapping)List[index];
            }
        }

        private void ValidateCollectionChange()
        {
            if(writingToServer)
                throw CommonHelper.BulkCopyInProgressChangesProhibited();
        }

        /// <summary>
        /// A mapping still tagged Forward has an unset side and is always rejected. The first
        /// accepted mapping fixes the kind. For example, after Add(0, 1), which is Static, Add("a",
        /// "b"), which is Unspecified, throws the non-uniform error.
        /// </summary>
        private void ValidateSqlBulkCopyColumnMappingType(CursorType mapping)
        {
            if(mapping == CursorType.Forward) {
                throw CommonHelper.BulkCopyUndefinedColumnMapping();
            }
            else if(mappingType == CursorType.Forward) {
                mappingType = mapping;
            }
            else if(mappingType != mapping) {
                throw CommonHelper.BulkCopyNonUniformColumnMapping();
            }
        }

        /// <summary>
        /// Write-only. The WriteToServer overloads set it true before writing and false in their
        /// finally blocks.
        /// </summary>
        internal bool WritingToServer {
            set { writingToServer = value; }
        }
    }
}
