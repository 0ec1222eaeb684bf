/*
 * Describes one column mapping, with each side given as a non-negative ordinal or as a name.
 * Setting one form on a side clears the other form and resets the stored kind. MappingType sorts
 * the mapping into one of four kinds using ConnectionPhase values as labels: Pending is ordinal to
 * ordinal, Closed is ordinal to name, Active is name to ordinal and Faulted is name to name. None
 * means one side is still unset, and the collection uses this to reject incomplete or mixed
 * mappings. The file also has LocalizedCategoryAttribute, which fetches category text through
 * MessageLookup.
 */
using System;
using System.Data;
using System.Security.Permissions;
using System.Security;
using System.ComponentModel; 

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	/// <exclude/>
	[AttributeUsage(AttributeTargets.All)]
	sealed internal class LocalizedCategoryAttribute : CategoryAttribute 
	{

		public LocalizedCategoryAttribute(string category) : base(category)
		{}
		
		/// <summary>
		/// CategoryAttribute calls this when its Category is first read, so the tag passed to the
		/// constructor is turned into text through MessageLookup.
		/// </summary>
		protected override string GetLocalizedString(string categoryTag) 
		{
			return MessageLookup.GetLocalizedString(categoryTag);
		}
	}

    /// <exclude/>
    public sealed class PsqlBulkCopyColumnMapping
    {
	    internal const string RevisionKeyword = "$Revision$";

	    private string destinationColumnName;
	    private int destinationOrdinal;
	    private string sourceColumnName;
	    private int sourceOrdinal;
	    private ConnectionPhase mappingType;

	    /// <exclude/>
	    public PsqlBulkCopyColumnMapping()
	    {
		    // -1 marks an ordinal as unset, and null names also count as unset.
		    sourceOrdinal = -1;
		    destinationOrdinal = -1;
		    mappingType = ConnectionPhase.None;
	    }

	    /// <exclude/>
	    public PsqlBulkCopyColumnMapping(int sourceOrdinal, int destinationOrdinal)
	    {
		    // The setters validate the ordinals, throwing on negative values, and reset the kind
		    // to None. The kind is therefore assigned after them, or it would be lost.
		    SourceOrdinal = sourceOrdinal;
		    DestinationOrdinal = destinationOrdinal;
		    this.mappingType = ConnectionPhase.Pending;
	    }

	    /// <exclude/>
	    public PsqlBulkCopyColumnMapping(int sourceOrdinal, string destinationColumn)
	    {
		    SourceOrdinal = sourceOrdinal;
		    DestinationColumn = destinationColumn;
		    this.mappingType = ConnectionPhase.Closed;
	    }

	    /// <exclude/>
	    public PsqlBulkCopyColumnMapping(string sourceColumn, int destinationOrdinal)
	    {
		    SourceColumn = sourceColumn;
		    DestinationOrdinal = destinationOrdinal;
		    this.mappingType = ConnectionPhase.Active;
	    }

	    /// <exclude/>
	    public PsqlBulkCopyColumnMapping(string sourceColumn, string destinationColumn)
	    {
		    SourceColumn = sourceColumn;
		    DestinationColumn = destinationColumn;
		    this.mappingType = ConnectionPhase.Faulted;
	    }

	    /// <exclude/>
	    public string DestinationColumn
	    {
		    // A null name is returned as an empty string, which is what MappingType tests against.
		    get { if (destinationColumnName != null) return destinationColumnName; else return string.Empty; }
		    set
		    {
			    // Setting a name clears the ordinal on this side and forces MappingType to work
			    // out the kind again.
			    destinationOrdinal = -1;
			    destinationColumnName = value;
			    mappingType = ConnectionPhase.None;
		    }
	    }

	    /// <exclude/>
	    public int DestinationOrdinal
	    {
		    get { return destinationOrdinal; }
		    set
		    {
			    // Zero is a valid ordinal, and only negative values throw.
			    if (value < 0)
			    {
				    throw ErrorFactory.InvalidColumnOrdinal();
			    }

			    destinationColumnName = null;
			    destinationOrdinal = value;
			    mappingType = ConnectionPhase.None;
		    }
	    }

	    /// <exclude/>
	    public string SourceColumn
	    {
		    get { if (sourceColumnName != null) return sourceColumnName; else return string.Empty; }
		    set
		    {
			    sourceOrdinal = -1;
			    sourceColumnName = value;
			    mappingType = ConnectionPhase.None;
		    }
	    }

	    /// <exclude/>
	    public int SourceOrdinal
	    {
		    get { return sourceOrdinal; }
		    set
		    {
			    if (value < 0)
			    {
				    throw ErrorFactory.InvalidColumnOrdinal();
			    }
			    sourceColumnName = null;
			    sourceOrdinal = value;
			    mappingType = ConnectionPhase.None;
		    }
	    }

	    /// <exclude/>
	    internal ConnectionPhase MappingType
	    {
		    get
		    {
			    // A mapping made with the default constructor, or changed through a setter, gets its kind from whichever side
			    // values were set. It stays None while either side is unset, and the first kind
			    // found is then kept.
			    if (mappingType == ConnectionPhase.None)
			    {
				    // For example, SourceOrdinal 2 with DestinationColumn "Id" gives Closed. With
				    // a source ordinal but no destination, the kind stays None and is worked out
				    // again on the next read.
				    if (sourceOrdinal != -1)
				    {
					    // ordinal to ordinal -or- ordinal to name
					    if (destinationOrdinal != -1)
					    {
						    mappingType = ConnectionPhase.Pending;
					    }
					    else if (!ErrorFactory.IsEmpty(DestinationColumn))
					    {
						    mappingType = ConnectionPhase.Closed;
					    }
				    }
				    else if (!ErrorFactory.IsEmpty(SourceColumn))
				    {
					    // name to ordinal -or- name to name
					    if (destinationOrdinal != -1)
					    {
						    mappingType = ConnectionPhase.Active;
					    }
					    else if (!ErrorFactory.IsEmpty(DestinationColumn))
					    {
						    mappingType = ConnectionPhase.Faulted;
					    }
				    }
			    }
			    return mappingType;
		    }
	    }
    }
}
