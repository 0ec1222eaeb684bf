/*
 * Chooses the kind code this visitor works with from the statement's token type.
 */
using System.Collections;

namespace MiviTra.Parser
{
	internal partial class TokenClassifier : NodeVisitor
	{
		internal const string TokenClassifierRevision = "$Revision$";

		private int kind;
		private ArrayList items = new ArrayList();

		/// <summary>
		/// The at-parameter check takes precedence over the colon check; a type matching neither
		/// gives 1018.
		/// </summary>
		internal TokenClassifier(TokenKind tokenType)
		{
			if (SqlStatement.UsesAtParameters(tokenType))
			{
				kind = 1049;
			}
			else if (SqlStatement.UsesColonParameters(tokenType))
			{
				kind = 1050;
			}
			else
			{
				kind = 1018;
			}
		}
	}
}
