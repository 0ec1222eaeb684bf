/*
 * Splits a FROM-clause table reference into an optional schema and a table name, normalizing each
 * part. initialize walks the text one character at a time with a small state machine and stops at
 * the first space after a name. Each finished name goes to addIdentifier, which moves the previous
 * table name into the schema slot. For example, sales."Orders" x gives schema SALES and table
 * Orders.
 */
using System;

namespace Caldevan.Data.SqlClient
{
    internal class PsqlTableNameParser
    {
        /// <summary>
        /// Parser states: START and IDEN_SEP wait for the first character of a name, IDEN and
        /// QUOTED_IDEN collect one, QUOTED_IDEN_END follows a closing quote, and END stops the
        /// scan.
        /// </summary>
        private enum PS
        {
            START,
            END,
            IDEN_SEP,
            IDEN,
            QUOTED_IDEN,
            QUOTED_IDEN_END
        };

        internal const String footprint = "$Revision:   1.1.1.0  $";

        PsqlSession m_session;      // Session for the command.

        string m_schemaName;         // Schema name as parsed.
        string m_tableName;          // Table name as parsed.

        internal PsqlTableNameParser(PsqlSession session)
        {
            m_session = session;
        }

        /// <summary>
        /// Only the leading dotted name is read; anything after the first space that ends a name is
        /// ignored.
        /// </summary>
        internal bool initialize(string fromClause)
        {
            PS state = PS.START;         // Parser state.

            int strLength = fromClause.Length;
            int i;
            int tokenStart = 0;
            int tokenLength = 0;

            for (i = 0; i < strLength; i++)
            {
                char currentChar = fromClause[i];
                PS pState = state;
                switch (pState)
                {
                    case PS.START:
                    case PS.IDEN_SEP:
                        // The opening quote stays in the token, so normalizeIdentifier can later
                        // tell quoted names from plain ones.
                        if (currentChar == '"')
                            state = PS.QUOTED_IDEN;
                        else
                            state = PS.IDEN;
                        tokenStart = i;
                        tokenLength = 1;
                        break;
                    case PS.QUOTED_IDEN:
                        // A quote inside a quoted name is taken as the closing quote, and the
                        // token length includes that quote.
                        if (currentChar == '"')
                            state = PS.QUOTED_IDEN_END;
                        tokenLength++;
                        break;
                    case PS.QUOTED_IDEN_END:
                        // The closing quote has already been counted, so the whole quoted token is
                        // emitted one character later, on whatever character follows it.
                        addIdentifier(fromClause.Substring(tokenStart, tokenLength));
                        if (currentChar == '.')
                            state = PS.IDEN_SEP;
                        else
                            state = PS.END;
                        break;
                    case PS.IDEN:
                        if (currentChar == '.')
                        {
                            addIdentifier(fromClause.Substring(tokenStart, tokenLength));
                            state = PS.IDEN_SEP;
                        }
                        else if (isWhiteSpace(currentChar))
                        {
                            addIdentifier(fromClause.Substring(tokenStart, tokenLength));
                            state = PS.END;
                        }
                        else
                        {
                            tokenLength++;
                        }
                        break;
                }
                // Leaving the loop at END means later text such as an alias or a join is never
                // scanned.
                if (state == PS.END)
                    break;
            }

            // Clean up state - the last identifier may not have hit a 
            // space state yet
            if (state == PS.QUOTED_IDEN_END || state == PS.IDEN)
            {
                // Input ending inside a name, as in "dbo.T", never reaches a space, so the last
                // name is added here.
                addIdentifier(fromClause.Substring(tokenStart, tokenLength));
            }

            // This always returns true; an empty string just leaves both names unchanged.
            return true;
        }

        internal string TableName
        {
            get
            {
                return m_tableName;
            }
        }

        internal string SchemaName
        {
            get
            {
                return m_schemaName;
            }
        }

        /// <summary>
        /// Only the space character counts, so a tab after a plain name stays part of that name.
        /// </summary>
        internal static bool isWhiteSpace(char c)
        {
            if (c == ' ')
                return true; 
            return false;
        }

        // Remove surrounding quotes from quoted identifier, otherwise upcase
        // identifier.
        internal static string normalizeIdentifier(string identifier)
        {
            string normalizedIdentifier;
            // The length test keeps "" (just two quotes) on the uppercase path, where it is
            // returned unchanged.
            if (identifier.StartsWith("\"") &&
                identifier.EndsWith("\"") &&
                identifier.Length > 2)
            {
                // For quoted identifiers strip off the quotes and 
                // maintain case
                normalizedIdentifier = identifier.Substring(1, identifier.Length - 2);
            }
            else
            {
                // Upcase non-quoted identifiers
                normalizedIdentifier = identifier.ToUpper();
            }

            return normalizedIdentifier;
        }

        private void addIdentifier(string identifier)
        {
            // With three parts such as a.b.c, B first becomes the schema and then C the table, so
            // only the last two parts are kept.
            string normalizedIdentifier = normalizeIdentifier(identifier);

            // Save the schema name if this is two part identifier
            if (m_tableName != null)
                m_schemaName = m_tableName;

            // Store the latest table name
            m_tableName = normalizedIdentifier;
        }

    }

}
