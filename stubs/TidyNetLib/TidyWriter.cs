// Replacement of the TidyNetLib library, which no registry serves: TidyWriter writes the document
// that AngleSharp parsed as tidied markup.
using System;
using System.Collections.Generic;
using System.Text;

using AngleSharp.Dom;

namespace TidyNetLib
{
	/// <summary>
	/// Writes a parsed document as markup; every node passes through WriteNode.
	/// </summary>
	internal class TidyWriter
	{
		private static readonly HashSet<String> sVoidElements = new HashSet<String>()
		{
			"area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
		};
		private static readonly HashSet<String> sRawTextElements = new HashSet<String>() { "script", "style" };

		private TidyOptions mOptions;
		private StringBuilder mOut = new StringBuilder();

		public TidyWriter(TidyOptions options)
		{
			mOptions = options;
		}

		/// <summary>
		/// Returns the document as markup.
		/// </summary>
		public String Write(IDocument document)
		{
			foreach (INode node in document.ChildNodes)
			{
				WriteNode(node);
			}
			mOut.Append('\n');
			return mOut.ToString();
		}

		private void WriteNode(INode node)
		{
			switch (node.NodeType)
			{
				case NodeType.DocumentType:
					mOut.Append(DoctypeText((IDocumentType)node)).Append('\n');
					break;
				case NodeType.Element:
					WriteElement((IElement)node);
					break;
				case NodeType.Text:
					Boolean raw = node.Parent != null && sRawTextElements.Contains(node.Parent.NodeName.ToLower());
					mOut.Append(raw ? node.TextContent : Escape(node.TextContent, false));
					break;
				case NodeType.Comment:
					mOut.Append("<!--").Append(node.TextContent).Append("-->");
					break;
			}
		}

		private static String DoctypeText(IDocumentType doctype)
		{
			String text = "<!DOCTYPE " + doctype.Name;
			if (!String.IsNullOrEmpty(doctype.PublicIdentifier))
				text += " PUBLIC \"" + doctype.PublicIdentifier + "\"";
			if (!String.IsNullOrEmpty(doctype.SystemIdentifier))
				text += (String.IsNullOrEmpty(doctype.PublicIdentifier) ? " SYSTEM" : "") + " \"" + doctype.SystemIdentifier + "\"";
			return text + ">";
		}

		private void WriteElement(IElement element)
		{
			String name = element.LocalName;
			mOut.Append('<').Append(name);
			foreach (IAttr attr in element.Attributes)
			{
				mOut.Append(' ').Append(attr.Name).Append("=\"").Append(Escape(attr.Value, true)).Append('"');
			}
			mOut.Append('>');
			if (sVoidElements.Contains(name))
				return;
			foreach (INode child in element.ChildNodes)
			{
				WriteNode(child);
			}
			mOut.Append("</").Append(name).Append('>');
		}

		/// <summary>
		/// Escapes markup characters, and the quote too in an attribute value.
		/// </summary>
		private String Escape(String text, Boolean attribute)
		{
			StringBuilder escaped = new StringBuilder();
			foreach (Char ch in text)
			{
				switch (ch)
				{
					case '&': escaped.Append("&amp;"); break;
					case '<': escaped.Append(attribute ? "<" : "&lt;"); break;
					case '>': escaped.Append(attribute ? ">" : "&gt;"); break;
					case '"': escaped.Append(attribute ? "&quot;" : "\""); break;
					case '\u00a0': escaped.Append("&nbsp;"); break;
					default: escaped.Append(ch); break;
				}
			}
			return escaped.ToString();
		}
	}
}
