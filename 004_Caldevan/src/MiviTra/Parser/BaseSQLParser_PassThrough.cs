using System;

namespace MiviTra.Parser {
/// <summary>
/// This parser passes straight through to the underlying engine without doing anything.
/// </summary>
internal sealed class BaseSQLParser_PassThrough : BaseSQLParser
{
    internal const String footprint = "$Revision:   1.5  $";
    
    internal override BaseSQLTreeNode  parse(String SQL, char quotedIdentifierDelimitor)
    {
        // The SQL text is wrapped unchanged in one child node under a root node, so the engine
        // receives exactly what the caller wrote.
        BaseSQLTreeNode	baseNode = new BaseSQLTreeNode(1001);
        BaseSQLTreeNode	node = new BaseSQLTreeNode(1016, SQL);
        baseNode.setNextChild(node);
		
        return baseNode;
    }
}		
}
