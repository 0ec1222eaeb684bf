/*
 * Reads CSV text from a StreamReader through a fixed-size char buffer and hands each column's text
 * to the CsvColumn objects of a CsvColumnCollection, one row at a time. Each state class holds no
 * instance data; its ProcessNextChar inspects one character, calls the parser's trigger methods to
 * mark, record, trim or null a value, and picks the next state. Read skips blanks and // comment
 * lines up to the first value character of a row. ReadColumn then drives the machine until
 * ColumnEndState once per column, up to the requested ordinal. When the buffer runs dry, the
 * current state's ProcessEndOfBuffer saves or resets column values before the refill, and at end
 * of stream ProcessEndOfStream either ends quietly or throws.
 */
using System;
using System.IO;

namespace Caldevan.Data.Common
{
	/// <summary>
	/// A finite state machine for parsing CSV files.
	/// </summary>
	/// <remarks>
	/// The parser's job is to take a IO.StreamReader as input and produce the column values of
	/// one CSV file row at a time.  The parser provides a read method for advancing one line and
	/// a readColumn method for advancing to a particular ordinal value.  The parser advances the
	/// reader as much as possible but only up to the specified ordinal.  For instance if the
	/// read ordinal is 2 then the parser advances to the comma after column 2 and exits;
	/// the next call to ReadColumn will examine the character after this comma and determine
	/// the next column's state.  If you want to access all CSV file columns then call
	/// ReadColumn(Number_of_Columns-1).  This will cause the parser to advance to the first
	/// character of the next line.
	/// 
	/// The state machine was designed to use as few machine cycles as possible.  For instance, when
	/// a buffer full of non-delimited character data needs to be scanned it will sit in
	/// BuildValueState and consume character after character.  When this data is
	/// delimited it is scanned in BuildDelimitedValueState instead.
	/// 
	/// More data is read when the parser needs more.  Before the buffer is refilled the values of
	/// the columns already parsed are copied into their CsvColumns, or reset for sequential access.
	/// 
	/// The parser ignores extra leading whitespace in the file, i.e. whitespace at the beginning
	/// of each row and before the first character in a column.
	/// CSV files may contain comments which start with two consecutive forward slashes at the
	/// beginning of a row and run to the next newline or return-newline sequence.  If a comment
	/// is detected the value recorded so far is discarded.
	/// 
	/// The comment ignoring implementation is handled by the states FindRowStartState,
	/// MaybeLineCommentState, LineCommentState and MaybeLineCommentEndState.
	/// FindRowStart is the starting point for a new row.  This is the top of the state sequence.
	/// It skips whitespace and moves to the others.
	/// When a forward slash is encountered we move to the MaybeLineCommentState.  The next
	/// character is examined and if it is another forward slash then we move to the
	/// LineCommentState which will ignore characters until it recognizes a newline or a
	/// return-newline sequence, after which the machine returns to the top.
	/// If the second character wasn't a forward slash then the character is pushed back and the
	/// state is switched to BuildValueState, so the single slash starts an ordinary value.
	/// </remarks>
	internal sealed class CsvParser
	{
        /// <summary>
        /// The abstract class for all the CSV parser states.
        /// </summary>
        private abstract class ParserState
        {
            /// <summary>
            /// Called with the character at m_bufferIndex. The caller increments m_bufferIndex
            /// afterwards, so an implementation that calls PushbackCharacter makes the same
            /// character be read again under the new state.
            /// </summary>
            internal abstract void ProcessNextChar(char currentChar, CsvParser parser);

            /// <summary>
            /// Raised when a closed quoted value or a complete LOBFILE tag is followed by something
            /// other than blanks, a comma or a line break. It reports the rows ended so far and the
            /// ordinal being parsed.
            /// </summary>
            protected void ColumnEndError(char currentChar, CsvParser parser)
            {
                throw DCEM.BulkCsvSyntaxErrorAtColumnEnd(parser.m_rowCount, parser.m_currentColumnOrdinal);
            }

            /// <summary>
            /// Raised when a carriage return that ends a row is not directly followed by a line
            /// feed, so a lone '\r' is never accepted as a row end.
            /// </summary>
            protected void RowEndError(char currentChar, CsvParser parser)
            {
                throw DCEM.BulkCsvSyntaxErrorAtRowEnd(parser.m_rowCount);
            }

