using Core.Common;

namespace MiviTra.Parser 
{
	internal partial class ValueReplacer 
	{
		/// <summary>
		/// Hands each escape node to the builder's matching hook; the text the hook gives takes the
		/// place of the escape. A hook that gives null leaves the escape as written.
		/// </summary>
		internal override bool Visit( ParseNode node, int level ) 
		{
			string text;
			switch( node.Kind ) 
			{
				case ParserBase.ParseState1:
				case ParserBase.ParseState2:
				case ParserBase.ParseState3:
					text = builder.RenderOrder( new VersionStamp( node ) );
					break;
				case ParserBase.ParseState4:
					text = builder.RenderSchemaTable( new SchemaParser( node ) );
					break;
				case ParserBase.ParseState5:
					text = builder.RenderJoin( new JoinNode( node ) );
					break;
				case ParserBase.ParseState6:
				case ParserBase.ParseState7:
					text = builder.RenderValue( new ParserStringReader( node ) );
					break;
				default:
					return true;
			}
			this.targetNode = node;
			this.pairedNode = null;
			this.ApplyReplacement( text, null );
			return true;
		}
	}
}
