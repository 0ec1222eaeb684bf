/*
 * Turns a parse tree back into SQL text by walking it with a TreeVisitor, with this object's Visit
 * doing the per-node work. GenerateTextMode collects the text in a StringBuilder, while WriteTo
 * passes it to a ResultWriter along with an encoding.
 */
using System;
using System.Text;
using System.Collections;

namespace MiviTra.Parser
{
	/// <summary>
	/// This class parses a tree and constructs a new sql string as a result.
	/// </summary>
	internal partial class SqlTextGenerator : NodeVisitor
	{
		internal const string SqlTextGeneratorRevision = "$Revision$";
		private int lastDepth = -1;
		
		private bool kindOnly;
		private bool textRequested;
		private StringBuilder output;
		private ResultWriter writer = null;
		private Encoding encoding;
		
		/// <summary>
		/// In kind-only mode the text is split on whitespace and '(' with empty pieces skipped.
		/// 'SELECT a' gives 'select', 'CREATE TABLE t(x)' gives 'CREATE TABLE', 'insert into t'
		/// gives 'insert', and empty output gives ''.
		/// </summary>
		internal string GenerateTextMode(ParseNode node, bool statementKindOnly)
		{
			TreeVisitor walker = new TreeVisitor();
			kindOnly = statementKindOnly;
			output = new StringBuilder();
			walker.SetVisitor(this);
			walker.Traverse(node);
			if (statementKindOnly)
			{
				char[] separators = new char[]
					{' ', '\t', '\n', '\r', '\f', '('};
				StringSplitter splitter = new StringSplitter(output.ToString(), separators);
				IEnumerator words = splitter.GetEnumerator();
				String kind = "";
				if (words.MoveNext())
				{
					kind = (String) words.Current;
					if (kind.ToUpper().StartsWith("SELECT"))
					{
						kind = "select";
					}
					else if (kind.ToUpper().StartsWith("CREATE"))
					{
						if (words.MoveNext())
						{
							kind = kind + " " + (String) words.Current;
						}
					}
				}
				return kind;
			}
			else
				return output.ToString();
		}
		
		public void  WriteTo(ParseNode node, ResultWriter resultWriter, Encoding textEncoding)
		{
			TreeVisitor walker = new TreeVisitor();
			writer = resultWriter;
			encoding = textEncoding;
			walker.SetVisitor(this);
			walker.Traverse(node);
		}
		internal string GenerateText(ParseNode node)
		{
			// Behaves as GenerateTextMode with kind-only off, but also sets textRequested, which
			// stays set for later calls on this instance.
			textRequested = true;
			return GenerateTextMode(node, false);
		}
	}
}
