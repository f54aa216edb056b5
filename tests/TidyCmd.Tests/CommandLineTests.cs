/*
 * Runs the command-line program through TidyRun on small HTML files written into its directory,
 * then checks its standard output, standard error, exit code and the files it reads or writes.
 * xUnit builds a new instance for each Fact, so each test gets its own mRun. Most tests tidy
 * sPage, whose parsing yields one message at each level, so they can test filtering, summaries and
 * escaping together.
 */
using System;
using System.IO;
using Xunit;

namespace TidyCmd.Tests
{
	/// <summary>
	/// Runs the jobs of the command line on files that each test writes.
	/// </summary>
	public class CommandLineTests
	{
		/// <summary>
		/// The unknown blink element gives the Error message. The bare &amp; must come out as
		/// &amp;amp;. The unclosed first p makes the parser add "&lt;/p&gt;" before the second one.
		/// </summary>
		public const String sPage = "<html><head><title>Test page</title></head>\n<body>\n<p>Hello <blink>world</blink>\n<p>Fish & chips</p>\n</body></html>\n";
		private TidyRun mRun = new TidyRun();

		[Fact]
		public void TidiesEachFileWithItsMessagesAndTheSummary()
		{
			String page = mRun.Write("page.htm", sPage);
			String other = mRun.Write("b.htm", sPage);
			mRun.Run("page.htm", "b.htm");
			Assert.Contains("</p><p>Fish &amp; chips</p>", mRun.mOut);
			Assert.Contains("----Tidy Messages for " + page + "----", mRun.mErr);
			Assert.Contains("----Tidy Messages for " + other + "----", mRun.mErr);
			Assert.Contains("line 3 column 10 - Error: <blink> is not recognized!", mRun.mErr);
			Assert.Contains("Info: Document has no DOCTYPE", mRun.mErr);
			// Both files are counted in the summary totals.
			Assert.Contains("Documents:2", mRun.mErr);
		}

		[Fact]
		public void InFileTidiesEveryMatchOfItsPattern()
		{
			String top = mRun.Write("top.htm", sPage);
			String inSub = mRun.Write("sub/page.htm", sPage);
			String inSub2 = mRun.Write("sub2/page2.htm", sPage);
			Assert.Contains(inSub, mRun.Run("-inFile=sub/page.htm").mErr);
			mRun.Run("-inFile=*.htm");
			Assert.Contains(top, mRun.mErr);
			Assert.DoesNotContain("Exception", mRun.mErr);
			// The pattern matches across directories, sub and sub2, but top.htm does not match, so
			// it is missing from this run's messages.
			mRun.Run("-inFile=sub*/*.htm");
			Assert.Contains(inSub, mRun.mErr);
			Assert.Contains(inSub2, mRun.mErr);
			Assert.DoesNotContain(top, mRun.mErr);
			// Only checks that sub2 is tidied when -input and -inFile are both given.
			mRun.Run("-input=sub/*.htm", "-inFile=sub2/*.htm");
			Assert.Contains(inSub2, mRun.mErr);
		}

		[Fact]
		public void OutFileAndModifyWriteTheTidiedHtml()
		{
			mRun.Write("page.htm", sPage);
			mRun.Write("m.htm", sPage);
			mRun.Run("-outFile=out.htm", "page.htm");
			Assert.Contains("&amp; chips", mRun.Read("out.htm"));
			// The tidied page goes to the out file instead of standard output.
			Assert.DoesNotContain("chips", mRun.mOut);
			mRun.Run("-modify", "m.htm");
			Assert.Contains("&amp; chips", mRun.Read("m.htm"));
			// Modifying in place leaves no temporary file behind.
			Assert.False(File.Exists(Path.Combine(mRun.mDir, "m.htm.tmp")));
			mRun.Write("links.htm", "<p><a href=\"page.htm\">page</a></p>");
			// With -loadhrefs, the page that the href names is tidied and rewritten too. The
			// fragment gains a body tag because show-body-only defaults to no.
			mRun.Run("-modify", "-loadhrefs", "links.htm");
			Assert.Contains("&amp; chips", mRun.Read("page.htm"));
			Assert.Contains("<body>", mRun.Read("links.htm"));
		}

		[Fact]
		public void ErrFileTakesTheMessagesAndProgressTheTitles()
		{
			String page = mRun.Write("page.htm", sPage);
			mRun.Run("-errFile=msgs.txt", "-progress", "page.htm");
			String msgs = mRun.Read("msgs.txt");
			Assert.Contains("<blink> is not recognized!", msgs);
			Assert.Contains("Documents:1", msgs);
			// With -errFile, only the -progress title of each document still reaches standard
			// error.
			Assert.Equal("----Tidy Messages for " + page + "----", mRun.mErr.Trim());
		}

