// Replacement of the TidyNetLib library, which no registry serves: TidyWriter writes the document
// that AngleSharp parsed as tidied markup, following the formatting, XML and encoding options.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using AngleSharp.Dom;

namespace TidyNetLib
{
	/// <summary>
	/// Writes a parsed document as markup; every node passes through WriteNode and every character
	/// through Emit, where lines are indented and wrapped.
	/// </summary>
	internal class TidyWriter
	{
		private static readonly HashSet<String> sVoidElements = new HashSet<String>()
		{
			"area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
		};
		private static readonly HashSet<String> sRawTextElements = new HashSet<String>() { "script", "style" };
		private static readonly HashSet<String> sBlockElements = new HashSet<String>()
		{
			"html", "head", "body", "title", "meta", "link", "style", "script", "base", "div", "p", "h1", "h2", "h3", "h4", "h5",
			"h6", "ul", "ol", "li", "dl", "dt", "dd", "table", "caption", "thead", "tbody", "tfoot", "tr", "td", "th", "form",
			"fieldset", "blockquote", "pre", "hr", "address", "center", "noscript", "section", "article", "nav", "header",
			"footer", "aside", "main", "figure", "select", "option"
		};
		private static readonly HashSet<String> sOptionalEndTags = new HashSet<String>()
		{
			"p", "li", "dt", "dd", "td", "th", "tr", "option", "head", "body", "html"
		};
		private static readonly String[] sFontSizes = { "x-small", "small", "medium", "large", "x-large", "xx-large", "xxx-large" };
		private const String sStrictDoctype = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">";
		private const String sLooseDoctype = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">";

		private TidyOptions mOptions;
		private Boolean mXmlOut;
		private StringBuilder mOut = new StringBuilder();
		private Int32 mLineStart;                   // index in mOut where the current line begins
		private Int32 mBreakAt = -1;                // index of the last space on the line where it may be broken
		private String mLineIndent = String.Empty;  // indent of the current line, repeated where it is wrapped
		private Int32 mPendingDepth = -1;           // depth of the new line that the next output starts, or -1
		private Int32 mPreDepth;                    // number of pre elements around the current node

		public TidyWriter(TidyOptions options)
		{
			mOptions = options;
			mXmlOut = options.XmlTags || options.XmlOut || options.XhtmlOut;
		}

		/// <summary>
		/// Returns the document as markup. hasBodyTag tells whether the input had a body tag, for
		/// show-body-only auto.
		/// </summary>
		public String Write(IDocument document, Boolean hasBodyTag)
		{
			if (mOptions.MakeClean && !mOptions.XmlTags)
				Clean(document);

			Boolean bodyOnly = (mOptions.BodyOnly == TidyTriState.eYes) || (mOptions.BodyOnly == TidyTriState.eAuto && !hasBodyTag);
			if (bodyOnly && document.Body != null)
			{
				WriteChildren(document.Body, -1);
			}
			else
			{
				if (mOptions.XmlOut || mOptions.XmlTags)
					Emit("<?xml version=\"1.0\" encoding=\"" + mOptions.InCharEncoding.WebName + "\"?>\n");
				String doctype = DoctypeText(document.Doctype);
				if (doctype != null)
					Emit(doctype + "\n");
				WriteChildren(document, -1);
			}
			TrimLine();
			if (mOut.Length != mLineStart)
				mOut.Append('\n');
			return mOut.ToString();
		}

		/// <summary>
		/// The doctype that the doctype option asks for, or null for none.
		/// </summary>
		private String DoctypeText(IDocumentType doctype)
		{
			switch (mOptions.DocType)
			{
				case TidyDoctypeModes.eStrict:
					return sStrictDoctype;
				case TidyDoctypeModes.eLoose:
					return sLooseDoctype;
				case TidyDoctypeModes.eAuto:
					if (doctype == null)
						return mOptions.XmlTags ? null : "<!DOCTYPE html>";
					String text = "<!DOCTYPE " + doctype.Name;
					if (!String.IsNullOrEmpty(doctype.PublicIdentifier))
						text += " PUBLIC \"" + doctype.PublicIdentifier + "\"";
					if (!String.IsNullOrEmpty(doctype.SystemIdentifier))
						text += (String.IsNullOrEmpty(doctype.PublicIdentifier) ? " SYSTEM" : "") + " \"" + doctype.SystemIdentifier + "\"";
					return text + ">";
				default:
					return null;
			}
		}

