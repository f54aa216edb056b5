/*
 * Drives a command-line HTML tidy: the constructor loads a config file named by HTML_TIDY, parses
 * the arguments, opens the outputs and tidies each input. Each input goes through TidyFile,
 * LoadPage and then PathType, which classifies it and leaves its resolved location in mLocalPath.
 * Local files are opened here, while web pages are fetched by WebPageCmd with TidyStream as the
 * callback. TidyStream parses into mOutput, prints messages filtered by the Pargs show flags, and
 * optionally checks or loads the links it found. GetPath and GetFiles expand wildcards by changing
 * the process current directory.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using System.Collections.Generic;
using System.Linq;

using System.Drawing;

using TidyNetLib;

namespace TidyCmd
{
	internal class TidyCmd
	{
		/// <summary>
		/// Environment variable naming a config file; it is loaded before ParseArgs runs, so
		/// options given on the command line are applied after it.
		/// </summary>
		private const string sEnvStr = "HTML_TIDY";
		private Tidy mTidy;                             // tidy.NET entry point
		private TidyConfig mConfig;                     // command line path for configuration files
		private TidyMessageCollection mMessages;        // current set of tidy messages

		private Pargs mProgArgs;                        // context for current command line

		/// <summary>
		/// Used only for -TestUrls checks of images and links; pages that are tidied go through
		/// mPageLoadCmd.
		/// </summary>
		private WebPageCmd mPageTestCmd;
		private WebPageCmd mPageLoadCmd;

		private string errMsg;                          // most recent error message

		private Stream mOutput;                         // clean html output
		private ConWriter mMsgOut;                      // output for messages 

		private Dictionary<MessageLevel, ConWriter.ConColors> mMsgColors = new Dictionary<MessageLevel,ConWriter.ConColors>()
		{
			{MessageLevel.eInfo, new ConWriter.ConFgColor(){ fg = ConsoleColor.Green} },
			{MessageLevel.eWarn, new ConWriter.ConFgColor(){ fg = ConsoleColor.Yellow} },
			{MessageLevel.eError, new ConWriter.ConFgColor(){ fg = ConsoleColor.Magenta} }
		};
		private string fileTitleFmt = "----Tidy Messages for {0}----";
		/// <summary>
		/// Config, arguments, output setup, the tidy loop and the final summary all run from here.
		/// A failing config or argument parse ends the process with exit code -1, and so do the
		/// help options, because ParseArgs returns false for them.
		/// </summary>
		public TidyCmd(string[] args)
		{
			mTidy = new Tidy();
			mConfig = new TidyConfig();
			mMessages = new TidyMessageCollection();
			mOutput = Console.OpenStandardOutput();
			mMsgOut = new ConWriter();
			mPageTestCmd = new WebPageCmd();
			mPageLoadCmd = new WebPageCmd();
			
			String envFile = System.Environment.GetEnvironmentVariable(TidyCmd.sEnvStr);
			if (!string.IsNullOrEmpty(envFile) && !mConfig.LoadConfig(mTidy, envFile, out errMsg))
			{
				Log.WriteError(String.Format("Loading config file {0} failed, err = {1}\n", envFile, errMsg));
				System.Environment.Exit(-1);
			}

			mProgArgs = new Pargs();
			if (!ParseArgs(args, mProgArgs))
			{
				System.Environment.Exit(-1);
			}
			if (!mProgArgs.modify && !string.IsNullOrEmpty(mProgArgs.outFile))
				mOutput = new FileStream(mProgArgs.outFile, FileMode.Create, FileAccess.Write);
			if (!string.IsNullOrEmpty(mProgArgs.errFile))
				mMsgOut.CreateFile(mProgArgs.errFile);


			// Inputs from -input options take priority; plain command-line values are used only
			// when no -input was given.
			if (mProgArgs.filePats.Count() != 0)
			{
				foreach (String filePat in mProgArgs.filePats)   // from name value on command line
				{
					// An existing file or a URL is tidied directly; anything else is a wildcard
					// pattern split into backslash-separated directory segments, e.g.
					// "src\*\*.htm" gives dirs [src, *] and fileName "*.htm".
					if (File.Exists(filePat) || PathType(filePat, filePat) == PathTypes.eWeb)
						TidyFile(filePat);
					else
					{
						String dirName = Path.GetDirectoryName(filePat);
						String fileName = Path.GetFileName(filePat);
						String[] dirs = dirName.Split(new Char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
						var saveDir = Environment.CurrentDirectory;
						GetPath(dirs, 0, fileName);
						Environment.CurrentDirectory = saveDir;
					}
				}
			}
			else if (mProgArgs.rawArgs.Count() != 0)
			{
				foreach (List<String> fileList in mProgArgs.rawArgs.Values)      // from plain values on command line
				{
					foreach (String file in fileList)
					{
						TidyFile(file);
					}
				}
			}
			else
				mMsgOut.WriteLine(mMsgColors[MessageLevel.eError], "No input files specified, see -help");

			mTidy.SummaryReport(mMsgOut.Stream);
		}

		/// <summary>
		/// Tidies every file in the pattern's directory that matches its name part; with no
		/// directory part the current directory is searched, which GetPath relies on after changing
		/// into each matched directory.
		/// </summary>
		private void GetFiles(String pathPat)
		{
			var dirName = Path.GetDirectoryName(pathPat);
			var fileName = Path.GetFileName(pathPat);
			if (String.IsNullOrEmpty(dirName))
				dirName = ".\\";

			foreach (String file in Directory.GetFiles(dirName, fileName))      // fileNames of form <path>\fileName
			{
				FileInfo info = new FileInfo(file);

				Console.Error.WriteLine("Tidy:" + info.FullName);
				TidyFile(file);
			}
		}

		/// <summary>
		/// Walks the segments from dirIdx: a segment naming an existing directory is entered
		/// directly, and any other segment is matched as a wildcard against the current directory's
		/// subdirectories, with each match walked recursively. E.g. [src, *] enters src, recurses
		/// into each subdirectory and, at dirIdx 2, runs GetFiles there.
		/// </summary>
		private void GetPath(String[] dirs, Int32 dirIdx, String filePat)
		{
			for (; dirIdx != dirs.Length; ++dirIdx)
			{
				if (Directory.Exists(dirs[dirIdx]))
				{
					var info = new DirectoryInfo(dirs[dirIdx]);
					Environment.CurrentDirectory = info.FullName;
				}
				else
				{
					foreach (String subDir in Directory.GetDirectories(@".\", dirs[dirIdx]))
					{
						var saveDir = Environment.CurrentDirectory;
						var info = new DirectoryInfo(subDir);
						Environment.CurrentDirectory = info.FullName;
						GetPath(dirs, dirIdx + 1, filePat);
						Environment.CurrentDirectory = saveDir;
					}
					// Each match has walked the rest of the pattern.
					return;
				}
			}
			// Files are gathered only at the deepest level.
			GetFiles(filePat);
		}

		/// <summary>
		/// Returns the absolute path, or the input unchanged if it is a web URL or FileInfo rejects
		/// it.
		/// </summary>
		private string FullPath(string inFile)
		{
			try
			{
				if (PathType(inFile, inFile) == PathTypes.eWeb)
					return inFile;
				return new FileInfo(inFile).FullName;
			}
			catch (Exception)
			{ }
			return inFile;
		}

		/// <summary>
		/// Passes the full path as both base and target, so PathType takes its same-path branch and
		/// only checks that the file exists; a failure message from LoadPage is printed as an
		/// error.
		/// </summary>
		private void TidyFile(string inFile)
		{
			//
			// prepare for parsing the specified file
			inFile = FullPath(inFile);

			{
				String msg = String.Empty;
				LoadPage(inFile, inFile, ref msg);
				if (!String.IsNullOrEmpty(msg))
				{
					mMsgOut.WriteLine(mMsgColors[MessageLevel.eError], msg);
				}
			}
		}

		/// <summary>
		/// True for a failed check unless its message marks an ignored duplicate page or a changed
		/// host.
		/// </summary>
		private Boolean RealError(Boolean okay, String errMsg)
		{
			return (!okay && !errMsg.Equals(WebPageCmd.IgnoredDuplicate) && !errMsg.Equals(WebCmd.HostChanged));
		}

		/// <summary>
		/// Tidies one open input into mOutput and reports on it. Returns the message count taken
		/// right after parsing, before -LoadHrefs clears mMessages to recurse into linked pages.
		/// </summary>
		private Int32 TidyStream(Stream input, String inFile)
		{
			// Reset before each parse; the image, link, anchor and style sets read later come from
			// mTidy.Options once Parse has run.
			mMessages.Clear();
			mTidy.Options.Clear();

			//
			// parse input file for clean and messages
			mTidy.Parse(input, mOutput, mMessages);

			//
			// report on progress
			try
			{
				input.Close();
			}
			catch (Exception)
			{ }

			if (mProgArgs.Showing(Pargs.Show.eProgress))
			{
				Console.Error.WriteLine(String.Format(fileTitleFmt, inFile));
			}

			var count = mMessages.Count;
			// The heading is written only when there are messages, and each message is then
			// filtered by its level through Pargs.Showing.
			if (mMessages.Count != 0)
			{
				//
				// dump parsing messages
				String msg = String.Format(fileTitleFmt, inFile);
				mMsgOut.WriteLine(msg);

				foreach (TidyMessage mess in mMessages)
				{
					if (mProgArgs.Showing(mess.Level))
					{
						msg = mess.ToString();
						mMsgOut.WriteLine(mMsgColors[mess.Level], msg);
					}
				}
			}

			// close and move tmp output
			if (mProgArgs.modify)
			{
				mOutput.Close();
				mOutput = null;

				// overwrite original
				File.Delete(inFile);
				File.Move(mProgArgs.outFile, inFile);
			}

			// check url's referenced in input
			if (!string.IsNullOrEmpty(mProgArgs.testUrls))		// option -TestUrls
			{
				// With -TestUrls every collected image source is checked through IsValidImage;
				// only real failures are shown unless -resources is on.
				if (mTidy.Options.ImgSrcSet.Count() != 0)
				{
					if (mProgArgs.Showing(Pargs.Show.eResources))
						mMsgOut.WriteLine("----<Img>----");
					foreach (String imgUrl in mTidy.Options.ImgSrcSet)
					{
						String msgImg = string.Empty;
						WebCmd.WebInfo okImage = IsValidImage(inFile, imgUrl, ref msgImg);

						string pathName = imgUrl;
						// Data URIs are shown only up to their first comma, e.g.
						// "data:image/png;base64,AAAA" prints as "data:image/png;base64".
						if (PathType(inFile, imgUrl) == PathTypes.eData)
							pathName = imgUrl.Substring(0, imgUrl.IndexOf(','));

						if (RealError(okImage, msgImg))
						{
							mMsgOut.WriteLine(mMsgColors[MessageLevel.eError], "Unreachable image:" + pathName + " " + msgImg);
						}
						else if (mProgArgs.Showing(Pargs.Show.eResources))
							mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], pathName + " " + msgImg + " " + okImage.Summary());
					}
				}

				if (mTidy.Options.AHrefSet.Count() != 0)
				{
					if (mProgArgs.Showing(Pargs.Show.eResources))
						mMsgOut.WriteLine("----<A href>----");
					foreach (String pageUrl in mTidy.Options.AHrefSet)
					{
						String msgPage = string.Empty;
						Boolean okPage = false;
						// A fragment-only link such as "#top" is valid when "top" was collected as
						// an anchor name in this document.
						if (pageUrl.StartsWith("#"))
						{
							okPage = mTidy.Options.ANameSet.Contains(pageUrl.Substring(1));
						}
						else
						{
							okPage = IsValidPage(inFile, pageUrl, ref msgPage);
						}
						if (RealError(okPage, msgPage))
						{
							mMsgOut.WriteLine(mMsgColors[MessageLevel.eError], "Unreachable page:" + pageUrl + " " + msgPage);
						}
						else if (mProgArgs.Showing(Pargs.Show.eResources))
							mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], pageUrl + " " + msgPage);
					}
				}
				mMsgOut.WriteLine("");
			}
			else if (mProgArgs.Showing(Pargs.Show.eResources))
			{
				if (mTidy.Options.ImgSrcSet.Count() != 0)
				{
					mMsgOut.WriteLine("----<Img>----");
					string msgImg = string.Empty;
					Boolean okImage = false;
					foreach (String imgUrl in mTidy.Options.ImgSrcSet)
					{
						switch (PathType(inFile, imgUrl, ref okImage, ref msgImg))
						{
							case PathTypes.eFile:
							case PathTypes.eWeb:
								mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], imgUrl);
								break;
							case PathTypes.eUnknown:
								mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], imgUrl);
								break;
							case PathTypes.eData:
								mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], imgUrl.Substring(0, imgUrl.IndexOf(',')));
								break;
							default:
								break;
						}
					}
				}

				if (mTidy.Options.AHrefSet.Count() != 0)
				{
					mMsgOut.WriteLine("----<A href>----");
					foreach (String url in mTidy.Options.AHrefSet)
					{
						mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], url);
					}
				}

				if (mTidy.Options.ANameSet.Count() != 0)
				{
					mMsgOut.WriteLine("----<A names>----");
					foreach (String url in mTidy.Options.ANameSet)
					{
						mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], url);
					}
				}

				mMsgOut.WriteLine("");
			}

			if (mProgArgs.Showing(Pargs.Show.eResources))
			{
				if (mTidy.Options.Styles.Count() != 0)
				{
					mMsgOut.WriteLine("----<Styles>----");
					foreach (String styleName in mTidy.Options.Styles.Keys)
					{
						// A zero count is printed as a warning, others with their use count;
						// {0,20} right-aligns the name in 20 columns.
						Int32 styleUsed = mTidy.Options.Styles[styleName];
						if (styleUsed == 0)
							mMsgOut.WriteLine(mMsgColors[MessageLevel.eWarn], String.Format("{0,20} Not Explicitly Referenced", styleName));
						else
							mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], String.Format("{0,20} Used:{1}", styleName, styleUsed));
					}
				}
				mMsgOut.WriteLine("");

				mTidy.NodeStats(mMsgOut.Stream);
				mMsgOut.WriteLine("");
			}

			// Records this input and its messages in mTidy before any -LoadHrefs recursion clears
			// mMessages.
			mTidy.Summarize(inFile, mMessages);		// collect statistics on current file
			input.Close();

			if (!String.IsNullOrEmpty(mProgArgs.loadHrefs))	// option -LoadHrefs
			{
				// note, -TestUrls performs HEAD lookup on all target, -LoadHrefs actually downloads
				{
					// Each distinct non-fragment link goes to LoadPage, which can tidy it through
					// TidyStream again, so -LoadHrefs recurses into linked pages.
					HashSet<String> urlSet = new HashSet<String>(mTidy.Options.AHrefSet);	// eliminate any duplicates
					mMessages.Clear();
					foreach (String url in urlSet)
					{
						if (!url.StartsWith("#"))
						{
							String msgPage = String.Empty;
							Boolean okPage = LoadPage(inFile, url, ref msgPage);
							if (RealError(okPage, msgPage))
							{
								if (!okPage)
									mMsgOut.WriteLine(mMsgColors[MessageLevel.eError], url + " " + msgPage);
								else if (mProgArgs.Showing(Pargs.Show.eStd))
									mMsgOut.WriteLine(mMsgColors[MessageLevel.eInfo], url + " " + msgPage);
							}
						}
					}
				}
			}

			return count;
		}


		enum PathTypes { eUnknown, eFile, eWeb, eData };
		/// <summary>
		/// Strips a trailing #name fragment before file lookup, e.g. "page.htm#top" becomes
		/// "page.htm".
		/// </summary>
		private Regex removeName = new Regex(@"#\w+$");
		/// <summary>
		/// Overwritten by every PathType call with the normalized URL or local file path;
		/// IsValidImage and LoadPage read it to open the file.
		/// </summary>
		private String mLocalPath;
		private PathTypes PathType(string basePath, string filePath, ref Boolean exists, ref string msg)
		{
			mLocalPath = filePath;

			if (mLocalPath.StartsWith("data:"))
				return PathTypes.eData;
			Uri absUrl;

			if (Uri.TryCreate(mLocalPath, UriKind.RelativeOrAbsolute, out absUrl))
			{
				if (absUrl.IsAbsoluteUri && absUrl.Scheme.Equals("data"))
					return PathTypes.eData;
				else if (absUrl.IsAbsoluteUri && !String.IsNullOrEmpty(absUrl.Host))
				{
					mLocalPath = absUrl.ToString();
					return PathTypes.eWeb;
				}
			}

			mLocalPath = removeName.Replace(mLocalPath, "");
			Boolean relPath = (mLocalPath.IndexOfAny(Path.GetInvalidPathChars()) < 0);
			if (relPath)
			{
				try
				{
					// A top-level input is its own base, so it is checked as given, without URI
					// resolution.
					if (basePath.Equals(mLocalPath))
					{
						exists = File.Exists(mLocalPath);
					}
					else
					{
						Uri baseUri = new Uri(basePath);
						absUrl = new Uri(baseUri, mLocalPath);
						if (absUrl.IsAbsoluteUri && !String.IsNullOrEmpty(absUrl.Host))
						{
							mLocalPath = absUrl.ToString();
							return PathTypes.eWeb;
						}
						mLocalPath = absUrl.LocalPath;
					}
					exists = File.Exists(mLocalPath);
					if (!exists)
						msg = "File not found";
					return PathTypes.eFile;
				}
				catch (Exception ex)
				{
					// If the base cannot form a URI, the message is kept and the unresolved path
					// is still checked and reported as a file.
					msg = ex.Message;
				}
				exists = File.Exists(mLocalPath);
				return PathTypes.eFile;
			}
			return PathTypes.eUnknown;
		}

		private PathTypes PathType(string basePath, string filePath)
		{
			Boolean okPage = false;
			String msgPage = String.Empty;
			return PathType(basePath, filePath, ref okPage, ref msgPage);
		}

		/// <summary>
		/// Returns a WebInfo for a usable image or null: local files must exist and decode with
		/// Image.FromFile, data URIs are accepted without decoding, and web images are checked by
		/// mPageTestCmd.
		/// </summary>
		private WebCmd.WebInfo IsValidImage(String basePath, String imgPath, ref string msg)
		{
			Boolean okImage = false;
			switch (PathType(basePath, imgPath, ref okImage, ref msg))
			{
				case PathTypes.eFile:
					try
					{
						if (okImage)
						{
							// The file is decoded only to prove it is a valid image.
							Image.FromFile(mLocalPath).Dispose();
							return new WebCmd.WebInfo()
							{
								mValid = true,
								mPath = imgPath,        // we need the mLocalpath to open the img, but we want mPath to be the actual referencing string
								contentType = "image",
								contentLength = FileLength(mLocalPath)
							};
						}
					}
					catch (Exception ex)
					{
						msg = ex.Message;
					}
					return null;

				case PathTypes.eData:
					return new WebCmd.WebInfo()
					{
						mValid = true,
						mPath = imgPath,
						contentType = "data",
					};

				case PathTypes.eWeb:
					return mPageTestCmd.LoadPage(basePath, imgPath, ref msg, mProgArgs.testUrls, "image", null);

				default:
					return null;
			}
		}

		/// <summary>
		/// A local link is valid when PathType found the file; a web link is checked by
		/// mPageTestCmd; data and unknown paths stay false.
		/// </summary>
		private bool IsValidPage(String basePath, String urlPath, ref string msg)
		{
			Boolean okPage = false;
			switch (PathType(basePath, urlPath, ref okPage, ref msg))
			{
				case PathTypes.eFile:
					break;
				case PathTypes.eWeb:
					okPage = mPageTestCmd.LoadPage(basePath, urlPath, ref msg, mProgArgs.testUrls, "", null);
					break;
			}
			return okPage;
		}

		/// <summary>
		/// A local file must exist and pass mPageLoadCmd.ValidPath for the -LoadHrefs mode before
		/// it is opened and passed to TidyStream; a web target is fetched by mPageLoadCmd with
		/// TidyStream as the callback.
		/// </summary>
		public WebCmd.WebInfo LoadPage(String basePath, String urlPath, ref string msg)
		{
			Boolean okPage = false;
			switch (PathType(basePath, urlPath, ref okPage, ref msg))
			{
				case PathTypes.eFile:
					try
					{
						if (okPage && mPageLoadCmd.ValidPath(basePath, mLocalPath, mProgArgs.loadHrefs, ref msg))
						{
							Stream input = new FileStream(mLocalPath, FileMode.Open, FileAccess.Read);
							if (mProgArgs.modify)
							{
								mProgArgs.outFile = mLocalPath + ".tmp";
								mOutput = new FileStream(mProgArgs.outFile, FileMode.Create, FileAccess.Write);
							}

							TidyStream(input, mLocalPath);

							return new WebCmd.WebInfo()
							{
								mValid = true,
								mPath = mLocalPath,
								contentType = "text",
								contentLength = FileLength(mLocalPath)
							};
						}
					}
					catch (Exception ex)
					{
						msg = ex.Message;
					}
					return null;

				case PathTypes.eWeb:
					WebCmd.WebInfo webInfo = mPageLoadCmd.LoadPage(basePath, urlPath, ref msg,
						mProgArgs.loadHrefs, "text/html", new WebCmd.ProcData(TidyStream));
					if (webInfo && (webInfo.contentLength != 0))
					{
						mTidy.ContentLength = webInfo.contentLength;
					}
					return webInfo;

				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Options gathered from the command line; show is a bit mask of Show flags, starting at
		/// eStd (0x07, the three message levels).
		/// </summary>
		public class Pargs
		{
			public enum Show
			{
				eNone = 0x00,
				eInfo = 0x01,
				eWarn = 0x02,
				eError = 0x04,
				eResources = 0x08,
				eStd = Show.eInfo | Show.eWarn | Show.eError,
				eProgress = 0x10,
			}
			public Dictionary<String, List<String>> rawArgs		// raw argument command line processing
				= new Dictionary<string, List<String>>();
			public List<String> filePats = new List<string>();	// temp holder for -input
			public String loadHrefs;		// holder for -loadHrefs option
			public String testUrls;			// holder for -TestUrls option

			public Arguments arguments;
			public String outFile;
			public String errFile;			// dump processing messages to this file
			public Boolean modify;

			public int show = (int)Show.eStd;

			public Boolean ShowingDef
			{
				get { return ((show & (int)Show.eStd) == (int)Show.eStd); }
			}
			public Boolean Showing(Show flag)
			{
				return ((show & (int)flag) != 0);
			}
			public Boolean Showing(int flag)
			{
				return ((show & flag) != 0);
			}
			public Boolean Showing(MessageLevel msgLevel)
			{
				switch (msgLevel)
				{
					case MessageLevel.eWarn:
						return Showing(Show.eWarn);
					case MessageLevel.eError:
						return Showing(Show.eError);
					default:
						return Showing(Show.eInfo);
				}
			}
			/// <summary>
			/// While all three standard levels are still on, the first -errors or -warnings
			/// replaces them and later ones add to them. E.g. 0x07 becomes 0x04 after -errors, then
			/// 0x06 after -warnings; other bits such as eProgress are kept.
			/// </summary>
			public void SetShowing(Show flag)
			{
				if (ShowingDef)
					show = ((show & ~(int)Show.eStd) | (int)flag);
				else
					show |= (int)flag;
			}
		}
		/// <summary>
		/// Help, version and show-config print and return false so the program stops. Bad values
		/// are reported and make the result false, but parsing goes on so every error shows in one
		/// run.
		/// </summary>
		public bool ParseArgs(String[] args, Pargs pargs)
		{
			if (args.Length == 0)
			{
				TidyHelp.ShowHelp(TidyHelp.HelpLevel.eHelpCmd);
				return false;
			}
			pargs.arguments = new Arguments(args, false, ref pargs.rawArgs);

			Boolean parseOkay = true;
			foreach (String name in pargs.arguments.Keys)
			{
				String value = pargs.arguments[name];
				String errs = String.Empty;
				int tmpInt = 0;

				// Each option that takes a value clears value; any value left over, other than
				// Arguments.sTrue, is later treated as an input file.
				switch (name.ToLower())
				{
					// basic usage
					case "help":
					case "h":
					case "?":
						TidyHelp.ShowHelp(TidyHelp.HelpLevel.eHelpCmd);
						return false;
					case "helpfull":
						TidyHelp.ShowHelp(TidyHelp.HelpLevel.eHelpFull);
						return false;
					case "help-xml":
						TidyHelp.ShowHelp(TidyHelp.HelpLevel.eHelpXml);
						return false;
					case "help-config":
						TidyHelp.ShowHelp(TidyHelp.HelpLevel.eHelpCfg);
						return false;
					case "show-config":
						mConfig.ShowConfig(mTidy, Console.Out);
						return false;
					case "version":
					case "v":
						TidyHelp.ShowHelp(TidyHelp.HelpLevel.eHelpVersion);
						return false;

					case "file":
					case "logfile":
						Log.FilePath = value;
						value = String.Empty;
						break;

					case "input":
					case "infile":
					case "filepats":
						pargs.filePats.Add(value);
						value = String.Empty;
						break;

					case "output":
					case "outfile":
						pargs.outFile = value;
						value = String.Empty;
						break;

					case "errfile":			// dump processing messages
						pargs.errFile = value;
						value = String.Empty;
						break;

					case "config":
					{
						if (mConfig.LoadConfig(mTidy, value, out errs) == false)
						{
							Log.WriteError(errs);
							parseOkay = false;
						}
						value = String.Empty;
						break;
					}

					case "modify":
					{
						pargs.modify = true;
						break;
					}

					case "errors":
						pargs.SetShowing(Pargs.Show.eError);
						break;
					case "warnings":
						pargs.SetShowing(Pargs.Show.eWarn);
						break;
					case "resources":
						pargs.show |= (int)Pargs.Show.eResources;
						break;
					case "testurls":
						pargs.testUrls = (string.IsNullOrEmpty(value) ? "relative" : value.ToLower());
						value = String.Empty;
						break;
					case "loadhrefs":
						pargs.loadHrefs = (string.IsNullOrEmpty(value) ? "relative" : value.ToLower());
						value = String.Empty;
						break;

					case "progress":
						pargs.show |= (int)Pargs.Show.eProgress;
						break;

					// clean and reformat options
					case "indent":
						mTidy.Options.IndentContent = true;
						break;
					case "wrap":
						if (Int32.TryParse(value, out tmpInt))
							mTidy.Options.WrapLen = tmpInt;
						else
						{
							Log.WriteError("Failed to parse numeric wrap length from:" + value);
							parseOkay = false;
						}
						value = String.Empty;
						break;
					case "upper":
						mTidy.Options.UpperCaseTags = true;
						break;
					case "clean":
						mTidy.Options.MakeClean = true;
						break;
					case "numeric":
						mTidy.Options.NumEntities = true;
						break;
					case "omit":
						mTidy.Options.HideEndTags = true;
						break;
					case "xml":
						mTidy.Options.XmlTags = true;
						break;
					case "asxml":
						mTidy.Options.XmlOut = true;
						break;
					case "asxhtml":
						mTidy.Options.XhtmlOut = true;
						break;
					case "ashtml":
						mTidy.Options.XhtmlOut = false;
						break;
					// encoding options
					case "raw":
					case "ascii":
					case "latin0":
					case "latin1":
					case "utf8":
						// These shortcuts set input-encoding through its pick list, e.g. "latin1"
						// maps to "iso-8859-1".
						if (mConfig.Parse(mTidy, TidyConfig.GetOptionName(TidyOptionId.eInCharEncoding), name) == false)
							errs += "Unknown encoding:" + name;
						break;

					// Any other name is looked up in the TidyConfig option table; on failure the
					// option's pick-list values are added to the message.
					default:
						if (mConfig.Parse(mTidy, name, value) == false)
						{
							errs = "Unknown option or value:" + name + " " + value;
							mConfig.GetPossibleValues(name, ref errs);
						}
						value = String.Empty;
						break;
				}
				if (!String.IsNullOrEmpty(errs))
				{
					Console.Error.WriteLine(errs);
					errs = string.Empty;
					parseOkay = false;
				}
				if (!String.IsNullOrEmpty(value) && !value.Equals(Arguments.sTrue))
				{
					// at most, one non -flag argument of the command line
					if (!pargs.rawArgs.ContainsKey(""))
						pargs.rawArgs.Add("", new List<string>());
					pargs.rawArgs[""].Add(value);
				}
			}
			return parseOkay;
		}

		private static long FileLength(String path)
		{
			try
			{
				return new FileInfo(path).Length;
			}
			catch { }
			return 0;
		}
	}
}
