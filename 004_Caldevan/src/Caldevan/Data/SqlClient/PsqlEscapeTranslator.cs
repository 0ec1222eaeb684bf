/*
 * Rewrites escape clauses into the server's SQL dialect through overrides of
 * CommonEscapeTranslator hooks. getTranslationNeeded classifies an escape type. The translate
 * methods return replacement text for call, date/time and scalar-function escapes, and
 * insertOuterJoinOperator edits a join condition in place. The session given at construction is
 * the only state: its ServerMajorVersionNumber selects version-dependent output, and its
 * ParserDialect drives the tokenizer used on join conditions.
 */
using System;
using System.Text;
using MiviTra.Common;
using MiviTra.Parser;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Class to translate escapes to Caldevan.	
	/// </summary>
	internal class PsqlEscapeTranslator : CommonEscapeTranslator
	{
		internal const string footprint = "$Revision:   1.3.1.0  $";
		/// <summary>
		/// Read at each translation, so version checks see the session's server version at that
		/// moment.
		/// </summary>
		private PsqlSession m_session; 

		internal PsqlEscapeTranslator(PsqlSession session)
		{
			m_session = session;
		}
	
		/// <summary>
		/// Every escape type, including unlisted ones, maps to DRIVER_SPECIFIC except 8212, which
		/// is always FEATURE_USED. The one exception is 8208: it is DRIVER_SPECIFIC on server major
		/// version 8 and FEATURE_USED on any other version.
		/// </summary>
		internal override int getTranslationNeeded(int escapeType)
		{
			int translationNeeded;

			switch (escapeType)
			{
				case 8212:
					translationNeeded = CommonEscapeTranslator.FEATURE_USED; 
					break;
				case(CommonEscapeReader.TIME_ESCAPE) :
					// escape_time
				case(CommonEscapeReader.DATE_ESCAPE) :
					// escape_date
				case(CommonEscapeReader.TIMEDATE_ESCAPE) :
					// escape_date_time
					translationNeeded = CommonEscapeTranslator.DRIVER_SPECIFIC; 
					break;
				case 8200:
					translationNeeded = CommonEscapeTranslator.DRIVER_SPECIFIC;
					break;
				case 8208:
					// dependant upon version
					if (m_session.ServerMajorVersionNumber == 8)
					{
						translationNeeded = CommonEscapeTranslator.DRIVER_SPECIFIC;
					}
					else
					{
						translationNeeded = CommonEscapeTranslator.FEATURE_USED;
					}
					break;
				case 8209:
					translationNeeded = CommonEscapeTranslator.DRIVER_SPECIFIC;
					break;
				case 8210:
					translationNeeded = CommonEscapeTranslator.DRIVER_SPECIFIC;
					break;
				default:
					translationNeeded = CommonEscapeTranslator.DRIVER_SPECIFIC; 
					break;
			}
			return translationNeeded;
		}

		/// <summary>
		/// Type 1036 puts " (+) " before every '=' in the condition, and type 1035 appends " (+)"
		/// once at the end of the scanned text. Positions come from summing token lengths, so they
		/// match builder offsets only while tokens cover the text back to back.
		/// </summary>
		internal override void insertOuterJoinOperator(StringBuilder joinCondition, int outerJoinType)
		{
			if (outerJoinType == 1037) 
			{
				// return if full outer join since this is really a no-op
				return;
			}

			BaseSQLToken sqlToken;

			int insertPoint = 0;

			BaseSQLScanner sqlScanner = new BaseSQLScanner( );

			sqlScanner.setup( joinCondition.ToString( ), '\'', '"', m_session.ParserDialect );

			// The scan stops at a token of type 6 or at the first token that starts with ')', so
			// nothing after a closing parenthesis is examined.
			for ( 	sqlToken = sqlScanner.getNextToken( );
					sqlToken.Type != 6 && sqlToken.Value[ 0 ] != ')';
					sqlToken = sqlScanner.getNextToken( ) )
			{
				insertPoint += sqlToken.Value.Length;
				// insertPoint already counts the '=' token, so insertPoint - 1 is the '=' itself.
				// For a.x=b.y the '=' sits at index 3 and insertPoint is 4, which puts " (+) " in
				// at 3.
				if ( sqlToken.Value[ 0 ] == '=' ) 
				{
					if (outerJoinType == 1036) 
					{
						joinCondition.Insert( insertPoint - 1, " (+) " );
						// The scanner reads the original string, but the builder has just grown by
						// five characters, so later offsets must shift by the same amount.
						insertPoint += 5;
					} 
				} 
			} 

			if (outerJoinType == 1035) 
			{
				// insertPoint is now either the end of the condition or the offset of the first
				// ')', so the marker lands just before that parenthesis.
				joinCondition.Insert(insertPoint, " (+)");
			}
		}

		internal override string translateCallEscape(CommonCallEscape callEscape)
		{
			// The procedure name and the parameter text, as getAllParameters renders it, are
			// joined by a single space.
			return callEscape.ProcedureName + " " + callEscape.getAllParameters();
		}

		internal override string translateTimestampEscape(CommonTimestampEscape timestampEscape)
		{
			string retVal;

			// Any escape type other than date or time is handled as a full timestamp.
			switch (timestampEscape.EscapeType)
			{
				case CommonEscapeReader.DATE_ESCAPE:
					retVal = "to_date('" + timestampEscape.getDate() + "','YYYY-MM-DD')";
					break;
				case CommonEscapeReader.TIME_ESCAPE:
					// Need to use a placeholder date for 'to_date' as the schema only supports
					// date AND time, not strictly time.
					retVal = "to_date(to_char(sysdate,'YYYY-MM-DD') || ' ' || '" + timestampEscape.getTime() + "','YYYY-MM-DD HH24:MI:SS')";
					break;
				case CommonEscapeReader.TIMEDATE_ESCAPE:
				default:
					string secondFraction = timestampEscape.getSecondsFraction();
					// Only a timestamp with a nonempty fraction needs a version check; without
					// one, the plain to_date form below applies.
					if (secondFraction != null &&
						secondFraction.Length > 0)
					{
						if (m_session.ServerMajorVersionNumber > 8)
						{
							retVal = "to_timestamp('" + timestampEscape.getTimestamp() + "','YYYY-MM-DD HH24:MI:SS.FF')";
						}
						else
						{
							// Don't care about the milliseconds, just make the time work
							string timestamp = timestampEscape.getTimestamp();

							// Cuts the string at its last '.', so a value ending in 10:20:30.5
							// becomes one ending in 10:20:30 and fits the mask without fractions.
							retVal = "to_date('" + timestamp.Substring(0, timestamp.LastIndexOf(".")) + "','YYYY-MM-DD HH24:MI:SS')";
						}
					}
					else
					{
						retVal = "to_date('" + timestampEscape.getTimestamp() + "','YYYY-MM-DD HH24:MI:SS')";
					}
					break;
			}

			return retVal;
		}

		internal override string translateFunctionEscape(CommonFunctionEscape esc)
		{
			string retVal;

			switch (esc.FunctionType)
			{
				case CommonEscapeReader.CHAR_FUNCTION:
					retVal = "chr(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.CEILING_FUNCTION:
					retVal = "ceil(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.CONCAT_FUNCTION :
					// Only the first two parameters are used.
					retVal = esc.getParameter(1) + " || " + esc.getParameter(2);
					break;
				case CommonEscapeReader.COT_FUNCTION:
					retVal = "(1/tan(" + esc.getAllParameters() + "))";
					break;
				case CommonEscapeReader.INSERT_FUNCTION :
					// For INSERT(s,3,2,'xy'), this keeps characters 1 to 2 of s, adds 'xy', then
					// resumes at position 3+2=5, which drops the two replaced characters.
					retVal = "substr(" + esc.getParameter(1) + ",1,(" + esc.getParameter(2) + ")-1) || " + 
							esc.getParameter(4) + " || substr(" + esc.getParameter(1) + 
							", (" + esc.getParameter(2) + ")+(" + esc.getParameter(3) + "))";
					break;
				case CommonEscapeReader.LCASE_FUNCTION:
					retVal = "lower(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.LEFT_FUNCTION:
					retVal = "substr(" + esc.getParameter(1) + ",1," + esc.getParameter(2) + ")";
					break;
				case CommonEscapeReader.LENGTH_FUNCTION :
					// Trailing blanks are trimmed first, so they do not count toward the length.
					retVal = "length(rtrim(" + esc.getAllParameters() + "))";
					break;
				case CommonEscapeReader.LOCATE_FUNCTION :
					string startPos = "1";

					if (esc.ParameterCount >= 3)
					{
						startPos = esc.getParameter(3).ToString();
					}
					// instr takes its arguments as (string, search), the reverse of LOCATE's
					// order, and the start position defaults to 1 when no third parameter is
					// given.
					retVal = "instr(" + esc.getParameter(2) + "," + esc.getParameter(1) + "," + startPos + ")";
					break;
				case CommonEscapeReader.LOG_FUNCTION:
					retVal = "ln(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.LOG10_FUNCTION:
					retVal = "log(10," + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.PI_FUNCTION:
					retVal = "3.14159265358979";
					break;
				case CommonEscapeReader.REPEAT_FUNCTION :
					// Pads s to n times its trimmed length, using s as the fill, so REPEAT('ab',3)
					// becomes rpad('ab',6,'ab'), which gives 'ababab'.
					retVal = "rpad(" + esc.getParameter(1) + ",(" + esc.getParameter(2) + 
							"*length(rtrim(" + esc.getParameter(1) + ")))," + esc.getParameter(1) + ")";
					break;
				case CommonEscapeReader.REPLACE_FUNCTION:
					retVal = "replace(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.RIGHT_FUNCTION :
					// A negative start position counts back from the end, so RIGHT(s,3) takes the
					// last three characters.
					retVal = "substr(" + esc.getParameter(1) + ", -(" + esc.getParameter(2) + "))";
					break;
				case CommonEscapeReader.SPACE_FUNCTION :
					retVal = "rpad(' '," + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.SUBSTRING_FUNCTION :
					retVal = "substr(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.TRUNCATE_FUNCTION :
					retVal = "trunc(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.UCASE_FUNCTION :
					retVal = "upper(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.ABS_FUNCTION :
				case CommonEscapeReader.ASCII_FUNCTION :
				case CommonEscapeReader.COS_FUNCTION :
				case CommonEscapeReader.EXP_FUNCTION :
				case CommonEscapeReader.FLOOR_FUNCTION :
				case CommonEscapeReader.LTRIM_FUNCTION:
				case CommonEscapeReader.MOD_FUNCTION:
				case CommonEscapeReader.POWER_FUNCTION:
				case CommonEscapeReader.ROUND_FUNCTION:
				case CommonEscapeReader.RTRIM_FUNCTION:
				case CommonEscapeReader.SIGN_FUNCTION:
				case CommonEscapeReader.SIN_FUNCTION:
				case CommonEscapeReader.SOUNDEX_FUNCTION:
				case CommonEscapeReader.SQRT_FUNCTION:
				case CommonEscapeReader.TAN_FUNCTION:
					// These functions share their escape name with the target function, so the
					// name is only lowercased.
					retVal = (esc.FunctionTypeText).ToLower() + "(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.DAYOFMONTH_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'DD'))";
					break;
				case CommonEscapeReader.DAYNAME_FUNCTION :
					retVal = "to_char(" + esc.getAllParameters() + ",'fmDay')";
					break;
				case CommonEscapeReader.DAYOFWEEK_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'D'))";
					break;
				case CommonEscapeReader.DAYOFYEAR_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'DDD'))";
					break;
				case CommonEscapeReader.MONTHNAME_FUNCTION :
					retVal = "to_char(" + esc.getAllParameters() + ",'fmMonth')";
					break;
				case CommonEscapeReader.HOUR_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'HH24'))";
					break;
				case CommonEscapeReader.MINUTE_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'MI'))";
					break;
				case CommonEscapeReader.MONTH_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'MM'))";
					break;
				case CommonEscapeReader.QUARTER_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'Q'))";
					break;
				case CommonEscapeReader.SECOND_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'SS'))";
					break;
				case CommonEscapeReader.WEEK_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'WW'))";
					break;
				case CommonEscapeReader.YEAR_FUNCTION :
					retVal = "to_number(to_char(" + esc.getAllParameters() + ",'SYYYY'))";
					break;
				case CommonEscapeReader.NOW_FUNCTION :
					retVal = "sysdate";
					break;
				case CommonEscapeReader.CURDATE_FUNCTION :
					retVal = "trunc(sysdate,'J')";
					break;
				case CommonEscapeReader.IFNULL_FUNCTION :
					retVal = "nvl(" + esc.getAllParameters() + ")";
					break;
				case CommonEscapeReader.USER_FUNCTION :
					retVal = "user";
					break;
				case CommonEscapeReader.CONVERT_FUNCTION :
					// The match is exact and case-sensitive: four type names are remapped, and
					// every other name passes through, lowercased, in the first position of
					// convert.
					string type = esc.getParameter(2).ToString();
					if (type.Equals("DECIMAL"))
						type = "decimal(8,4)";
					if (type.Equals("DOUBLE"))
						type = "float";
					if (type.Equals("LONGVARCHAR"))
						type = "text";
					if (type.Equals("LONGVARBINARY"))
						type = "image";
					retVal = "convert(" + type.ToLower() + "," + esc.getParameter(1) + ")";
					break;
				default:
					// Function types not listed above are emitted as their original text,
					// untranslated.
					retVal = esc.FunctionText;
					break;
			}
			return retVal;
		}

	}
}