		/// <summary>
		/// Replaces center, font and nobr by div and span elements whose classes, named by the
		/// css prefix and a number, a new style element in the head defines.
		/// </summary>
		private void Clean(IDocument document)
		{
			Dictionary<String, String> classes = new Dictionary<String, String>();
			foreach (IElement element in document.QuerySelectorAll("center, font, nobr").ToList())
			{
				List<String> rules = new List<String>();
				if (element.LocalName == "center")
					rules.Add("text-align: center");
				else if (element.LocalName == "nobr")
					rules.Add("white-space: nowrap");
				else
				{
					String color = element.GetAttribute("color");
					String face = element.GetAttribute("face");
					String size = element.GetAttribute("size");
					Int32 sizeNum;
					if (color != null)
						rules.Add("color: " + color);
					if (face != null)
						rules.Add("font-family: " + face);
					if (size != null)
						rules.Add("font-size: " + (Int32.TryParse(size, out sizeNum) && sizeNum >= 1 && sizeNum <= 7 ? sFontSizes[sizeNum - 1] : size));
				}
				String style = String.Join("; ", rules);
				if (!classes.ContainsKey(style))
					classes.Add(style, mOptions.CSSPrefix + (classes.Count + 1));

				IElement replacement = document.CreateElement(element.LocalName == "center" ? "div" : "span");
				foreach (IAttr attr in element.Attributes.Where(attr => element.LocalName != "font" || !(attr.Name == "color" || attr.Name == "face" || attr.Name == "size")))
				{
					replacement.SetAttribute(attr.Name, attr.Value);
				}
				replacement.ClassList.Add(classes[style]);
				while (element.HasChildNodes)
				{
					replacement.AppendChild(element.FirstChild);
				}
				element.Parent.ReplaceChild(replacement, element);
			}
			if (classes.Count != 0 && document.Head != null)
			{
				IElement styleElement = document.CreateElement("style");
				styleElement.TextContent = "\n" + String.Concat(classes.Select(entry => "." + entry.Value + " { " + entry.Key + " }\n"));
				document.Head.AppendChild(styleElement);
			}
		}

		private void WriteChildren(INode parent, Int32 depth)
		{
			foreach (INode node in parent.ChildNodes)
			{
				WriteNode(node, depth + 1);
			}
		}

		private void WriteNode(INode node, Int32 depth)
		{
			switch (node.NodeType)
			{
				case NodeType.Element:
					WriteElement((IElement)node, depth);
					break;
				case NodeType.Text:
					WriteText(node);
					break;
				case NodeType.Comment:
					Emit("<!--" + node.TextContent + "-->");
					break;
			}
		}

		private Boolean IsBlock(INode node)
		{
			return mOptions.IndentContent && mPreDepth == 0 && node is IElement && (mOptions.XmlTags || sBlockElements.Contains(((IElement)node).LocalName));
		}

		private void WriteElement(IElement element, Int32 depth)
		{
			String name = mOptions.XmlTags ? element.NodeName : element.LocalName;
			if (mOptions.UpperCaseTags && !mXmlOut)
				name = name.ToUpper();
			Boolean block = IsBlock(element);
			if (block)
				mPendingDepth = depth;

			Emit("<" + name);
			if (mOptions.XhtmlOut && element.LocalName == "html" && !element.HasAttribute("xmlns"))
				Emit(" xmlns=\"http://www.w3.org/1999/xhtml\"");
			foreach (IAttr attr in element.Attributes)
			{
				if (attr.Value.Length == 0 && !mXmlOut)
					Emit(" " + attr.Name);
				else
					Emit(" " + attr.Name + "=\"" + Escape(attr.Value.Length == 0 ? attr.Name : attr.Value, true) + "\"");
			}

			Boolean empty = mOptions.XmlTags ? !element.HasChildNodes : sVoidElements.Contains(element.LocalName);
			if (empty)
			{
				Emit(mXmlOut ? " />" : ">");
			}
			else
			{
				Emit(">");
				if (!mOptions.XmlTags && sRawTextElements.Contains(element.LocalName))
				{
					Emit(element.TextContent);
				}
				else
				{
					Boolean pre = !mOptions.XmlTags && element.LocalName == "pre";
					mPreDepth += pre ? 1 : 0;
					Boolean blockContent = block && element.Children.Any(IsBlock);
					if (blockContent)
						mPendingDepth = depth + 1;
					WriteChildren(element, depth);
					mPreDepth -= pre ? 1 : 0;
					if (blockContent)
						mPendingDepth = depth;
				}
				if (mXmlOut || !mOptions.HideEndTags || !sOptionalEndTags.Contains(element.LocalName))
					Emit("</" + name + ">");
			}
			if (block)
				mPendingDepth = depth;
		}

