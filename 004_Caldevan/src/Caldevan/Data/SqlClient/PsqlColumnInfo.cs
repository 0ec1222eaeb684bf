/*
 * Carries one column's metadata: PsqlColumnCollection builds a PsqlColumn from each entry and
 * turns its columns back into such an array. PsqlColumnInfoCache stores these arrays keyed by
 * command text. Each constructor fills only some fields, and the rest keep the defaults declared
 * at the bottom.
 */
using System;

namespace Caldevan.Data.SqlClient
{
	internal class PsqlColumnInfo
	{
		internal PsqlColumnInfo()
		{

		}

		/// <summary>
		/// This is the one constructor that sets the ordinal; the others leave OrdinalPos at 0.
		/// </summary>
		internal PsqlColumnInfo( string columnName, short nativeType, int maxLength, int ordinal )
		{
			m_ordinal = ordinal;
			m_nativeType = nativeType;
			m_maxLength = maxLength;
			m_columnName = columnName;
		}

		internal PsqlColumnInfo( string columnName, short nativeType, int maxLength ) 
		{
			m_nativeType = nativeType;
			m_maxLength = maxLength;
			m_columnName = columnName;
		}

		/// <summary>
		/// Describes a column with native type 12 in the session's current charset with form 1, the
		/// same define charset PsqlColumn assigns.
		/// </summary>
		internal PsqlColumnInfo( string columnName, PsqlSession session, int maxLength ) 
		{
			m_nativeType = 12;
			m_maxLength = maxLength;
			m_columnName = columnName;
			m_charSetId = session.CurrentCharset;
			m_charSetForm = 1;
		}
		internal PsqlColumnInfo( string columnName, short nativeType, int maxLength, byte precision, 
			short scale, bool nullable, int charSetId, int charSetForm, bool signed )
		{
			m_nativeType = nativeType;
			m_precision = precision;
			m_scale = scale;
			m_maxLength = maxLength;
			m_columnName = columnName;
			m_nullable	 = nullable;
			m_charSetId  = charSetId;
			m_charSetForm= charSetForm;
			m_signed	 = signed;
		}

		//	Properties...
		internal short NativeType 
		{
			get { return m_nativeType; }
			set { m_nativeType = value; }
		}

		internal byte Precision
		{
			get { return m_precision; }
			set { m_precision = value; }
		}

		internal short Scale
		{
			get { return m_scale; }
			set { m_scale = value; }
		}

		internal int MaxLength 
		{
			get { return m_maxLength; }
			set { m_maxLength = value; }
		}

		internal string ColumnName 
		{
			get { return m_columnName; }
			set { m_columnName = value; }
		}

		internal bool Nullable
		{
			get { return m_nullable; }
			set { m_nullable = value; }
		}

		internal int CharSetId
		{
			get { return m_charSetId; }
			set { m_charSetId = value; }
		}
		internal int CharSetForm
		{
			get { return m_charSetForm; }
			set { m_charSetForm = value; }
		}
		
		internal bool Signed
		{
			get { return m_signed; }
			set { m_signed = value; }
		}
		
		internal int OrdinalPos
		{
			get { return m_ordinal; }
			set { m_ordinal = value; }
		}
		
		byte	m_precision;
		short	m_scale;
		int		m_maxLength;
		int		m_charSetId;
		int		m_charSetForm;
		int		m_ordinal;
		bool	m_signed;
		
		
		/// <summary>
		/// Unset entries default to native type 12, which PsqlColumn maps to VARCHAR, an empty name
		/// and nullable.
		/// </summary>
		private short	m_nativeType = 12;
		private string	m_columnName = string.Empty;
		private bool	m_nullable = true;
	}
	
	internal class PsqlColumnInfoCache: System.Collections.Specialized.NameObjectCollectionBase
	{
		/// <summary>
		/// Keys compare with the invariant culture, which is case-sensitive, so command texts
		/// differing only in case are separate entries.
		/// </summary>
		internal PsqlColumnInfoCache() : base(System.StringComparer.InvariantCulture) {}

		internal void Add(string commandText, PsqlColumnInfo[] columnsInfo)
		{
			// BaseAdd does not replace an existing key: adding the same command text again stores
			// a second entry, and GetColumnsInfo still returns the first.
			base.BaseAdd( commandText, columnsInfo );
		}

		internal PsqlColumnInfo[] GetColumnsInfo( string commandText )
		{
			// Returns null when the command text is not cached.
			return (PsqlColumnInfo[]) base.BaseGet( commandText );
		}

	}
}