		[Fact]
		public void ErrorsAndWarningsSelectTheLevelsShown()
		{
			mRun.Write("page.htm", sPage);
			String all = mRun.Run("page.htm").mErr;
			Assert.Contains("- Info:", all);
			Assert.Contains("- Warning:", all);
			Assert.Contains("- Error:", all);
			String errors = mRun.Run("-errors", "page.htm").mErr;
			Assert.Contains("- Error:", errors);
			Assert.DoesNotContain("- Warning:", errors);
			Assert.DoesNotContain("- Info:", errors);
			String warnings = mRun.Run("-warnings", "page.htm").mErr;
			Assert.Contains("- Warning:", warnings);
			Assert.DoesNotContain("- Error:", warnings);
			String both = mRun.Run("-errors", "-warnings", "page.htm").mErr;
			Assert.Contains("- Warning:", both);
			Assert.Contains("- Error:", both);
			Assert.DoesNotContain("- Info:", both);
		}

		[Fact]
		public void HelpTextsShowWithoutTheirColourMarkers()
		{
			String help = mRun.Run("-help").mOut;
			Assert.Contains(" -inFile=<file>      Specify input file or web link", help);
			// Running with no arguments prints the same text as -help.
			Assert.Equal(help, mRun.Run().mOut);
			String full = mRun.Run("-helpfull").mOut;
			Assert.Contains("COPYRIGHT NOTICE (For TidyCmd):", full);
			Assert.Contains("-inFile=<file>", full);
			// Colour markers are consumed, not printed.
			Assert.DoesNotContain("%0", full);
			Assert.StartsWith("TidyCmd v", mRun.Run("-v").mOut);
			Assert.Equal(Environment.NewLine, mRun.Run("-help-xml").mOut);
		}

		[Fact]
		public void ConfigFilesAndOptionsSetTheConfiguration()
		{
			mRun.Write("page.htm", sPage);
			mRun.Write("my.cfg", "# options\n\nindent: yes\nshow-body-only: auto\n");
			String shown = mRun.Run("-config=my.cfg", "-show-config").mOut;
			// Rows are name, type and value in fixed-width columns. Options not in the file keep
			// their defaults, as clean does.
			Assert.Contains("indent               Boolean    True", shown);
			Assert.Contains("show-body-only       PickList   Auto", shown);
			Assert.Contains("clean                Boolean    False", shown);
			// my.cfg is used here without -config.
			mRun.mEnvConfig = "my.cfg";
			Assert.Contains("indent               Boolean    True", mRun.Run("-show-config").mOut);
			mRun.mEnvConfig = null;
			// A --name takes the next argument as its value, so "omit" is not looked up as a file.
			mRun.Run("--doctype", "omit", "page.htm");
			Assert.Contains("&amp; chips", mRun.mOut);
			Assert.DoesNotContain("File not found", mRun.mErr);
			Assert.Contains("doctype              PickList   Omit", mRun.Run("--doctype", "omit", "-show-config").mOut);
		}

		[Fact]
		public void BadOptionsAndConfigLinesStopTheRun()
		{
			mRun.Write("page.htm", sPage);
			// A bad pick-list value lists the allowed ones and stops before any tidying.
			mRun.Run("--doctype", "bogus", "page.htm");
			Assert.Contains("Unknown option or value:doctype bogus", mRun.mErr);
			Assert.Contains("omit | auto | strict | loose, transitional", mRun.mErr);
			Assert.Equal("", mRun.mOut);
			Assert.NotEqual(0, mRun.mExitCode);
			// The second line has no colon, so it is reported by its line number and nothing is
			// tidied.
			mRun.Write("bad.cfg", "indent: yes\nindent yes\n");
			mRun.Run("-config=bad.cfg", "page.htm");
			Assert.Contains("line 2 of bad.cfg", mRun.mErr);
			Assert.DoesNotContain("chips", mRun.mOut);
		}

		[Fact]
		public void LogFileIsKeptForLaterRuns()
		{
			mRun.Write("page.htm", sPage);
			mRun.Run("-logFile=log.txt", "-wrap=abc", "page.htm");
			Assert.Contains("Failed to parse numeric wrap length from:abc", mRun.mOut);
			// This run gives no -logFile, yet its message still lands in log.txt after the first
			// run's message.
			mRun.Run("-wrap=xyz", "page.htm");
			String log = mRun.Read("log.txt");
			Assert.Contains("from:abc", log);
			Assert.Contains("from:xyz", log);
		}
	}
}