		/// <summary>
		/// Writes text escaped. When indenting, outside pre, its white space is collapsed and
		/// dropped at the start of a line.
		/// </summary>
		private void WriteText(INode node)
		{
			String text = node.TextContent;
			if (mOptions.IndentContent && mPreDepth == 0)
			{
				text = Regex.Replace(text, "[ \t\r\n]+", " ");
				if (mPendingDepth >= 0 || mOut.Length == mLineStart + mLineIndent.Length)
					text = text.TrimStart(' ');
				if (text.Length == 0)
					return;
			}
			Emit(Escape(text, false), mPreDepth == 0);
		}

		/// <summary>
		/// Escapes markup characters, and the quote in an attribute value. A no-break space, and
		/// each character outside ASCII, is written as a numeric reference under numeric-entities
		/// or where the output encoding cannot hold it.
		/// </summary>
		private String Escape(String text, Boolean attribute)
		{
			StringBuilder escaped = new StringBuilder();
			for (Int32 idx = 0; idx < text.Length; ++idx)
			{
				Char ch = text[idx];
				if (ch == '&')
					escaped.Append("&amp;");
				else if (ch == '<')
					escaped.Append("&lt;");
				else if (ch == '>')
					escaped.Append("&gt;");
				else if (ch == '"' && attribute)
					escaped.Append("&quot;");
				else if (ch == '\u00a0' && !mOptions.NumEntities && !mXmlOut)
					escaped.Append("&nbsp;");
				else if (ch > 127)
				{
					String chars = (Char.IsHighSurrogate(ch) && idx + 1 < text.Length) ? text.Substring(idx++, 2) : ch.ToString();
					if (mOptions.NumEntities || !CanHold(chars))
						escaped.Append("&#" + Char.ConvertToUtf32(chars, 0) + ";");
					else
						escaped.Append(chars);
				}
				else
					escaped.Append(ch);
			}
			return escaped.ToString();
		}

		private Boolean CanHold(String chars)
		{
			Encoding encoding = mOptions.InCharEncoding;
			return encoding.GetString(encoding.GetBytes(chars)) == chars;
		}

		/// <summary>
		/// Ends the current line without its trailing spaces.
		/// </summary>
		private void TrimLine()
		{
			while (mOut.Length > mLineStart && mOut[mOut.Length - 1] == ' ')
				mOut.Length--;
		}

		private void Emit(String markup)
		{
			Emit(markup, false);
		}

		/// <summary>
		/// Appends markup, first starting the pending new line. When breakable, each space in it
		/// is a place where the line may be wrapped at WrapLen.
		/// </summary>
		private void Emit(String markup, Boolean breakable)
		{
			if (mPendingDepth >= 0)
			{
				TrimLine();
				if (mOut.Length != mLineStart)
					mOut.Append('\n');
				mLineStart = mOut.Length;
				mLineIndent = new String(' ', 2 * mPendingDepth);
				mOut.Append(mLineIndent);
				mBreakAt = -1;
				mPendingDepth = -1;
			}
			foreach (Char ch in markup)
			{
				if (ch == '\n')
				{
					mLineStart = mOut.Length + 1;
					mBreakAt = -1;
				}
				else if (ch == ' ' && breakable && mOut.Length > mLineStart + mLineIndent.Length)
					mBreakAt = mOut.Length;
				mOut.Append(ch);

				if (mOptions.WrapLen > 0 && mOut.Length - mLineStart > mOptions.WrapLen && mBreakAt > mLineStart)
				{
					mOut[mBreakAt] = '\n';
					mOut.Insert(mBreakAt + 1, mLineIndent);
					mLineStart = mBreakAt + 1;
					mBreakAt = -1;
				}
			}
		}
	}
}
