using System;
using System.Text;
using MiviTra.Parser;

namespace MiviTra.Common
{
	/// <summary>
	/// The parent class for parsing the Call and Function Escapes
	/// </summary>
	internal class CommonEscapeParameterList : CommonEscape
	{
		internal const string footprint = "$Revision:   1.2.2.0  $";

		/// <summary>
		/// Parser node type codes for a parameter and for a separating comma.
		/// </summary>
		private const int ParameterTag = 1024;
		private const int CommaTag = 1019;

		internal BaseSQLTreeNode leftmostParameter;


		internal CommonEscapeParameterList(BaseSQLTreeNode escapeRoot):base(escapeRoot)
		{
			// Runs a virtual override from the base constructor, before the subclass constructor
			// body runs; the override may only use state set by this point.
			setLeftmostparameter();
		}

		/// <summary>
		/// Returns the number of parameters in this ODBC Function escape sequence.
		/// </summary>
		/// <returns> the number of parameters that the ODBC 
		/// driver will pass to the backing DBMS database
		/// </returns>
		internal int ParameterCount
		{
			get
			{
				BaseSQLTreeNode curParameter = leftmostParameter;
				int parameterCount = 0;
				while (curParameter != null)
				{
					// Commas and other sibling nodes are skipped; only parameter nodes are
					// counted.
					if (curParameter.Type == ParameterTag)
						parameterCount++;

					curParameter = curParameter.getRightSibling();
				}

				return parameterCount;
			}
		}

		/// <summary>
		/// Returns the specified parameter as a serialized SQL string fragment
		/// </summary>
		/// <param name="parameterIndex">the 1 based index of the parameter to be returned</param>
		/// <returns> the parameter expression as specified by the parameterIndex argument or null 
		/// if no parameter was found at parameterIndex
		/// </returns>
		public StringBuilder getParameter(int parameterIndex)
		{
			BaseSQLTreeNode curParameter = leftmostParameter;
			int parameterCount = 0;
			while (curParameter != null)
			{
				if (curParameter.Type == ParameterTag)
				{
					parameterCount++;
					// The index is 1-based; zero, negative or too-large values return null.
					if (parameterCount == parameterIndex)
						return new StringBuilder(generateText(curParameter));
				}

				curParameter = curParameter.getRightSibling();
			}

			return null;
		}

		/// <summary>
		/// Returns all the parameters in a comma separated serialized sql
		/// </summary>
		/// <returns> a serialized sql string of the comma separated parameters</returns>
		public string getAllParameters()
		{
			StringBuilder parameters = new StringBuilder();
			BaseSQLTreeNode curNode = leftmostParameter;
			while (curNode != null)
			{
				// The text is rebuilt from the parameter and comma nodes in tree order; any other
				// sibling adds nothing.
				if (curNode.Type == ParameterTag)
					parameters.Append(generateText(curNode));
				else if (curNode.Type == CommaTag)
					parameters.Append(", ");
				curNode = curNode.getRightSibling();
			}

			return parameters.ToString();
		}


		/// <summary>
		/// Overridden by inheriting classes to initialize the leftmostParameter
		/// instance variable
		/// </summary>
		internal virtual void setLeftmostparameter()
		{
		}

		/// <summary>
		/// serializes the given node to SQL
		/// </summary>
		/// <param name="node">the node to be serialized</param>
		/// <returns> the serialized SQL string</returns>
		private string generateText(BaseSQLTreeNode node)
		{
			// A serialization failure returns null instead of throwing, so the callers append
			// nothing or return null.
			try
			{
				return generator.generateSQL(node,false);
			}
			catch (Exception)
			{
				return null;
			}
		}

	}
}
