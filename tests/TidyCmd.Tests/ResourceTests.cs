/*
 * Tests check the -resources listings, the -testurls reachability reports and -loadhrefs link
 * following, first on local files and then on the same files served by WebServer. The constructor
 * writes a main page whose images and links cover each case: a real PNG, a missing file, a text
 * file named .png, a data URI, existing and missing pages, and found and missing anchors. Listings
 * and reports go to stderr, so most assertions read mErr.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TidyCmd.Tests
{
	/// <summary>
	/// Lists and checks the images and links of pages, follows their links, and tidies pages that
	/// a local web server serves.
	/// </summary>
	public class ResourceTests
	{
		/// <summary>
		/// The class used is set on both paragraphs, twice on one, and unused appears only in the
		/// style sheet.
		/// </summary>
		private const String sPage = "<!DOCTYPE html>\n<html><head><title>Resources</title>\n"
			+ "<style>\n.used { color: red }\n.unused, p.twice { background: url(x.png) }\n</style></head>\n<body>\n<a name=\"top\"></a>\n"
			+ "<p class=\"used\"><img src=\"ok.png\"> <img src=\"missing.png\"> <img src=\"fake.png\"> <img src=\"data:image/png;base64,iVBORw0KGgo=\"></p>\n"
			+ "<p class=\"twice used\"><a href=\"other.htm\">other</a> <a href=\"nothere.htm\">none</a> <a href=\"#top\">top</a> <a href=\"#nowhere\">nowhere</a></p>\n"
			+ "</body></html>\n";
		/// <summary>
		/// Base64 text decoded into the bytes of ok.png, the only local image expected to be
		/// reported with an image type.
		/// </summary>
		private const String sPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";
		private TidyRun mRun = new TidyRun();

		public ResourceTests()
		{
			mRun.Write("page.htm", sPage);
			// other.htm and third.html link back to page.htm and to each other, forming cycles
			// that -loadhrefs must walk without repeating a page.
			mRun.Write("other.htm", "<html><head><title>Other</title></head><body><a href=\"page.htm\">back</a> <a href=\"third.html\">third</a></body></html>");
			mRun.Write("third.html", "<p>Third <a href=\"page.htm\">home</a> <a href=\"other.htm\">other</a></p>");
			File.WriteAllBytes(Path.Combine(mRun.mDir, "ok.png"), Convert.FromBase64String(sPng));
			// fake.png has a .png name but text content, so a check of the content can tell it
			// from ok.png.
			mRun.Write("fake.png", "not an image");
		}

		[Fact]
		public void ResourcesListsWhatThePageHolds()
		{
			String err = mRun.Run("-resources", "page.htm").mErr;
			// Each kind is listed in document order, and the data URI is listed without its
			// payload.
			Assert.Contains("----<Img>----\nok.png\nmissing.png\nfake.png\ndata:image/png;base64\n", err);
			Assert.Contains("----<A href>----\nother.htm\nnothere.htm\n#top\n#nowhere\n", err);
			Assert.Contains("----<A names>----\ntop\n", err);
			// Names are right-aligned in a 20-char column: used counts 2 for its two class
			// attributes, twice counts 1, and unused is flagged as never referenced.
			Assert.Contains("----<Styles>----\n                used Used:2\n              unused Not Explicitly Referenced\n               twice Used:1\n", err);
			Assert.Contains("                   p 2\n                 img 4\n", err);
		}

		[Fact]
		public void TestUrlsChecksLocalImagesAndLinks()
		{
			// Locally, fake.png is expected to be unreachable, and the data URI reports Length:0.
			String err = mRun.Run("-testurls=all", "-resources", "page.htm").mErr;
			Assert.Contains("ok.png  Length:69 Type:image", err);
			Assert.Contains("Unreachable image:missing.png File not found", err);
			Assert.Contains("Unreachable image:fake.png", err);
			Assert.Contains("data:image/png;base64  Length:0 Type:data", err);
			// A link that checks out is printed as its URL and one space on a line of its own.
			Assert.Contains("\nother.htm \n", err);
			Assert.Contains("Unreachable page:nothere.htm File not found", err);
			Assert.Contains("\n#top \n", err);
			Assert.Contains("Unreachable page:#nowhere", err);
			Assert.DoesNotContain("----<Img>----", mRun.Run("-testurls", "page.htm").mErr);
		}

		[Fact]
		public void LoadHrefsTidiesEachLinkedPageOnce()
		{
			String err = mRun.Run("-loadhrefs", "page.htm").mErr;
			foreach (String name in new String[] { "page.htm", "other.htm", "third.html" })
			{
				// Assert.Single fails if the cycles caused any of the three pages to be tidied
				// twice or not at all.
				Assert.Single(Regex.Matches(err, Regex.Escape("----Tidy Messages for " + Path.Combine(mRun.mDir, name) + "----")));
			}
			Assert.Contains("Documents:3", err);
		}

		[Fact]
		public void WebPagesAreDownloadedTestedAndFollowed()
		{
			// The server is expected to return these 8 raw bytes with the same Length:8, and the
			// body to decode to U+FFFD.
			File.WriteAllBytes(Path.Combine(mRun.mDir, "latin.htm"), new Byte[] { 0x3c, 0x70, 0x3e, 0xe9, 0x3c, 0x2f, 0x70, 0x3e });
			mRun.Write("far.htm", "<a href=\"http://localhost:1/other.htm\">far</a> <a href=\"other.htm\">near</a>");
			using (WebServer server = new WebServer(mRun.mDir))
			{
				mRun.Run(server.mBase + "latin.htm");
				Assert.Contains("<p>\ufffd</p>", mRun.mOut);
				Assert.Contains(server.mBase + "latin.htm Length:8 ", mRun.mErr);
				Assert.Contains("----Tidy Messages for " + server.mBase + "page.htm----", mRun.Run("-inFile=" + server.mBase + "page.htm").mErr);

				String tested = mRun.Run("-testurls", "-resources", server.mBase + "page.htm").mErr;
				Assert.Contains("ok.png  Length:69 Type:image/png", tested);
				// Over HTTP, fake.png passes as image/png because WebServer picks the content type
				// from the extension alone.
				Assert.Contains("fake.png  Length:12 Type:image/png", tested);
				Assert.Contains("Unreachable image:missing.png The remote server returned an error: (404)", tested);
				Assert.Contains("Unreachable page:nothere.htm The remote server returned an error: (404)", tested);

				String loaded = mRun.Run("-loadhrefs", server.mBase + "page.htm").mErr;
				Assert.Contains("----Tidy Messages for " + server.mBase + "third.html----", loaded);
				// 117 and 70 are the character counts of the ASCII text the constructor wrote to
				// other.htm and third.html.
				Assert.Contains(server.mBase + "other.htm Length:117 ", loaded);
				Assert.Contains(server.mBase + "third.html Length:70 ", loaded);

				// Plain -loadhrefs also tries the localhost:1 link; with =host it is skipped while
				// the same-host other.htm is still tidied.
				Assert.Contains("localhost:1", mRun.Run("-loadhrefs", server.mBase + "far.htm").mErr);
				String sameHost = mRun.Run("-loadhrefs=host", server.mBase + "far.htm").mErr;
				Assert.DoesNotContain("localhost:1", sameHost);
				Assert.Contains("----Tidy Messages for " + server.mBase + "other.htm----", sameHost);
			}
		}
	}
}
