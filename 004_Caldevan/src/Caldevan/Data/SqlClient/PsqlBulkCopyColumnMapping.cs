/*
 * One pairing of a source column with a destination column, where each side is given either by
 * ordinal or by name. Setting one form clears the other: the ordinal goes back to -1, or the name
 * to null. MappingType encodes which of the four combinations is in use as a CursorType value, and
 * the collection uses it to require that all its mappings share one combination.
 */
using System;
using System.Data;
using Core.Common;


namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Defines the mapping of a column between a data source and a destination table.
    /// </summary>
    public sealed class PsqlBulkCopyColumnMapping
    {
        internal const string RevisionTag = "$Revision$";

        private String _destinationColumnName;
        private Int32 _destinationColumnOrdinal;
        private String _sourceColumnName;
        private Int32 _sourceColumnOrdinal;
        private CursorType _mappingType;


        /// <summary>
        /// Both ordinals start at -1 with no names, and the Forward tag means the kind is still
        /// undecided. MappingType derives the kind later from whatever sides have been set.
        /// </summary>
        public PsqlBulkCopyColumnMapping()
        {
            _sourceColumnOrdinal = -1;
            _destinationColumnOrdinal = -1;
            _mappingType = CursorType.Forward;
        }

        /// <summary>
        /// Each constructor fixes its kind directly: ordinal to ordinal is Static, ordinal to name
        /// Dynamic, name to ordinal Keyset, and name to name Unspecified. Assigning through the
        /// properties applies their checks, so a negative ordinal throws here.
        /// </summary>
        public PsqlBulkCopyColumnMapping(Int32 sourceOrdinal, Int32 destinationOrdinal)
        {
            SourceOrdinal = sourceOrdinal;
            DestinationOrdinal = destinationOrdinal;
            _mappingType = CursorType.Static;
        }
        public PsqlBulkCopyColumnMapping(Int32 sourceOrdinal, String destinationColumn)
        {
            SourceOrdinal = sourceOrdinal;
            DestinationColumn = destinationColumn;
            _mappingType = CursorType.Dynamic;
        }
        public PsqlBulkCopyColumnMapping(String sourceColumn, Int32 destinationOrdinal)
        {
            SourceColumn = sourceColumn;
            DestinationOrdinal = destinationOrdinal;
            _mappingType = CursorType.Keyset;
        }
        public PsqlBulkCopyColumnMapping(String sourceColumn, String destinationColumn)
        {
            SourceColumn = sourceColumn;
            DestinationColumn = destinationColumn;
            _mappingType = CursorType.Unspecified;
        }


        /// <summary>
        /// Never returns null, since an unset name reads as the empty string. Assigning it, even to
        /// null, resets the ordinal to -1.
        /// </summary>
        public String DestinationColumn {
            get {
                if(_destinationColumnName != null)
                    return _destinationColumnName;
                else
                    return string.Empty;
            }
            set {
                _destinationColumnOrdinal = -1;
                _destinationColumnName = value;
            }
        }
        /// <summary>
        /// Negative values throw, and a valid ordinal discards any name.
        /// </summary>
        public Int32 DestinationOrdinal {
            get {
                return _destinationColumnOrdinal;
            }
            set {
                if(value < 0)
                    throw CommonHelper.NewIndexOutOfRangeException();
                _destinationColumnName = null;
                _destinationColumnOrdinal = value;
            }
        }
        public String SourceColumn {
            get {
                if(_sourceColumnName != null)
                    return _sourceColumnName;
                else
                    return string.Empty;
            }
            set {
                _sourceColumnOrdinal = -1;
                _sourceColumnName = value;
            }
        }
        public Int32 SourceOrdinal {
            get {
                return _sourceColumnOrdinal;
            }
            set {
                if(value < 0)
                    throw CommonHelper.NewIndexOutOfRangeException();
                _sourceColumnName = null;
                _sourceColumnOrdinal = value;
            }
        }


        /// <summary>
        /// Once the tag is anything other than Forward it is returned as stored, even if the sides
        /// change later. For example, new (2, 3) stays Static after DestinationColumn is set to
        /// "x". For a default-constructed mapping the kind is computed from the current sides and
        /// kept. It stays Forward while either side is still unset.
        /// </summary>
        internal CursorType MappingType {
            get {
                if(_mappingType == CursorType.Forward) {
                    if(_sourceColumnOrdinal != -1) {
                        if(_destinationColumnOrdinal != -1) {
                            _mappingType = CursorType.Static;
                        }
                        else if(!CommonHelper.IsNullOrEmpty(DestinationColumn)) {
                            _mappingType = CursorType.Dynamic;
                        }
                    }
                    else if(!CommonHelper.IsNullOrEmpty(SourceColumn)) {
                        if(_destinationColumnOrdinal != -1) {
                            _mappingType = CursorType.Keyset;
                        }
                        else if(!CommonHelper.IsNullOrEmpty(DestinationColumn)) {
                            _mappingType = CursorType.Unspecified;
                        }
                    }
                }
                return _mappingType;
            }
        }
    }
}
