/*
 * Represents a parse tree as linked nodes, each with an integer kind, optional text, a parent link
 * and a first-child link, with children chained through nextSibling. Callers build trees with
 * AddChild, AppendSibling and SetFirstChild, and restructure them with ReplaceChild and
 * ClearChildren. Walkers such as SubtreeWalker read the tree through GetFirstChild and
 * GetNextSibling. GetPreviousSibling and ReplaceChild navigate through parent links, so those
 * links must be set on the nodes they touch.
 */
using System;

namespace MiviTra.Parser
{
	/// <summary>
	/// This class describes a node in a list organized as a parse tree.
	/// </summary>
	internal class ParseNode
	{
		internal const string ParseNodeRevision = "$Revision$";
		internal const int TokenKind8192 = 8192;
		internal const int TokenKind8193 = 8193;
		internal const int TokenKind8194 = 8194;
		internal const int TokenKind8196 = 8196;
		internal const int TokenKind8200 = 8200;
		internal const int TokenKind8208 = 8208;
		internal const int TokenKind8209 = 8209;
		internal const int TokenKind8210 = 8210;
		internal const int TokenKind8212 = 8212;
		internal const int TokenKind8214 = 8214;
		internal const int TokenKind1001 = 1001;
		internal const int TokenKind1002 = 1002;
		internal const int TokenKind1003 = 1003;
		internal const int TokenKind1004 = 1004;
		internal const int TokenKind1005 = 1005;
		internal const int TokenKind1006 = 1006;
		internal const int TokenKind1007 = 1007;
		internal const int TokenKind1008 = 1008;
		internal const int TokenKind1009 = 1009;
		internal const int TokenKind1010 = 1010;
		internal const int TokenKind1011 = 1011;
		internal const int TokenKind1012 = 1012;
		internal const int TokenKind1013 = 1013;
		internal const int TokenKind1014 = 1014;
		internal const int TokenKind1015 = 1015;
		internal const int TokenKind1016 = 1016;
		internal const int TokenKind1018 = 1018;
		internal const int TokenKind1019 = 1019;
		internal const int TokenKind1020 = 1020;
		internal const int TokenKind1021 = 1021;
		internal const int TokenKind1022 = 1022;
		internal const int TokenKind1023 = 1023;
		internal const int TokenKind1024 = 1024;
		internal const int TokenKind1035 = 1035;
		internal const int TokenKind1036 = 1036;
		internal const int TokenKind1037 = 1037;
		internal const int TokenKind1038 = 1038;
		internal const int TokenKind1039 = 1039;
		internal const int TokenKind1040 = 1040;
		internal const int TokenKind1041 = 1041;
		internal const int TokenKind1042 = 1042;
		internal const int TokenKind1043 = 1043;
		internal const int TokenKind1044 = 1044;
		internal const int TokenKind1045 = 1045;
		internal const int TokenKind1046 = 1046;
		internal const int TokenKind1047 = 1047;
		internal const int TokenKind1048 = 1048;
		internal const int TokenKind1049 = 1049;
		internal const int TokenKind1050 = 1050;

		private int kind;
		private String text;

		/// <summary>
		/// Children form a singly linked list from firstChild through nextSibling with no tail
		/// pointer, so every append walks to the end of the list.
		/// </summary>
		private ParseNode parent;
		private ParseNode nextSibling;
		private ParseNode firstChild;

		internal ParseNode(int nodeKind)
		{
			kind = nodeKind;
		}

		internal ParseNode(int nodeKind, String nodeText)
		{
			kind = nodeKind;
			text = nodeText;
		}

		internal int Kind
		{
			set
			{
				this.kind = value;
			}

			get
			{
				return kind;
			}
		}

		internal String Text
		{
			set
			{
				text = value;
			}

			get
			{
				return text;
			}
		}

		internal ParseNode Parent
		{
			set
			{
				parent = value;
			}

			get
			{
				return parent;
			}
		}
		
		/// <summary>
		/// Uses the same field as the Parent property.
		/// </summary>
		internal void SetParent(ParseNode node)
		{
			parent = node;
		}

