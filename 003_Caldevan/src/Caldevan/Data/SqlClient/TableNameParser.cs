/*
 * Splits a possibly qualified, possibly quoted table name into owner and table parts with a
 * per-character state machine. Parse calls AddPart for each completed part, and AddPart shifts the
 * previous table name into OwnerName. Only the last two parts survive, so a.b.c gives owner B and
 * table C.
 */
using System;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    internal class TableNameParser
    {
        internal const string Revision = "$Revision$";

        private ServerConnection connection;
        private string ownerName = null;
        private string tableName = null;

        internal TableNameParser(ServerConnection serverConnection)
        {
            connection = serverConnection;
        }

        /// <summary>
        /// name must not be null. Empty input leaves both names unset. A trailing dot, as in
        /// "dbo.", leaves only the table name DBO.
        /// </summary>
        internal bool Parse(string name)
        {
            var state = ParseState.Start;
            var count = name.Length;
            var i = 0;
            var lastPeriod = 0;
            var length = 0;

            for (i = 0; i < count; i++)
            {
                var ch = name[i];
                switch (state)
                {
                    case ParseState.Start:
                    case ParseState.AfterDot:
                        if (ch == '"')
                            state = ParseState.Quoted;
                        else
                            state = ParseState.Unquoted;
                        // lastPeriod holds the index where the current part begins, not the
                        // position of a dot; length counts its characters, including an opening
                        // quote.
                        lastPeriod = i;
                        length = 1;
                        break;
                    case ParseState.Quoted:
                        if (ch == '"')
                            state = ParseState.QuotedEnd;
                        // The closing quote is counted too, so the quoted substring keeps both
                        // quotes for Unquote to strip.
                        length++;
                        break;
                    case ParseState.QuotedEnd:
                        // A quoted part is added on the character after its closing quote.
                        // Anything but a dot there ends the scan, so "My Table" x gives table My
                        // Table.
                        AddPart(name.Substring(lastPeriod, length));
                        if (ch == '.')
                            state = ParseState.AfterDot;
                        else
                            state = ParseState.Done;
                        break;
                    case ParseState.Unquoted:
                        if (ch == '.')
                        {
                            AddPart(name.Substring(lastPeriod, length));
                            state = ParseState.AfterDot;
                        }
                        else
                        {
                            // Only the space character ends an unquoted part; a tab stays inside
                            // it.
                            if (IsSpace(ch))
                            {
                                AddPart(name.Substring(lastPeriod, length));
                                state = ParseState.Done;
                            }
                            else
                                length++;
                        }
                        break;
                }
                if (state == ParseState.Done)
                    break;
            }

            // Adds the final part when input ends inside it. For dbo.Orders, DBO was added at the
            // dot, and here ORDERS is added, moving DBO into OwnerName.
            if (state == ParseState.QuotedEnd || state == ParseState.Unquoted)
                AddPart(name.Substring(lastPeriod, length));

            return true;
        }

        internal string TableName
        {
            get
            {
                return tableName;
            }
        }

        internal string OwnerName
        {
            get
            {
                return ownerName;
            }
        }

        internal static bool IsSpace(char ch)
        {
            return (ch == ' ');
        }

        internal static string Unquote(string part)
        {
            // Because of Length > 2, an empty quoted part "" is upper-cased rather than stripped.
            // Quoted parts keep their case, while unquoted parts are upper-cased with the current
            // culture.
            if (part.StartsWith("\"") && part.EndsWith("\"") && part.Length > 2)
                return part.Substring(1, part.Length - 2);
            else
                return part.ToUpper();
        }

        private void AddPart(string part)
        {
            string unquoted = Unquote(part);

            if (tableName != null)
                ownerName = tableName;
            tableName = unquoted;
        }

        private enum ParseState
        {
            Start = 0,
            Done = 1,
            AfterDot = 2,
            Unquoted = 3,
            Quoted = 4,
            QuotedEnd = 5
        }
    }
}
