using System;
using System.Text;
using MiviTra.Parser;

namespace MiviTra.Common
{
	/// <summary>
	/// Parser class for call escape sequences (
	/// {&#64;retunrValue = Call MyProcedureName (parameterList)}
	/// {Call MyProcedureName (parameterList)}
	/// </summary>
	internal class CommonCallEscape:CommonEscapeParameterList
	{
		internal const string footprint = "$Revision:   1.3.2.0  $";

		/// <summary>
		/// The Tree node corresponding to the return parameter of the call (if any)
		/// </summary>
		private BaseSQLTreeNode returnParameter;

		/// <summary> Constructor creates a new CallEscape to represent
		/// a parsed Call escape sequence
		/// </summary>
		/// <param name="escapeRoot">the root of a subTree in the main query tree 
		/// containing the parsed escape sequence
		/// </param>
		internal CommonCallEscape(BaseSQLTreeNode escapeRoot):base(escapeRoot)
		{
		}


		/// <summary> 
		/// Returns the return parameter of the function call form of the Call escape.
		/// </summary>
		internal string ReturnParameter
		{
			get
			{
				// In the procedure form no return parameter is set, and generation is given null.
				return generator.generateSQL(returnParameter, false);
			}
		}


		/// <summary> 
		/// Returns the procedure name from either the procedure call or function call Escape
		/// </summary>
		internal StringBuilder ProcedureName
		{
			get
			{
				BaseSQLTreeNode procNode = escapeRoot.leftMostChild();
				// The procedure form skips two leading children before the name; the function form
				// skips four, passing the return parameter and the equals sign.
				if (EscapeType == CALL_PROCEDURE)
				{
					procNode = procNode.getRightSibling();
					procNode = procNode.getRightSibling();
				}
				else {
					// In a Call Function Escape (procNode is the return parameter
					// either a null productions or a parameter followed by an equals
					// advance past the return parameter and the equal sign
					procNode = procNode.getRightSibling();
					procNode = procNode.getRightSibling();
					procNode = procNode.getRightSibling();
					procNode = procNode.getRightSibling();
				}

				// A failure to generate the name returns null instead of throwing.
				try
				{
					return new StringBuilder(generator.generateSQL(procNode, false));
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		/// <summary> 
		/// initialize the returnParameter and parameterList tree node variables
		/// </summary>
		internal override void setLeftmostparameter()
		{
			// The call escape  may start with
			// {Call procedureName(Parameters) }
			// or {&#64;returnParameter= Call procedureName(Parameters)}
			// We need to set the 
			// leftmost parameter node either way

			// get the left most child of the escape
			leftmostParameter = escapeRoot.leftMostChild();

			// see if there is a return parameter 
			if (EscapeType == CommonEscape.CALL_FUNCTION)
			{
				// advance past the return parameter node and the equals node
				returnParameter = leftmostParameter = leftmostParameter.getRightSibling();

				leftmostParameter = leftmostParameter.getRightSibling();
			}

			// advance past the procedure/function name and the left paren
			leftmostParameter = leftmostParameter.getRightSibling();
			// Skips the name node and the left parenthesis.
			leftmostParameter = leftmostParameter.getRightSibling();

			// advance past the right parent and descend to the parameter list itself
			leftmostParameter = leftmostParameter.getRightSibling();
			// The node after the left parenthesis holds the list; its children are the parameters
			// and commas that the other methods walk.
			leftmostParameter = leftmostParameter.leftMostChild();
		}
	}
}