		internal ParseNode GetParent()
		{
			return parent;
		}

		/// <summary>
		/// Case-insensitive comparison; a null value matches only null text.
		/// </summary>
		internal bool MatchesText(String value)
		{
			return String.Compare(value, (String) text, true) == 0;
		}

		// Add a child node, appending it after any existing children.
		internal void AddChild(ParseNode child)
		{
			if (child != null)
			{
				child.parent = this;

				if (firstChild == null)
				{
					firstChild = child;
				}
				else
				{
					ParseNode last = firstChild;
					for (; last.nextSibling != null; last = last.nextSibling)
					{
					}
					last.nextSibling = child;
				}
				// Reparents the nodes already chained after child, which the assignment above does
				// not reach.
				for (; child.nextSibling != null; child = child.nextSibling)
				{
					child.nextSibling.parent = this;
				}
			}
		}

		internal void SetNextSibling(ParseNode node)
		{
			nextSibling = node;
		}

		/// <summary>
		/// The node joins after this node's last sibling and takes this node's parent; any nodes
		/// chained after it keep their own parent.
		/// </summary>
		internal void AppendSibling(ParseNode node)
		{
			if (node != null)
			{
				ParseNode last = this;
				for (; last.nextSibling != null; last = last.nextSibling)
				{
				}
				last.nextSibling = node;
				node.parent = parent;
			}
		}

		internal ParseNode GetFirstChild()
		{
			return firstChild;
		}

		internal ParseNode GetNextSibling()
		{
			return nextSibling;
		}

		/// <summary>
		/// Walks the parent's child list up to this node. For children A and B, B gets A, but A
		/// gets the parent itself; a node without a parent gets null.
		/// </summary>
		internal ParseNode GetPreviousSibling()
		{
			ParseNode previous = null;
			if (parent != null)
			{
				for (ParseNode current = parent.firstChild; current != this; current = current.nextSibling)
				{
					previous = current;
				}
				if (previous == null)
				{
					previous = parent;
				}
			}
			return previous;
		}

		/// <summary>
		/// Unlinks the list head and clears each child's parent; the sibling links among the old
		/// children are left in place.
		/// </summary>
		internal void ClearChildren()
		{
			if (firstChild != null)
			{
				ParseNode child = firstChild;
				firstChild = null;
				for (; child != null; child = child.nextSibling)
				{
					child.parent = null;
				}
			}
		}

		/// <summary>
		/// Replaces the head without detaching or reparenting the old children; node must not be
		/// null.
		/// </summary>
		internal void SetFirstChild(ParseNode node)
		{
			firstChild = node;
			node.parent = this;
		}
		
		/// <summary>
		/// Splices replacement in place of the run from first up to the sibling that is last or
		/// contains it, and first must have a parent. With children A, B, C, D, calling
		/// ReplaceChild(B, C, R) leaves A, R, D, and replacement's own next link is overwritten.
		/// </summary>
		internal void  ReplaceChild(ParseNode first, ParseNode last, ParseNode replacement)
		{
			ParseNode owner = first.GetParent();
			ParseNode end;
			if (owner.firstChild == first)
			{
				owner.firstChild = replacement;
				// When first was the head child, replacement takes owner as its parent.
				replacement.parent = owner;
			}
			else
			{
				ParseNode previous = owner.firstChild;
				for (; previous.nextSibling != first; previous = previous.nextSibling)
				{
				}
				previous.nextSibling = replacement;
				replacement.parent = previous.parent;
			}
			end = first;
			// Stops at the first sibling, counting from first onward, that is last or holds it
			// according to IsSameOrContains.
			for (; !IsSameOrContains(end, last); end = end.nextSibling)
			{
			}
			replacement.nextSibling = end.nextSibling;
		}
		
		/// <summary>
		/// Checks identity first, then falls back to NodeLocator.ContainsNode.
		/// </summary>
		private bool IsSameOrContains(ParseNode node, ParseNode target)
		{
			if (node == target)
			{
				return true;
			}
			else
			{
				NodeLocator finder = new NodeLocator();
				return finder.ContainsNode(node, target);
			}
		}
	}
}
