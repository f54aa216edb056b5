// Replacement of the TidyNetLib library, which no registry serves: Tidy parses a document with
// AngleSharp, reports its faults, writes it out again and keeps statistics on what it tidied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Dom.Events;
using AngleSharp.Html.Parser;
using AngleSharp.Xml.Parser;

namespace TidyNetLib
{
	/// <summary>
	/// Parses and writes documents by its Options, and counts the messages of each document.
	/// </summary>
	public class Tidy
	{
		/// <summary>
		/// The length and message counts of one tidied document.
		/// </summary>
		class DocSummary
		{
			public String mPath;
			public Int64 mLength;
			public Int32 mErrors;
			public Int32 mWarnings;
			public Int32 mInfos;
		}

		private TidyOptions mOptions = new TidyOptions();
		private List<DocSummary> mSummaries = new List<DocSummary>();
		private Stack<DocSummary> mUnsized = new Stack<DocSummary>();
		private Int64 mContentLength;
		private Dictionary<String, Int32> mNodeCounts = new Dictionary<String, Int32>();

		public TidyOptions Options
		{
			get { return mOptions; }
		}

		/// <summary>
		/// Length in bytes of the last parsed document. A value set after Summarize is the length
		/// that a web server gave: it replaces the one recorded for the latest summarized document
		/// not yet given one, so that pages tidied in between, as linked pages are, keep theirs. A
		/// negative value, an unknown length, keeps the parsed one.
		/// </summary>
		public Int64 ContentLength
		{
			get { return mContentLength; }
			set
			{
				mContentLength = value;
				if (mUnsized.Count != 0)
				{
					DocSummary summary = mUnsized.Pop();
					if (value >= 0)
						summary.mLength = value;
				}
			}
		}

		/// <summary>
		/// Reads input in Options.InCharEncoding, parses it, adds its messages and writes the
		/// tidied document to output, which is flushed but left open.
		/// </summary>
		public void Parse(Stream input, Stream output, TidyMessageCollection messages)
		{
			Encoding encoding = mOptions.InCharEncoding;
			String text = new StreamReader(input, encoding, false).ReadToEnd();
			mContentLength = encoding.GetByteCount(text);

			List<TidyMessage> found = new List<TidyMessage>();
			IDocument document;
			if (mOptions.XmlTags)
			{
				try
				{
					document = new XmlParser(new XmlParserOptions() { IsKeepingSourceReferences = true }).ParseDocument(text);
				}
				catch (XmlParseException ex)
				{
					messages.Add(new TidyMessage(MessageLevel.eError, ex.Position.Line, ex.Position.Column, ex.Message));
					mNodeCounts.Clear();
					return;
				}
			}
			else
			{
				HtmlParser parser = new HtmlParser(new HtmlParserOptions() { IsKeepingSourceReferences = true });
				parser.Error += (sender, ev) =>
				{
					HtmlErrorEvent error = (HtmlErrorEvent)ev;
					found.Add(new TidyMessage(MessageLevel.eWarn, error.Position.Line, error.Position.Column, error.Message));
				};
				document = parser.ParseDocument(text);
			}

			foreach (IElement element in document.All.Where(el => el is IHtmlUnknownElement))
			{
				AddMessageAt(element, found, MessageLevel.eError, "<" + element.LocalName + "> is not recognized!");
			}
			if (document.Doctype != null)
				found.Add(new TidyMessage(MessageLevel.eInfo, 1, 1, "Document type is " + document.Doctype.Name));
			else
				found.Add(new TidyMessage(MessageLevel.eInfo, 1, 1, "Document has no DOCTYPE"));
			messages.AddRange(found.OrderBy(msg => msg.Line).ThenBy(msg => msg.Column));

			mNodeCounts = document.All.GroupBy(el => el.LocalName).ToDictionary(group => group.Key, group => group.Count());

			byte[] bytes = encoding.GetBytes(new TidyWriter(mOptions).Write(document, Regex.IsMatch(text, @"<body[\s>]", RegexOptions.IgnoreCase)));
			output.Write(bytes, 0, bytes.Length);
			output.Flush();

			CollectResources(document);
		}

		/// <summary>
		/// Adds the document's img sources, a hrefs and a names to the Options sets, and each class
		/// that its style elements define to Options.Styles with the number of elements using it.
		/// </summary>
		private void CollectResources(IDocument document)
		{
			foreach (IElement element in document.QuerySelectorAll("img[src]"))
				mOptions.ImgSrcSet.Add(element.GetAttribute("src"));
			foreach (IElement element in document.QuerySelectorAll("a[href]"))
				mOptions.AHrefSet.Add(element.GetAttribute("href"));
			foreach (IElement element in document.QuerySelectorAll("a[name]"))
				mOptions.ANameSet.Add(element.GetAttribute("name"));
			foreach (IElement style in document.QuerySelectorAll("style"))
			{
				// Only the selectors are searched: comments and declaration blocks are dropped.
				String selectors = Regex.Replace(style.TextContent, @"/\*.*?\*/|\{[^}]*\}", " ", RegexOptions.Singleline);
				foreach (Match match in Regex.Matches(selectors, @"\.(-?[_a-zA-Z][_a-zA-Z0-9-]*)"))
				{
					String name = match.Groups[1].Value;
					mOptions.Styles[name] = document.All.Count(element => element.ClassList.Contains(name));
				}
			}
		}

		/// <summary>
		/// Adds a message at the element's place in the input.
		/// </summary>
		private static void AddMessageAt(IElement element, List<TidyMessage> found, MessageLevel level, String text)
		{
			Int32 line = (element.SourceReference != null) ? element.SourceReference.Position.Line : 0;
			Int32 column = (element.SourceReference != null) ? element.SourceReference.Position.Column : 0;
			found.Add(new TidyMessage(level, line, column, text));
		}

		/// <summary>
		/// Records the document at path, with the last parsed length and the counts of messages.
		/// </summary>
		public void Summarize(String path, TidyMessageCollection messages)
		{
			DocSummary summary = new DocSummary()
			{
				mPath = path,
				mLength = mContentLength,
				mErrors = messages.Count(msg => msg.Level == MessageLevel.eError),
				mWarnings = messages.Count(msg => msg.Level == MessageLevel.eWarn),
				mInfos = messages.Count(msg => msg.Level == MessageLevel.eInfo)
			};
			mSummaries.Add(summary);
			mUnsized.Push(summary);
		}

		/// <summary>
		/// Writes a line for each summarized document and their totals.
		/// </summary>
		public void SummaryReport(TextWriter writer)
		{
			writer.WriteLine("----Summary----");
			foreach (DocSummary doc in mSummaries)
			{
				writer.WriteLine("{0} Length:{1:N0} Errors:{2} Warnings:{3} Info:{4}", doc.mPath, doc.mLength, doc.mErrors, doc.mWarnings, doc.mInfos);
			}
			writer.WriteLine("Documents:{0} Length:{1:N0} Errors:{2} Warnings:{3} Info:{4}", mSummaries.Count, mSummaries.Sum(doc => doc.mLength),
				mSummaries.Sum(doc => doc.mErrors), mSummaries.Sum(doc => doc.mWarnings), mSummaries.Sum(doc => doc.mInfos));
		}

		/// <summary>
		/// Writes each element name of the last parsed document with its count.
		/// </summary>
		public void NodeStats(TextWriter writer)
		{
			foreach (KeyValuePair<String, Int32> count in mNodeCounts)
			{
				writer.WriteLine("{0,20} {1}", count.Key, count.Value);
			}
		}
	}
}