            /// <summary>
            /// Raised when a carriage return inside a comment line is not directly followed by a
            /// line feed.
            /// </summary>
            protected void CommentEndError(char currentChar, CsvParser parser)
            {
                throw DCEM.BulkCsvSyntaxErrorAtCommentEnd(parser.m_rowCount);
            }

            /// <summary>
            /// Default step before the buffer is refilled: CopyPreviousColumnValues handles the
            /// columns before the current ordinal. Every override except ColumnEndState's calls
            /// this first and then adds what the current column needs.
            /// </summary>
            internal virtual void ProcessEndOfBuffer(CsvParser parser)
            {
                parser.CopyPreviousColumnValues();
            }

            /// <summary>
            /// Running out of input is an error by default. Only FindRowStartState and
            /// LineCommentState override this, so the stream may end between rows or inside a
            /// comment. Ending anywhere else throws, including inside a last row that lacks a line
            /// break.
            /// </summary>
            internal virtual void ProcessEndOfStream(CsvParser parser)
            {
                throw DCEM.BulkCsvUnexpectedEndOfFile(parser.m_rowCount, parser.m_currentColumnOrdinal);
            }
        }

        /// <summary>
        /// Entry state of every row, set by Read. It skips spaces and tabs, sends a slash to
        /// comment detection and hands any other character on to StartState.
        /// </summary>
        private sealed class FindRowStartState : ParserState
        {
            /// <summary>
            /// One shared instance per state. States keep no per-parse data, so a transition is
            /// just an assignment of the target's SingletonInstance.
            /// </summary>
            static internal ParserState SingletonInstance = new FindRowStartState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == ' ' || currentChar == '\t')
                {
                }
                else if (currentChar == '/')
                {
                    // The slash is marked as the start of a value in case it turns out not to
                    // begin a comment.
                    parser.MarkValueBeginning();
                    parser.CurrentState = MaybeLineCommentState.SingletonInstance;
                }
                else
                {
                    // Pushed back so that the increment after this call leaves m_bufferIndex on
                    // this character. Read stops at StartState, and ReadColumn then processes the
                    // character first.
                    parser.PushbackCharacter();
                    parser.CurrentState = StartState.SingletonInstance;
                }
            }

