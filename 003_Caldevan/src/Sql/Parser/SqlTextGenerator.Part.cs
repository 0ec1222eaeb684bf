namespace MiviTra.Parser
{
	internal partial class SqlTextGenerator
	{
		/// <summary>
		/// Writes the node's text to the string, or to the writer when no string is being built.
		/// With kindOnly the walk stops at the first text that is not whitespace, "create" or "(".
		/// </summary>
		internal override bool Visit(ParseNode node, int depth)
		{
			bool proceed = true;
			if (node.Text != null)
			{
				if (output != null)
				{
					output.Append(node.Text);
				}
				else
				{
					writer.Write(node.Text, encoding);
				}
			}
			if (kindOnly && node.Text != null && node.Kind != 1020)
			{
				// The statement's leading whitespace sits in front of its first word.
				string word = node.Text.Trim();
				if (word.Length != 0 && System.String.Compare(word, "create", true) != 0 && word != "(")
				{
					proceed = false;
				}
			}
			return proceed;
		}
	}
}
