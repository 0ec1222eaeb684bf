/*
 * Holds the literal of a date, time or timestamp escape, taken from the parse tree with its
 * surrounding quotes removed, and returns its fields as substrings at fixed offsets chosen by the
 * inherited EscapeType.
 */
using System;
using MiviTra.Parser;

namespace MiviTra.Common
{
	internal class CommonTimestampEscape : CommonEscape
	{
		internal const string footprint= "$Revision:   1.2.2.0  $"; 
		private string m_value;
		internal CommonTimestampEscape(BaseSQLTreeNode escapeRoot): 
			base(escapeRoot)
		{
			m_value= "";
			// The literal is the third child of the escape node: the leftmost child, then two
			// right siblings.
			BaseSQLTreeNode node = escapeRoot;
			node = node.leftMostChild();
			node = node.getRightSibling();
			node = node.getRightSibling();
			m_value= node.Value;
			this.validateValue();

		}
		/// <summary>
		/// Drops the first and last characters; a value shorter than two characters makes Substring
		/// throw.
		/// </summary>
		internal void validateValue()
		{
			/* Take the single quotes off */
			m_value= m_value.Substring(1,m_value.Length-2);
		}
		/// <summary>
		/// Offsets assume a layout like yyyy-mm-dd for dates and yyyy-mm-dd hh:mm:ss for
		/// timestamps; any other escape type gets null.
		/// </summary>
		internal string getYear()
		{
			if (DATE== this.EscapeType)
			{
				return m_value.Substring(0,4);
			}
			else if (TIMESTAMP==this.EscapeType)
			{
				return m_value.Substring(0,4);
			}
			else
			{
				return null;
			}
		}
		internal string getMonth()
		{
			if (DATE== this.EscapeType)
			{
				return m_value.Substring(5,2);
			}
			else if (TIMESTAMP==this.EscapeType)
			{
				return m_value.Substring(5,2);
			}
			else
			{
				return null;
			}
		}
		internal string getDay()
		{
			if (DATE== this.EscapeType)
			{
				return m_value.Substring(8,2);
			}
			else if (TIMESTAMP==this.EscapeType)
			{
				return m_value.Substring(8,2);
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Time literals start with the hour, so hh:mm:ss puts hour, minutes and seconds at 0, 3
		/// and 6, while timestamps shift them to 11, 14 and 17.
		/// </summary>
		internal string getHour()
		{
			if (TIME== this.EscapeType)
			{
				return m_value.Substring(0,2);
			}
			else if (TIMESTAMP==this.EscapeType)
			{
				return m_value.Substring(11,2);
			}
			else
			{
				return null;
			}
		}
		internal string getMinutes()
		{
			if (TIME== this.EscapeType)
			{
				return m_value.Substring(3,2);
			}
			else if (TIMESTAMP==this.EscapeType)
			{
				return m_value.Substring(14,2);
			}
			else
			{
				return null;
			}
		}
		internal string getSeconds()
		{
			if (TIME== this.EscapeType)
			{
				return m_value.Substring(6,2);
			}
			else if (TIMESTAMP==this.EscapeType)
			{
				return m_value.Substring(17,2);
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Returns the tail from the first dot inclusive, e.g. ".25" from hh:mm:ss.25; with no dot,
		/// or a dot at index 0, it returns null.
		/// </summary>
		internal string getSecondsFraction()
		{
			int frac;
			if ((frac= m_value.IndexOf('.')) > 0)
			{
				return m_value.Substring(frac, m_value.Length-frac);
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// These three return the same stripped literal whatever the escape type.
		/// </summary>
		internal string getTimestamp()
		{
			return m_value;
		}
		internal string getTime()
		{
			return m_value;
		}
		internal string getDate()
		{
			return m_value;
		
		}
	}
}
