using System;

namespace Core.Common
{
	internal partial class VersionStamp
	{
		/// <summary>
		/// Reads the literal of a date, time or timestamp escape ({d '...'}, {t '...'},
		/// {ts '...'}): the third child of the escape node, after the brace and the keyword. The
		/// quotes stay until StripDelimiters.
		/// </summary>
		internal VersionStamp(MiviTra.Parser.ParseNode ba) : base(ba)
		{
			MiviTra.Parser.ParseNode literal = ba.GetFirstChild().GetNextSibling().GetNextSibling();
			stamp = Tokenizer.GenerateTextMode(literal, false).Trim();
		}

		/// <summary>
		/// Kind of the escape: ParseState1 time, ParseState2 date, ParseState3 timestamp.
		/// </summary>
		private int Mode
		{
			get { return this.Context.Kind; }
		}
	}
}
