namespace MiviTra.Parser 
{
	internal partial class ArgumentCollector 
	{
		/// <summary>
		/// Level of the first FROM clause (1008), -1 until it is reached.
		/// </summary>
		private int fromLevel = -1;

		/// <summary>
		/// Collects the tokens of the first FROM clause after the FROM keyword, without whitespace,
		/// and stops at the end of that clause.
		/// </summary>
		internal override bool Visit( ParseNode node, int level ) 
		{
			if( this.fromLevel == -1 ) 
			{
				if( node.Kind == 1008 ) 
				{
					this.fromLevel = level;
				}
				return true;
			}
			if( level <= this.fromLevel ) 
			{
				return false;
			}
			if( node.Text == null || node.Kind == 1020 ) 
			{
				return true;
			}
			string token = node.Text.Trim();
			if( token.Length == 0 ) 
			{
				return true;
			}
			if( this.index == 0 && string.Compare( token, "from", true ) == 0 ) 
			{
				this.index++;
				return true;
			}
			if( this.items == null ) 
			{
				this.items = new System.Collections.ArrayList();
			}
			this.items.Add( token );
			this.index++;
			return true;
		}
	}
}
