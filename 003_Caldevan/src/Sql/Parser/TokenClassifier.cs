using System.Collections;

namespace Sql.Parser
{
	/// <summary>
	/// Picks one of three statement kinds from the token type; anything matching neither test falls
	/// back to 1018.
	/// </summary>
	internal class TokenClassifier : NodeVisitor
	{
		internal const string TokenClassifierRevision = "$Revision$";

		private int kind;
		private ArrayList items = new ArrayList();

		internal TokenClassifier(TokenType tokenType)
		{
			if (SqlStatement.MapsToKind1049(tokenType))
			{
				kind = 1049;
			}
			else if (SqlStatement.MapsToKind1050(tokenType))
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
