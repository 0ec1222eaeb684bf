/*
 * Parses the server's reply to a connection into public fields that describe the connection and
 * its SQL capabilities. ReadFrom reads the reply strictly in sequence: process ID, a
 * connect-string byte block, a capabilities Int32, then runs of strings, Int32 and Int16 values.
 * The order of the statements in ReadFrom is therefore the wire layout. The connect string is
 * passed through LnaEnvironment.decrypt and decoded, and ParseCodePage then sets m_encoding from
 * its CODEPAGE entry. All other values are stored exactly as received, and none is checked here.
 */
namespace Caldevan.Data.SqlClient.Lna
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	
	/// <summary>
	/// Class which houses the properties of a Caldevan.Data.SqlClient.Lna.LnaConnection
	/// </summary>
    internal class ConnectionInfo
    {

		/// <summary>
		/// Maps the CODEPAGE entry of m_outputConnectString to an Encoding, so that field must be
		/// set first. Take "...;CODEPAGE=CP1251;UID=x": after the prefix the text is
		/// "CP1251;UID=x", it is cut at ';' to "CP1251", and code page 1251 is chosen. With no
		/// entry, 1252 is used.
		/// </summary>
		private void ParseCodePage()
		{
			string connstring = m_outputConnectString;
			// The search is for "CODEPAGE" without the '=', but the Substring below skips
			// "CODEPAGE=".Length characters, so the entry must be spelled exactly "CODEPAGE=". The
			// first occurrence is used, and the match is case-sensitive.
			int pos = connstring.IndexOf("CODEPAGE");
			if (pos < 0) {
				m_encoding = Encoding.GetEncoding(1252);
				return;
			}
			connstring = connstring.Substring(pos + "CODEPAGE=".Length);
			pos = connstring.IndexOf(';');
			// The value ends at the next ';'. If the entry is the last one in the string, the rest
			// of the string is used unchanged.
			if (pos >= 0) {
				connstring = connstring.Remove(pos);
			}
			// The match is exact and case-sensitive. Most pages accept a bare number or a
			// "CP"-prefixed name, while ASCII, ISO8859_1 and EUCJP have one spelling each. Spaces
			// or lower case fall through to the default.
			switch (connstring) {
				/* 7-bit ASCII */
				case "ASCII":
					m_encoding = Encoding.GetEncoding(20127);
					break;

				/* Latin 1 */
				case "ISO8859_1":
					m_encoding = Encoding.GetEncoding(28591);
					break;

				/* US OEM code page used */
				case "437": case "CP437":
					m_encoding = Encoding.GetEncoding(437);
					break;
					
				/* Latin 1 */
				case "1252": case "CP1252":
					m_encoding = Encoding.GetEncoding(1252);
					break;

				/* CYRL  Cyrillic */
				case "1251": case "CP1251":
					m_encoding = Encoding.GetEncoding(1251);
					break;

				/* GREK Greek */
				case "1253": case "CP1253":
					m_encoding = Encoding.GetEncoding(1253);
					break;

				/* TURK Turkish */
				case "1254": case "CP1254":
					m_encoding = Encoding.GetEncoding(1254);
					break;

				/* HEBR Hebrew */
				case "1255": case "CP1255":
					m_encoding = Encoding.GetEncoding(1255);
					break;

				/* ARAB Arabic */
				case "1256": case "CP1256":
					m_encoding = Encoding.GetEncoding(1256);
					break;

				/* BALT Baltic */
				case "1257": case "CP1257":
					m_encoding = Encoding.GetEncoding(1257);
					break;

				/* VIET Vietnamese */
				case "1258": case "CP1258":
					m_encoding = Encoding.GetEncoding(1258);
					break;

				case "737": case "CP737":
					m_encoding = Encoding.GetEncoding(737);
					break;

				case "775": case "CP775":
					m_encoding = Encoding.GetEncoding(775);
					break;

				case "850": case "CP850":
					m_encoding = Encoding.GetEncoding(850);
					break;

				case "852": case "CP852":
					m_encoding = Encoding.GetEncoding(852);
					break;

				case "855": case "CP855":
					m_encoding = Encoding.GetEncoding(855);
					break;

				case "857": case "CP857":
					m_encoding = Encoding.GetEncoding(857);
					break;

				case "858": case "CP858":
					m_encoding = Encoding.GetEncoding(858);
					break;

				case "862": case "CP862":
					m_encoding = Encoding.GetEncoding(862);
					break;

				case "932": case "CP932":
					m_encoding = Encoding.GetEncoding(932);
					break;

				case "EUCJP":
					m_encoding = Encoding.GetEncoding(20932);
					break;

				// Unrecognised values get the same 1252 page used when no CODEPAGE entry exists.
				default:
					m_encoding = Encoding.GetEncoding(1252);
					break;
			}
		}

		/// <summary>
		/// Process ID reported by the server.
		/// </summary>
		public short m_serverProcessID;
		
		/// <summary> 
		/// Attribute of the same name inside the output connection string (after
		/// the connection is established.
		/// </summary>
		public System.String m_outputConnectString;
		
		/// <summary> Attribute of the same name </summary>
		public int m_capabilities;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_accessProcs;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_accessTables;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_columnAlias;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_dbmsName;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_dbmsVersion;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_readOnly;
		
		/// <summary>
		/// These capability strings are filled in ReadFrom in the same order as they are declared
		/// here, and each keeps the raw text sent by the server.
		/// </summary>
		public System.String m_escape;
		public System.String m_exprInOrderBy;
		public System.String m_IEF;
		public System.String m_identifierQuoteChars;
		public System.String m_keywords;
		public System.String m_likeEscapes;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_maxRowSizeLongs;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_multActiveTxns;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_multResultSets;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_needLongDataLen;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_orderByInSelect;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_outerJoins;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_ownerTerm;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_procedures;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_procedureTerm;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_qualifierNameSep;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_qualifierTerm;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_rowUpdates;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_serverName;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_specialChars;
		
		/// <summary> Attribute of the same name</summary>
		public System.String m_tableTerm;
		
		/// <summary> Attribute of the same name</summary>
		public int m_alterTable;
		
		/// <summary> Attribute of the same name</summary>
		public int m_bookmarkPersist;
		
		/// <summary>
		/// These numeric capabilities are declared in the order ReadFrom reads them: an Int32 run,
		/// an Int16 run starting at m_apiConformance, then the Int32 function and conversion
		/// values. Changing a field's type here without changing its read changes how many bytes
		/// are consumed.
		/// </summary>
		public int m_defaultIsolation;
		public int m_fetchDirection;
		public int m_getDataExtensions;
		public int m_lockTypes;
		public int m_maxBinaryLiteral;
		public int m_maxCharLiteral;
		public int m_maxIndexSize;
		public int m_maxRowSize;
		public int m_maxStmtLength;
		public int m_maxTablesInSelect;
		public int m_outerJoinCapabilities;
		public int m_ownerUsage;
		public int m_posOperations;
		public int m_posStatements;
		public int m_qualifierUsage;
		public int m_scrollConcurrency;
		public int m_scrollOptions;
		public int m_staticSensitivity;
		public int m_subqueries;
		public int m_timeDateAdd;
		public int m_timeDateDiff;
		public int m_txnIsolationOption;
		public int m_union;
		public short m_apiConformance;
		public short m_concatNullBehavior;
		public short m_corrName;
		public short m_cursorCommitBehavior;
		public short m_cursorRollbackBehavior;
		public short m_groupBy;
		public short m_identifierCase;
		public short m_maxColumnNameLength;
		public short m_maxColumnsInGroupBy;
		public short m_maxColumnsInIndex;
		public short m_maxColumnsInOrderBy;
		public short m_maxColumnsInSelect;
		public short m_maxColumnsInTable;
		public short m_maxOwnerNameLength;
		public short m_maxProcNameLength;
		public short m_maxQualifierNameLength;
		public short m_maxTableNameLength;
		public short m_maxUserNameLength;
		public short m_nonNullableColumns;
		public short m_nullCollation;
		public short m_numConnections;
		public short m_numStatements;
		public short m_qualifierLocation;
		public short m_quotedIdentifierCase;
		public short m_sagConformance;
		public short m_sqlConformance;
		public short m_txnCapable;
		/// <summary>
		/// These fields are read last and stored as whole Int32 values; no bits are interpreted
		/// here.
		/// </summary>
		public int m_convertFunctions;
		public int m_numericFunctions;
		public int m_stringFunctions;
		public int m_systemFunctions;
		public int m_timeDateFunctions;
		public int m_convertBigInt;
		public int m_convertBinary;
		public int m_convertBit;
		public int m_convertChar;
		public int m_convertDate;
		public int m_convertDecimal;
		public int m_convertDouble;
		public int m_convertFloat;
		public int m_convertInteger;
		public int m_convertLongVarChar;
		public int m_convertNumeric;
		public int m_convertReal;
		public int m_convertSmallInt;
		public int m_convertTime;
		public int m_convertTimestamp;
		public int m_convertTinyInt;
		public int m_convertVarBinary;
		public int m_convertVarChar;
		public int m_convertLongVarBinary;

		/// <summary>
		/// Set only by ParseCodePage inside ReadFrom, so it stays null until then. It is not used
		/// to decode the strings read in that same call.
		/// </summary>
		public Encoding m_encoding;
		
		/// <summary>
		/// The response must be positioned at the start of the connection reply. Each read advances
		/// it, so adding, dropping or reordering one statement shifts every later field.
		/// </summary>
		public void  ReadFrom(LnaResponse res)
		{
			m_serverProcessID = res.ReadInt16(); ;
			int propLen;
			// The connect string arrives as a byte block. decrypt works on the array in place,
			// since its result is not assigned. The text is then decoded with the response's
			// encoding, not m_encoding, which is chosen only afterwards from this same string.
			byte[] bytes = res.ReadBytes();
			propLen = bytes.Length;
			LnaEnvironment.decrypt(bytes);
			m_outputConnectString = res.Encoding.GetString(bytes);
			// ParseCodePage must run after m_outputConnectString is assigned, because it reads
			// that field.
			ParseCodePage();

			// From here on, strings are decoded with LnaConstants.LNA_STR_ENCODING, a shared
			// static value, not with the m_encoding just chosen.
			m_capabilities = res.ReadInt32();
			m_accessProcs = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_accessTables = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_columnAlias = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_dbmsName = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_dbmsVersion = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_readOnly = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_escape = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_exprInOrderBy = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_IEF = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_identifierQuoteChars = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_keywords = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_likeEscapes = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_maxRowSizeLongs = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_multActiveTxns = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_multResultSets = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_needLongDataLen = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_orderByInSelect = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_outerJoins = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_ownerTerm = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_procedures = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_procedureTerm = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_qualifierNameSep = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_qualifierTerm = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_rowUpdates = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_serverName = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_specialChars = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			m_tableTerm = res.ReadString(LnaConstants.LNA_STR_ENCODING);
			// A run of 25 Int32 values, m_alterTable through m_union, follows the strings.
			m_alterTable = res.ReadInt32();
			m_bookmarkPersist = res.ReadInt32();
			m_defaultIsolation = res.ReadInt32();
			m_fetchDirection = res.ReadInt32();
			m_getDataExtensions = res.ReadInt32();
			m_lockTypes = res.ReadInt32();
			m_maxBinaryLiteral = res.ReadInt32();
			m_maxCharLiteral = res.ReadInt32();
			m_maxIndexSize = res.ReadInt32();
			m_maxRowSize = res.ReadInt32();
			m_maxStmtLength = res.ReadInt32();
			m_maxTablesInSelect = res.ReadInt32();
			m_outerJoinCapabilities = res.ReadInt32();
			m_ownerUsage = res.ReadInt32();
			m_posOperations = res.ReadInt32();
			m_posStatements = res.ReadInt32();
			m_qualifierUsage = res.ReadInt32();
			m_scrollConcurrency = res.ReadInt32();
			m_scrollOptions = res.ReadInt32();
			m_staticSensitivity = res.ReadInt32();
			m_subqueries = res.ReadInt32();
			m_timeDateAdd = res.ReadInt32();
			m_timeDateDiff = res.ReadInt32();
			m_txnIsolationOption = res.ReadInt32();
			m_union = res.ReadInt32();
			// A run of 27 Int16 values, m_apiConformance through m_txnCapable, comes next; each
			// consumes two bytes, not four.
			m_apiConformance = res.ReadInt16();
			m_concatNullBehavior = res.ReadInt16();
			m_corrName = res.ReadInt16();
			m_cursorCommitBehavior = res.ReadInt16();
			m_cursorRollbackBehavior = res.ReadInt16();
			m_groupBy = res.ReadInt16();
			m_identifierCase = res.ReadInt16();
			m_maxColumnNameLength = res.ReadInt16();
			m_maxColumnsInGroupBy = res.ReadInt16();
			m_maxColumnsInIndex = res.ReadInt16();;
			m_maxColumnsInOrderBy = res.ReadInt16();
			m_maxColumnsInSelect = res.ReadInt16();
			m_maxColumnsInTable = res.ReadInt16();
			m_maxOwnerNameLength = res.ReadInt16();
			m_maxProcNameLength = res.ReadInt16();
			m_maxQualifierNameLength = res.ReadInt16();
			m_maxTableNameLength = res.ReadInt16();
			m_maxUserNameLength = res.ReadInt16();
			m_nonNullableColumns = res.ReadInt16();
			m_nullCollation = res.ReadInt16();
			m_numConnections = res.ReadInt16();
			m_numStatements = res.ReadInt16();
			m_qualifierLocation = res.ReadInt16();
			m_quotedIdentifierCase = res.ReadInt16();
			m_sagConformance = res.ReadInt16();
			m_sqlConformance = res.ReadInt16();
			m_txnCapable = res.ReadInt16();
			// The last run holds 24 Int32 values, the function masks and then the conversion
			// values. Nothing is read after m_convertLongVarBinary.
			m_convertFunctions = res.ReadInt32();
			m_numericFunctions = res.ReadInt32();
			m_stringFunctions = res.ReadInt32();
			m_systemFunctions = res.ReadInt32();
			m_timeDateFunctions = res.ReadInt32();
			m_convertBigInt = res.ReadInt32();
			m_convertBinary = res.ReadInt32();
			m_convertBit = res.ReadInt32();
			m_convertChar = res.ReadInt32();
			m_convertDate = res.ReadInt32();
			m_convertDecimal = res.ReadInt32();
			m_convertDouble = res.ReadInt32();
			m_convertFloat = res.ReadInt32();
			m_convertInteger = res.ReadInt32();
			m_convertLongVarChar = res.ReadInt32();
			m_convertNumeric = res.ReadInt32();
			m_convertReal = res.ReadInt32();
			m_convertSmallInt = res.ReadInt32();
			m_convertTime = res.ReadInt32();
			m_convertTimestamp = res.ReadInt32();
			m_convertTinyInt = res.ReadInt32();
			m_convertVarBinary = res.ReadInt32();
			m_convertVarChar = res.ReadInt32();
			m_convertLongVarBinary = res.ReadInt32();
			
		}
	}
}
