/*
 * Tests run TidyCmd through TidyRun on one sample page, which the constructor writes into a fresh
 * folder, and check the stdout or stderr text for the formatting, XML, encoding, doctype and
 * body-only options. xUnit builds a new instance for each test, so every test gets its own folder
 * and page. Tests that need other inputs write extra files into that folder before they run.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace TidyCmd.Tests
{
	/// <summary>
	/// Runs the formatting, XML and encoding options on a page that holds what each one changes.
	/// </summary>
	public class FormattingTests
	{
		/// <summary>
		/// Each part feeds a test: nested divs for indenting, the long paragraph for wrapping, é
		/// and &amp;nbsp; for -numeric, center, font and nobr for -clean, and the unclosed li and
		/// td for indenting and -omit.
		/// </summary>
		private const String sPage = "<!DOCTYPE html>\n<html><head><title>Options</title></head>\n<body>\n"
			+ "<div><div><p>Nested</p></div></div>\n"
			+ "<p>This long paragraph has many words that are wrapped at the column asked for.</p>\n"
			+ "<p>Caf\u00e9&nbsp;au lait</p>\n"
			+ "<center>Centered <font color=red>red</font></center>\n"
			+ "<p><nobr>no break</nobr><br>after</p>\n"
			+ "<ul><li>one<li>two</ul>\n"
			+ "<table><tr><td>a<td>b</tr></table>\n</body></html>\n";
		/// <summary>
		/// Run returns this same object, so mOut and mErr read after a call always belong to that
		/// call.
		/// </summary>
		private TidyRun mRun = new TidyRun();

		public FormattingTests()
		{
			mRun.Write("page.htm", sPage);
		}

		[Fact]
		public void IndentAndWrapLayOutTheLines()
		{
			// The expected text indents two spaces per level, with children of body at four, and
			// adds the missing </li> tags.
			String indented = mRun.Run("-indent", "page.htm").mOut;
			Assert.Contains("\n    <div>\n      <div>\n        <p>Nested</p>\n      </div>\n    </div>\n", indented);
			Assert.Contains("\n    <ul>\n      <li>one</li>\n      <li>two</li>\n    </ul>\n", indented);
			Assert.Contains("<p>This long paragraph has many words that are wrapped at the column asked for.</p>", mRun.Run("page.htm").mOut);

			// Splitting on newlines lets each wrapped line be matched whole: "<p>This long
			// paragraph has" is 26 chars and adding " many" would make 31, and the next line
			// reaches exactly 30 at "at".
			String[] lines = mRun.Run("-wrap=30", "page.htm").mOut.Split('\n');
			Assert.Contains("<p>This long paragraph has", lines);
			Assert.Contains("many words that are wrapped at", lines);
			Assert.Contains("the column asked for.</p>", lines);
		}

		[Fact]
		public void UpperAndCleanRewriteTheElements()
		{
			// The expected classes x1, x2 and x3 follow the document order of center, font and
			// nobr, with the rules written into a style block just before </HEAD>.
			String output = mRun.Run("-upper", "-clean", "--css-prefix", "x", "page.htm").mOut;
			Assert.Contains("<DIV class=\"x1\">Centered <SPAN class=\"x2\">red</SPAN></DIV>", output);
			Assert.Contains("<P><SPAN class=\"x3\">no break</SPAN><BR>after</P>", output);
			Assert.Contains(".x1 { text-align: center }\n.x2 { color: red }\n.x3 { white-space: nowrap }\n</STYLE></HEAD>", output);
			// With -upper a leftover center tag would print as CENTER, so its absence shows the
			// element was replaced.
			Assert.DoesNotContain("CENTER", output);
		}

		[Fact]
		public void NumericWritesReferences()
		{
			Assert.Contains("<p>Caf&#233;&#160;au lait</p>", mRun.Run("-numeric", "page.htm").mOut);
		}

		[Fact]
		public void OmitLeavesOutOptionalEndTagsExceptInXhtml()
		{
			// -omit is expected to drop </li>, </td>, </tr> and </body> but still write </tbody>
			// for the implied tbody, and adding -asxhtml brings the end tags back.
			String output = mRun.Run("-omit", "page.htm").mOut;
			Assert.Contains("<ul><li>one<li>two</ul>", output);
			Assert.Contains("<tr><td>a<td>b</tbody></table>", output);
			Assert.DoesNotContain("</body>", output);
			Assert.Contains("<li>one</li>", mRun.Run("-omit", "-asxhtml", "page.htm").mOut);
		}

		[Fact]
		public void XmlAndXhtmlOutputIsWellFormed()
		{
			String xml = mRun.Run("-asxml", "-clean", "page.htm").mOut;
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
			Assert.Contains("<br />", xml);
			// LoadXml throws on malformed XML, so this call is itself the well-formedness check.
			new XmlDocument().LoadXml(xml);
			String xhtml = mRun.Run("-asxhtml", "page.htm").mOut;
			Assert.Contains("<html xmlns=\"http://www.w3.org/1999/xhtml\">", xhtml);
			// With both options, the expected result is plain HTML: no namespace and no
			// self-closed br.
			String html = mRun.Run("-asxhtml", "-ashtml", "page.htm").mOut;
			Assert.Contains("<br>after", html);
			Assert.DoesNotContain("xmlns", html);
		}

		[Fact]
		public void XmlInputIsParsedAsXml()
		{
			mRun.Write("note.xhtml", "<note><To a=\"1\">Tove</To><empty/></note>");
			// Under -xml the tag case is kept, so To stays To, and the empty element is written as
			// <empty />.
			Assert.Contains("<note><To a=\"1\">Tove</To><empty /></note>", mRun.Run("-xml", "note.xhtml").mOut);
			mRun.Write("bad.xhtml", "<note>\n<to>Tove</from></note>");
			mRun.Run("-xml", "bad.xhtml");
			// "<to>Tove" fills 8 columns, so the stray </from> starts at column 9, and the error
			// is expected to leave stdout empty.
			Assert.Contains("line 2 column 9 - Error:", mRun.mErr);
			Assert.Equal("", mRun.mOut);
		}

		[Fact]
		public void EncodingsDecodeAndWriteTheirCharacters()
		{
			// The bytes go straight to disk because Write would store the text as UTF-8; euro.htm
			// holds only ASCII entity references.
			File.WriteAllBytes(Path.Combine(mRun.mDir, "latin.htm"), new Byte[] { 0x3c, 0x70, 0x3e, 0xe9, 0xa4, 0x3c, 0x2f, 0x70, 0x3e });
			mRun.Write("euro.htm", "<p>&eacute;&euro;</p>");
			// Each expected string holds one char per output byte, since BodyAsLatin1 maps each
			// byte to one char.
			Assert.Equal("<p>\u00e9\u00a4</p>\n", BodyAsLatin1("-raw", "latin.htm"));
			Assert.Equal("<p>\u00e9\u00a4</p>\n", BodyAsLatin1("-latin0", "latin.htm"));
			Assert.Equal("<p>\u00e9&#8364;</p>\n", BodyAsLatin1("--input-encoding", "latin1", "euro.htm"));
			Assert.Equal("<p>&#233;&#8364;</p>\n", BodyAsLatin1("-ascii", "euro.htm"));
			// With -utf8, é takes two bytes and € takes three, so read as Latin-1 they show up as
			// five chars.
			Assert.Equal("<p>\u00c3\u00a9\u00e2\u0082\u00ac</p>\n", BodyAsLatin1("-utf8", "euro.htm"));
			Assert.Equal("<p>\u00e9\u00a4</p>\n", BodyAsLatin1("--input-encoding", "iso-8859-15", "latin.htm"));

			mRun.Run("--input-encoding", "klingon", "page.htm");
			Assert.Contains("Unknown option or value:input-encoding klingon", mRun.mErr);
			Assert.Equal("", mRun.mOut);
		}

		/// <summary>
		/// Tidies the body of a page to a file, and reads its bytes as ISO-8859-1.
		/// </summary>
		private String BodyAsLatin1(params String[] args)
		{
			// The body-only and output-file options go after the caller's args, so every encoding
			// case writes to the same out.htm.
			mRun.Run(args.Concat(new String[] { "--show-body-only", "yes", "-outFile=out.htm" }).ToArray());
			return System.Text.Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(Path.Combine(mRun.mDir, "out.htm")));
		}

		[Fact]
		public void DoctypeAndBodyOnlyChooseWhatIsWritten()
		{
			mRun.Write("bare.htm", "<p>bare</p>\n");
			Assert.StartsWith("<html>", mRun.Run("--doctype", "omit", "page.htm").mOut);
			// bare.htm has no DOCTYPE of its own, so auto is expected to add the HTML5 one.
			Assert.StartsWith("<!DOCTYPE html>\n<html>", mRun.Run("--doctype", "auto", "bare.htm").mOut);
			Assert.StartsWith("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\"", mRun.Run("--doctype", "strict", "page.htm").mOut);
			Assert.StartsWith("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\"", mRun.Run("--doctype", "loose", "page.htm").mOut);

			// auto gives body-only output for bare.htm, which has no html, head or body tags, but
			// a full document for page.htm.
			Assert.Equal("<p>bare</p>\n", mRun.Run("--show-body-only", "auto", "bare.htm").mOut);
			Assert.StartsWith("<!DOCTYPE html>", mRun.Run("--show-body-only", "auto", "page.htm").mOut);
			String bodyOnly = mRun.Run("--show-body-only", "yes", "page.htm").mOut;
			Assert.Contains("<div><div><p>Nested</p>", bodyOnly);
			Assert.DoesNotContain("<body>", bodyOnly);
			Assert.StartsWith("<!DOCTYPE html>", mRun.Run("--show-body-only", "no", "bare.htm").mOut);
		}
	}
}
