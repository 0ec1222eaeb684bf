namespace MiviTra.Parser 
{
	internal sealed partial class TokenCollector 
	{
		/// <summary>
		/// Collects the parameter marker nodes of the dialect's kind in statement order.
		/// </summary>
		internal override bool Visit( ParseNode node, int level ) 
		{
			if( node.Kind == this.tokenCode ) 
			{
				this.tokens.Add( node );
			}
			return true;
		}
	}
}