            /// <summary>
            /// No value text is pending between rows, so after the base step the value pointer goes
            /// back to the -1 sentinel.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.ResetValuePointer();
            }

            /// <summary>
            /// End of stream before any row content is the normal end of the file, and Read then
            /// returns false.
            /// </summary>
            internal override void ProcessEndOfStream(CsvParser parser)
            {
            }
        }

        /// <summary>
        /// Reached after a slash at the start of a row. It decides between a comment line and an
        /// ordinary value that begins with '/'.
        /// </summary>
        private sealed class MaybeLineCommentState : ParserState
        {
            static internal ParserState SingletonInstance = new MaybeLineCommentState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '/')
                {
                    // Two slashes: the value mark is dropped and the column is reset. This also
                    // discards a slash that CopyPartialCurrentValue may already have handed to the
                    // column when a refill fell between the two slashes.
                    parser.ResetValuePointer();
                    parser.m_currentColumn.Reset();
                    parser.CurrentState = LineCommentState.SingletonInstance;
                }
                else
                {
                    // The second character is examined again in BuildValueState while the mark
                    // stays on the slash, so the slash becomes part of the value. Read stops here
                    // because BuildValueState is one of its exit states.
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            /// <summary>
            /// A refill can fall between the two slashes, so the slash already seen is handed to
            /// the column and the mark restarts at 0 in the new buffer.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Consumes comment text up to a line feed or carriage return. A comment line never changes
        /// m_rowCount, so it does not count as a row.
        /// </summary>
        private sealed class LineCommentState : ParserState
        {
            static internal ParserState SingletonInstance = new LineCommentState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '\r')
                {
                    parser.CurrentState = MaybeLineCommentEndState.SingletonInstance;
                }
                else if (currentChar == '\n')
                {
                    parser.CurrentState = FindRowStartState.SingletonInstance;
                }
            }

            /// <summary>
            /// Comment text is never kept, so only the -1 sentinel is set for the value pointer.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.ResetValuePointer();
            }

            /// <summary>
            /// The file may end inside a final comment line that has no line break.
            /// </summary>
            internal override void ProcessEndOfStream(CsvParser parser)
            {
            }
        }

        /// <summary>
        /// After a carriage return in a comment, only a line feed is accepted, and the machine then
        /// searches for the next row start.
        /// </summary>
        private sealed class MaybeLineCommentEndState : ParserState
        {
            static internal ParserState SingletonInstance = new MaybeLineCommentEndState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '\n')
                {
                    parser.CurrentState = FindRowStartState.SingletonInstance;
                }
                else
                {
                    CommentEndError(currentChar, parser);
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.ResetValuePointer();
            }
        }

        /// <summary>
        /// State at the start of each column. It chooses between a null, a quoted value, a possible
        /// LOBFILE tag, a null last column at a line break, or an unquoted value, and skips leading
        /// blanks.
        /// </summary>
        private sealed class StartState : ParserState
        {
            static internal ParserState SingletonInstance = new StartState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == ' ' || currentChar == '\t')
                {
                    // ignore leading whitespace
                }
                else if (currentChar == ',')
                {
                    // Only blanks came before the comma, so the column is null rather than an
                    // empty string.
                    parser.RecordNullValue();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '"')
                {
                    parser.CurrentState = BeginDelimitedValueState.SingletonInstance;
                }
                else if (currentChar == '{')
                {
                    // The filename offset is counted from the '{', which itself counts as 1. The
                    // value is also marked at '{' so the text can fall back to an ordinary value
                    // if the tag does not match.
                    parser.ResetFilenamePointers();
                    parser.IncrementFilenameOffset();
                    parser.MarkValueBeginning();
                    parser.CurrentState = LobFileTag1State.SingletonInstance;
                }
                else if (currentChar == '\n')
                {
                    // An empty last column at a line break is null.
                    // IncrementRowAndVerifyColumnCount throws if this is not the last ordinal.
                    parser.RecordNullValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '\r')
                {
                    // Same as a line feed, but the line feed that must follow is still consumed by
                    // MaybeColumnEndState before the column counts as ended.
                    parser.RecordNullValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = MaybeColumnEndState.SingletonInstance;
                }
                else
                {
                    // The value starts at this character, and BuildValueState scans the rest
                    // without further calls per character.
                    parser.MarkValueBeginning();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            /// <summary>
            /// No value characters are marked yet, so only what the column already holds is copied,
            /// and the mark is cleared.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyRecordedCurrentValue();
            }
        }

        /// <summary>
        /// Terminal state of a column. ReadColumn's inner loop stops as soon as a state switches to
        /// it, then advances the ordinal and resets the state to StartState.
        /// </summary>
        private sealed class ColumnEndState : ParserState
        {
            static internal ParserState SingletonInstance = new ColumnEndState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                // do nothing state to end parsing
            }

            /// <summary>
            /// Does not call the base method, so previous columns are not copied from this state.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
            }
        }

        /// <summary>
        /// Entered after a carriage return that ends a row. The row counter has already advanced,
        /// and the required line feed closes the column.
        /// </summary>
        private sealed class MaybeColumnEndState : ParserState
        {
            static internal ParserState SingletonInstance = new MaybeColumnEndState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '\n')
                {
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else
                {
                    RowEndError(currentChar, parser);
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyRecordedCurrentValue();
            }
        }

        /// <summary>
        /// Entered after an opening quote. The next character decides between an empty string and
        /// the start of quoted content.
        /// </summary>
        private sealed class BeginDelimitedValueState : ParserState
        {
            static internal ParserState SingletonInstance = new BeginDelimitedValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '"')
                {
                    // an empty, delimited string is empty (non-null), not null
                    parser.RecordEmptyStringValue();
                    parser.CurrentState = DelimitedValueState.SingletonInstance;
                }
                else
                {
                    // The mark is set on the first character inside the quotes, so the opening
                    // quote is not part of the value.
                    parser.MarkValueBeginning();
                    parser.CurrentState = BuildDelimitedValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyRecordedCurrentValue();
            }
        }

        /// <summary>
        /// Consumes every character, commas and line breaks included, until the next quote.
        /// RecordValue then takes the characters from the mark up to, but not including, that
        /// quote.
        /// </summary>
        private sealed class BuildDelimitedValueState : ParserState
        {
            static internal ParserState SingletonInstance = new BuildDelimitedValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '"')
                {
                    parser.RecordValue();
                    parser.CurrentState = DelimitedValueState.SingletonInstance;
                }
            }

            /// <summary>
            /// Quoted text may span refills, so the part in the old buffer is handed to the column
            /// and the mark restarts at 0.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Follows a closing quote. After "ab" a comma ends the column. A quote right away, as in
        /// "ab""c", marks the value beginning at that second quote and returns to
        /// BuildDelimitedValueState, so the next recorded segment starts with one literal quote.
        /// Any other character is a syntax error.
        /// </summary>
        private sealed class DelimitedValueState : ParserState
        {
            static internal ParserState SingletonInstance = new DelimitedValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '"')
                {
                    parser.MarkValueBeginning();
                    parser.CurrentState = BuildDelimitedValueState.SingletonInstance;
                }
                else if (currentChar == '\n')
                {
                    // Row end inside the last column: the column count is verified and the line
                    // feed ends the column at once.
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == ',')
                {
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '\r')
                {
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = MaybeColumnEndState.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                    // Blanks after the closing quote are allowed only if nothing but more blanks
                    // precedes the next separator.
                    parser.CurrentState = WhitespaceAfterValueState.SingletonInstance;
                }
                else
                {
                    ColumnEndError(currentChar, parser);
                }
            }

            /// <summary>
            /// The quoted segment is already recorded, so no unrecorded characters lie in the
            /// buffer.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyRecordedCurrentValue();
            }
        }

        /// <summary>
        /// Accepts only spaces and tabs until a comma or line break. Used after a closing quote and
        /// after a complete LOBFILE tag, whose values were recorded before the blanks.
        /// </summary>
        private sealed class WhitespaceAfterValueState : ParserState
        {
            static internal ParserState SingletonInstance = new WhitespaceAfterValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '\n')
                {
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == ',')
                {
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '\r')
                {
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = MaybeColumnEndState.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                }
                else
                {
                    ColumnEndError(currentChar, parser);
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyRecordedCurrentValue();
            }
        }

        /// <summary>
        /// Scans unquoted text. Ordinary characters stay in this state with no call at all, and a
        /// blank moves to MaybeWhitespaceInValueState so that blanks at the end of the value can be
        /// trimmed.
        /// </summary>
        private sealed class BuildValueState : ParserState
        {
            static internal ParserState SingletonInstance = new BuildValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '\n')
                {
                    // The value spans from the mark to just before the line feed.
                    parser.RecordValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == ',')
                {
                    parser.RecordValue();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '\r')
                {
                    parser.RecordValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = MaybeColumnEndState.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                    // The first blank is counted here, and any further blanks are counted in
                    // MaybeWhitespaceInValueState.
                    parser.StartCountingWhitespaceCharacters();
                    parser.CurrentState = MaybeWhitespaceInValueState.SingletonInstance;
                }
            }

            /// <summary>
            /// A long value may span several refills. Each time, the part in the old buffer is
            /// handed over and the mark restarts at 0.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Tracks a run of blanks that may end the value. For ab followed by two spaces and a
        /// comma, the count reaches 2, RecordValue records 4 characters and TrimValue(2) leaves ab.
        /// </summary>
        private sealed class MaybeWhitespaceInValueState : ParserState
        {
            static internal ParserState SingletonInstance = new MaybeWhitespaceInValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '\n')
                {
                    parser.RecordValue();
                    parser.RemoveTrailingWhitespaceFromValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == ',')
                {
                    parser.RecordValue();
                    parser.RemoveTrailingWhitespaceFromValue();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '\r')
                {
                    parser.RecordValue();
                    parser.RemoveTrailingWhitespaceFromValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = MaybeColumnEndState.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                    parser.IncrementTrailingWhitespaceCharacterCount();
                }
                else
                {
                    // A non-blank character means the blanks were inside the value, so they stay
                    // in it. The character needs no pushback because BuildValueState would only
                    // consume it, and separators are handled above. The count restarts at the next
                    // blank through StartCountingWhitespaceCharacters.
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }


        /// <summary>
        /// First of the states matching, case-insensitively, '{', optional blanks, DD, at least one
        /// blank, LOBFILE, at least one blank, a quoted filename, optional blanks and '}'. Each
        /// matched character up to the opening quote increments m_filenameOffset. Any mismatch
        /// pushes the character back and falls back to BuildValueState, keeping the text from '{'
        /// as an ordinary value.
        /// </summary>
        private sealed class LobFileTag1State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag1State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'D' || currentChar == 'd')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag2State.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                    parser.IncrementFilenameOffset();
                }
                else
                {
                    // The character is scanned again in BuildValueState, and the mark at '{' is
                    // kept.
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Second D of the tag; no blanks are allowed between the two.
        /// </summary>
        private sealed class LobFileTag2State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag2State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'D' || currentChar == 'd')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag3State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Exactly one blank must follow DD here, and further blanks are taken by LobFileTag4State.
        /// </summary>
        private sealed class LobFileTag3State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag3State();

            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == ' ' || currentChar == '\t')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag4State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Skips any further blanks before the L of LOBFILE, counting them in the filename offset.
        /// </summary>
        private sealed class LobFileTag4State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag4State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'L' || currentChar == 'l')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag5State.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                    parser.IncrementFilenameOffset();
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Each of the next letter states accepts one letter of LOBFILE in either case and
        /// otherwise falls back the same way.
        /// </summary>
        private sealed class LobFileTag5State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag5State();

            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'O' || currentChar == 'o')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag6State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        private sealed class LobFileTag6State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag6State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'B' || currentChar == 'b')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag7State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        private sealed class LobFileTag7State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag7State();

            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'F' || currentChar == 'f')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag8State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        private sealed class LobFileTag8State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag8State();

            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'I' || currentChar == 'i')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag9State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        private sealed class LobFileTag9State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag9State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'L' || currentChar == 'l')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag10State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        private sealed class LobFileTag10State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag10State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == 'E' || currentChar == 'e')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag11State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// At least one blank must follow LOBFILE; more are skipped in LobFileTag12State.
        /// </summary>
        private sealed class LobFileTag11State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag11State();

            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == ' ' || currentChar == '\t')
                {
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = LobFileTag12State.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        private sealed class LobFileTag12State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag12State();

            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == ' ' || currentChar == '\t')
                {
                    parser.IncrementFilenameOffset();
                }
                else if (currentChar == '"')
                {
                    // The opening quote is counted too, so m_filenameOffset now points at the
                    // filename's first character.
                    parser.IncrementFilenameOffset();
                    parser.CurrentState = BeginLobFilenameValueState.SingletonInstance;
                }
                else
                {
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Counts the first character after the opening quote as part of the filename without
        /// testing it.
        /// </summary>
        private sealed class BeginLobFilenameValueState : ParserState
        {
            static internal ParserState SingletonInstance = new BeginLobFilenameValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                parser.IncrementFilenameCharacterCount();
                parser.CurrentState = BuildLobFilenameValueState.SingletonInstance;
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// Counts filename characters until the closing quote. Commas and line breaks are counted
        /// like any other character.
        /// </summary>
        private sealed class BuildLobFilenameValueState : ParserState
        {
            static internal ParserState SingletonInstance = new BuildLobFilenameValueState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == '"')
                {
                    parser.CurrentState = LobFileTag13State.SingletonInstance;
                }
                else
                {
                    parser.IncrementFilenameCharacterCount();
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// After the closing quote only blanks and '}' are accepted. Anything else clears the
        /// filename pointers and falls back to an ordinary value that is still marked at '{'.
        /// </summary>
        private sealed class LobFileTag13State : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTag13State();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {
                if (currentChar == ' ' || currentChar == '\t')
                {
                }
                else if (currentChar == '}')
                {
                    parser.CurrentState = LobFileTagEndState.SingletonInstance;
                }
                else
                {
                    parser.ResetFilenamePointers();
                    parser.PushbackCharacter();
                    parser.CurrentState = BuildValueState.SingletonInstance;
                }
            }

            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }

        /// <summary>
        /// The tag is complete. The recorded value is the whole tag text from '{', and the filename
        /// offset and length are recorded beside it, relative to that text.
        /// </summary>
        private sealed class LobFileTagEndState : ParserState
        {
            static internal ParserState SingletonInstance = new LobFileTagEndState();
            internal override void ProcessNextChar(char currentChar, CsvParser parser)
            {

                if (currentChar == '\n')
                {
                    parser.RecordValue();
                    parser.RecordFilenameValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == ',')
                {
                    parser.RecordValue();
                    parser.RecordFilenameValue();
                    parser.CurrentState = ColumnEndState.SingletonInstance;
                }
                else if (currentChar == '\r')
                {
                    parser.RecordValue();
                    parser.RecordFilenameValue();
                    parser.IncrementRowAndVerifyColumnCount();
                    parser.CurrentState = MaybeColumnEndState.SingletonInstance;
                }
                else if (currentChar == ' ' || currentChar == '\t')
                {
                    // Unlike an unquoted value, the blanks after '}' are not recorded, because the
                    // value is taken before them. WhitespaceAfterValueState then allows only more
                    // blanks before the separator.
                    parser.RecordValue();
                    parser.RecordFilenameValue();
                    parser.CurrentState = WhitespaceAfterValueState.SingletonInstance;
                }
                else
                {
                    ColumnEndError(currentChar, parser);
                }
            }

            /// <summary>
            /// The tag text is still pending, so the part in the old buffer is handed to the column
            /// as a partial value.
            /// </summary>
            internal override void ProcessEndOfBuffer(CsvParser parser)
            {
                base.ProcessEndOfBuffer(parser);
                parser.CopyPartialCurrentValue();
            }
        }


        /// <summary>
        /// Window of input characters. Values are recorded as offsets into it, so anything still
        /// needed must be handed over before m_reader.Read overwrites it.
        /// </summary>
        readonly private char [] m_buffer;
        private StreamReader m_reader;
        private CsvColumnCollection m_columns;
        private int m_readBufferSize;
        /// <summary>
        /// When set, columns already passed are reset instead of copied at a refill, as done in
        /// CopyPreviousColumnValues.
        /// </summary>
        private bool m_sequentialAccess;

        /// <summary>
        /// The state that receives the next character. The states reassign it through CurrentState,
        /// and Read and ReadColumn reassign it directly.
        /// </summary>
        private ParserState m_currentState;

        /// <summary>
        /// Next position in m_buffer to process. When it equals m_charsInBuffer, the buffer is
        /// exhausted and must be refilled.
        /// </summary>
        private int m_bufferIndex;
        /// <summary>
        /// Count returned by the last m_reader.Read. It is 0 before the first read, which makes the
        /// first loop iteration refill.
        /// </summary>
        private int m_charsInBuffer;

        private bool m_skipping;        
    
        /// <summary>
        /// Ordinal of the column being parsed. It equals m_columns.Count once the last column of a
        /// row has ended, which tells Read that the row needs no finishing.
        /// </summary>
        private int m_currentColumnOrdinal;
        /// <summary>
        /// Column receiving values; null after the last column of a row.
        /// </summary>
        private CsvColumn m_currentColumn;

        // pointers used to find value tags and extract values
        private int m_valueOffset;
        /// <summary>
        /// Position of the LOBFILE filename counted from the '{' of the value, and the filename's
        /// character count.
        /// </summary>
        private int m_filenameOffset;
        private int m_filenameLength;

        // The number of whitespace characters found at the trail of the value.
        private int m_trailingWhitespaceCharacterCount;

        /// <summary>
        /// Rows ended so far, incremented at each row-ending line break. Comment lines are not
        /// counted. Used for row skipping and in error reports.
        /// </summary>
        private int m_rowCount;
        /// <summary>
        /// True until the first Read, which then has no earlier row to finish. Before it,
        /// m_currentState and m_currentColumn are still unset.
        /// </summary>
        private bool m_firstRead;

		/// <summary>
		/// Skips the rows before rowOffset, counted from 1. With rowOffset 3, rows 1 and 2 are
		/// parsed to their end and dropped, and the caller's first Read returns row 3. A rowOffset
		/// of 1 or less skips nothing.
		/// </summary>
		internal CsvParser(StreamReader reader, CsvColumnCollection columns, int readBufferSize, bool sequentialAccess, int rowOffset)
		{
            m_reader = reader;
            m_columns = columns;
            m_sequentialAccess = sequentialAccess;

            // The buffer size is fixed for the parser's life. A value longer than the buffer is
            // handed to its column piece by piece through CopyPartialCurrentValue at each refill.
            m_buffer = new char[readBufferSize];
            m_readBufferSize = readBufferSize;

            m_firstRead = true;

            m_skipping = true;
            // Each skipped row is parsed to its end, because m_rowCount only advances at a
            // row-ending line break. The loop stops early if Read finds the end of the stream.
            while (m_rowCount + 1 < rowOffset && Read())
            {
                ReadColumn(m_columns.Count - 1);
            }
            m_skipping = false;
        }

        #region state change triggers

        /// <summary>
        /// Used between rows, after a comment and after a value has been recorded.
        /// </summary>
        private void ResetValuePointer()
        {
            // sentinel no text value
            m_valueOffset = -1;
        }

        /// <summary>
        /// Called when a possible LOBFILE tag begins, after a filename is recorded, and when a row
        /// starts.
        /// </summary>
        private void ResetFilenamePointers()
        {
            m_filenameOffset = 0;
            m_filenameLength = 0;
        }

        /// <summary>
        /// Marks the current character as the first of the value. Because the loops increment
        /// m_bufferIndex only after processing, a later RecordValue measures up to the separator
        /// and excludes it.
        /// </summary>
        private void MarkValueBeginning()
        {
            m_valueOffset = m_bufferIndex;
        }

        private void IncrementTrailingWhitespaceCharacterCount()
        {
            ++m_trailingWhitespaceCharacterCount;
        }

        private void IncrementFilenameOffset()
        {
            ++m_filenameOffset;
        }

        private void IncrementFilenameCharacterCount()
        {
            ++m_filenameLength;
        }

        /// <summary>
        /// Undoes the increment that follows every ProcessNextChar call, so the same character is
        /// processed again under the state just set.
        /// </summary>
        private void PushbackCharacter()
        {
            --m_bufferIndex;
        }

        /// <summary>
        /// Records m_buffer from the mark to the current character, excluding it. With the mark at
        /// 4 and a comma at 7, the column gets offset 4 and length 3.
        /// </summary>
        private void RecordValue()
        {
            m_currentColumn.RecordValue(m_buffer, m_valueOffset, m_bufferIndex - m_valueOffset);
            ResetValuePointer();
        }

        /// <summary>
        /// Called at every row-ending line break, so a row must end in its last column. With 3
        /// columns, a line break while parsing ordinal 1 throws, reporting 3 expected and 2 found.
        /// </summary>
        private void IncrementRowAndVerifyColumnCount()
        {
            ++m_rowCount;
            if (m_currentColumnOrdinal != m_columns.Count - 1)
                throw DCEM.BulkCsvUnexpectedColumnCount(m_rowCount, m_columns.Count, m_currentColumnOrdinal + 1);
        }

        /// <summary>
        /// Every caller records the value first, so the count is trimmed from text the column
        /// already holds.
        /// </summary>
        private void RemoveTrailingWhitespaceFromValue()
        {
            m_currentColumn.TrimValue(m_trailingWhitespaceCharacterCount);
        }

        /// <summary>
        /// A null is distinct from the zero-length value that a pair of quotes records.
        /// </summary>
        private void RecordNullValue()
        {
            m_currentColumn.IsNull = true;
        }

        /// <summary>
        /// Past the last column, m_currentColumn becomes null and the ordinal equals Count.
        /// ReadColumn's loop and Read both test this.
        /// </summary>
        private void IncrementColumn()
        {
            m_currentColumnOrdinal++;
            if (m_currentColumnOrdinal < m_columns.Count) 
            {
                m_currentColumn = m_columns.ColumnArray[m_currentColumnOrdinal];
            }
            else
            {
                m_currentColumn = null;
            }
        }

        /// <summary>
        /// Starts at 1 because the blank that triggers it is the first blank that may end the
        /// value.
        /// </summary>
        private void StartCountingWhitespaceCharacters()
        {
            m_trailingWhitespaceCharacterCount = 1;
        }

        /// <summary>
        /// For {DD LOBFILE "a.txt"}, the offset is 13, the position of a when '{' is at 0, and the
        /// length is 5. Both pointers are cleared after recording.
        /// </summary>
        private void RecordFilenameValue()
        {
            m_currentColumn.RecordFilenameValue(m_filenameOffset, m_filenameLength);
            ResetFilenamePointers();
        }

        /// <summary>
        /// A zero-length value at offset 0, no matter where the quotes sit in the buffer.
        /// </summary>
        private void RecordEmptyStringValue()
        {
            m_currentColumn.RecordValue(m_buffer, 0, 0);
        }

        /// <summary>
        /// Resets every column and makes column 0 current, so at least one column must exist.
        /// </summary>
        private void ResetForNewRow()
        {
            for (int colOrd = 0; colOrd < m_columns.Count; colOrd++)
            {
                m_columns.ColumnArray[colOrd].Reset();
            }
            m_currentColumnOrdinal = 0;
            m_currentColumn = m_columns.ColumnArray[0];
            ResetValuePointer();
            ResetFilenamePointers();
        }

        /// <summary>
        /// Columns before the current ordinal are finished. With sequential access they are reset,
        /// otherwise each one's recorded value is copied before the refill. The current column is
        /// left to the calling state.
        /// </summary>
        private void CopyPreviousColumnValues()
        {
            for (int i = 0; i < m_currentColumnOrdinal; i++)
            {
                if (m_sequentialAccess)
                {
                    m_columns.ColumnArray[i].Reset();
                }
                else
                {
                    m_columns.ColumnArray[i].CopyValue();
                }
            }
        }

        /// <summary>
        /// For a value still being scanned: hands the column the characters from the mark to the
        /// buffer end, then sets the mark to 0 because the refill restarts at index 0. With a full
        /// buffer of 8 and the mark at 5, 3 characters go over, and a separator at index 4 of the
        /// new buffer later records offset 0, length 4.
        /// </summary>
        private void CopyPartialCurrentValue()
        {
            m_currentColumn.CopyValue(m_buffer, m_valueOffset, m_bufferIndex - m_valueOffset);
            m_valueOffset = 0;
        }

        /// <summary>
        /// For states whose value text is already recorded or not yet begun: the column copies what
        /// it holds and the mark is cleared.
        /// </summary>
        private void CopyRecordedCurrentValue()
        {
            m_currentColumn.CopyValue();
            m_valueOffset = -1;
        }

        #endregion

        /// <summary>
        /// Moves to the next data row. It finishes the current row if the caller stopped early,
        /// resets all columns, then scans past blanks and comment lines. It returns false at end of
        /// stream. On true, the machine is in StartState or BuildValueState with m_bufferIndex on
        /// the next character for ReadColumn.
        /// </summary>
        internal bool Read()
        {
            if (m_firstRead)
            {
                m_firstRead = false;
            }
            else
            {
                // If the caller read only some columns, the rest of the row is consumed so
                // scanning resumes at a row start. After the last column the ordinal equals Count
                // and nothing is left.
                if (m_currentColumnOrdinal < m_columns.Count)
                {
                    ReadColumn(m_columns.Count - 1);
                }
            }

            ResetForNewRow();
            m_currentState = FindRowStartState.SingletonInstance;
            do
            {
                // Buffer exhausted: either the stream has ended, or the state saves what it needs
                // and the buffer is refilled from index 0.
                if (m_bufferIndex == m_charsInBuffer)
                {
                    if (m_reader.EndOfStream)
                    {
                        m_currentState.ProcessEndOfStream(this);
                        return false;
                    }
                    else
                    {
                        // Must run before the refill, because it hands over characters that the
                        // refill overwrites.
                        m_currentState.ProcessEndOfBuffer(this);
                        m_charsInBuffer = m_reader.Read(m_buffer, 0, m_buffer.Length);
                        m_bufferIndex = 0;
                    }
                }
                else
                {
                    m_currentState.ProcessNextChar(m_buffer[m_bufferIndex], this);
                    ++m_bufferIndex;
                }
            } while (m_currentState != StartState.SingletonInstance && m_currentState != BuildValueState.SingletonInstance);

            return true;
        }

        /// <summary>
        /// Parses forward until column ordinal is complete, running one inner loop per column that
        /// ends in ColumnEndState. Columns already passed are never revisited, so an ordinal below
        /// the current one does nothing.
        /// </summary>
        internal void ReadColumn(int ordinal)
        {
            while (m_currentColumnOrdinal <= ordinal)
            {
                do
                {
                    if (m_bufferIndex == m_charsInBuffer)
                    {
                        if (m_reader.EndOfStream)
                        {
                            // Every state reachable here throws on end of stream, so a row cut off
                            // by the end of the file raises an error.
                            m_currentState.ProcessEndOfStream(this);
                        }
                        else
                        {
                            m_currentState.ProcessEndOfBuffer(this);
                            m_charsInBuffer = m_reader.Read(m_buffer, 0, m_buffer.Length);
                            m_bufferIndex = 0;
                        }
                    }
                    else
                    {
                        m_currentState.ProcessNextChar(m_buffer[m_bufferIndex], this);
                        ++m_bufferIndex;
                    }
                } while (m_currentState != ColumnEndState.SingletonInstance);
                // Moves to the next column, or to null past the last, and starts it in StartState.
                IncrementColumn();
                m_currentState = StartState.SingletonInstance;
            }
        }

        private int BufferIndex
        {
            get { return m_bufferIndex; }
        }

        /// <summary>
        /// Setter the states use to make their transitions.
        /// </summary>
        private ParserState CurrentState
        {
            get { return m_currentState; }
            set { m_currentState = value; }
        }

	}

}
