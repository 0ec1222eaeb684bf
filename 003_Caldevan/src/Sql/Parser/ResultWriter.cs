/*
 * Abstract sink for generated text, given the encoding to write it with.
 */
using System;
using System.Text;

namespace MiviTra.Parser
{
	internal abstract class ResultWriter
	{
		internal abstract void Write(String text, Encoding encoding);
	}
}
