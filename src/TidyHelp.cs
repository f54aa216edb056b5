/*
 * Shows command-line help by choosing, from a HelpLevel, which fixed text blocks to pass to
 * ConWriter.ColorizeLine, with a version line built from the running assembly. The configuration
 * level instead copies an embedded HTML reference into the working directory and passes that file
 * to Process.Start. Whatever the level, ShowHelp finishes with one empty console line. The text
 * blocks carry percent-prefixed markers that this code writes out unchanged for ConWriter to
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TidyCmd
{
    /// <summary>
    /// Tidy command line help
    /// </summary>
    class TidyHelp
    {
        /// <summary>
        /// Selects what ShowHelp prints; each member has its own case except eHelpXml, which has
        /// none and so produces only the closing empty line.
        /// </summary>
        public enum HelpLevel
        {
            eHelpFull,
            /// <summary>
            /// Only the version line.
            /// </summary>
            eHelpVersion,
            /// <summary>
            /// Version line followed directly by the option list.
            /// </summary>
            eHelpCmd,
            /// <summary>
            /// Only the web references text.
            /// </summary>
            eHelpWeb,
            /// <summary>
            /// No case in ShowHelp handles this value.
            /// </summary>
            eHelpXml,
            /// <summary>
            /// Writes and opens the HTML configuration reference instead of printing text.
            /// </summary>
            eHelpCfg
        }

        static String VersionStr()
        {
            // GetExecutingAssembly returns the assembly holding this code, so the version is the
            // tool's own even when called from another assembly.
            Assembly assembly = Assembly.GetExecutingAssembly();
            Version ver = assembly.GetName().Version;
            return "TidyCmd %0e" + string.Format("v{0}.{1}", ver.Major, ver.Minor) 
                    + "%0b Alex Morgan 2014%0f http://alex-morgan.example/\n" ;
        }


        /// <summary>
        /// Ends with a blank line so the authors block that follows it in the full help stands
        /// apart.
        /// </summary>
        const string sDescription = "HTML parser and pretty printer derived from Sam Porter's Tidy\n\n";
        const string sAuthors = "%0eContributing Author(s):%0f \n\n"
            + "  %0bSam Porter%0f <sam.porter@mail.example>\n"
            + "  %0bChris Field%0f <chris.field@mail.example> (translation to Java)\n"
            + "  %0bAlex Morgan%0f <alex.morgan@mail.example> 2014 Added command line frontend \n"
            + "\n"
            + "The contributing author(s) would like to thank all those who\n"
            + "helped with testing, bug fixes, and patience.  This wouldn't\n"
            + "have been possible without all of you.\n";


        /// <summary>
        /// Printed only in the full help; holds separate notices for the command-line tool and for
        /// the library it uses.
        /// </summary>
        const String sCopyright = "%0eCOPYRIGHT NOTICE (For TidyCmd):%0f\n"
            + "  Copyright (c) 2014 Alex Morgan and Morgan Labs \n"
            + "\n"
            + "%0eCOPYRIGHT NOTICE (For library TidyNetLib):%0f\n"
            + "  Copyright (c) 1998-2000 World Wide Web Consortium (Massachusetts\n"
            + "  Institute of Technology, Institut National de Recherche en\n"
            + "  Informatique et en Automatique, Keio University). All Rights\n"
            + "  Reserved.\n"
            + "\n"
            + "  This software and documentation is provided \"as is,\" and\n"
            + "  the copyright holders and contributing author(s) make no\n"
            + "  representations or warranties, express or implied, including\n"
            + "  but not limited to, warranties of merchantability or fitness\n"
            + "  for any particular purpose or that the use of the software or\n"
            + "  documentation will not infringe any third party patents,\n"
            + "  copyrights, trademarks or other rights. \n"
            + "\n"
            + "  The copyright holders and contributing author(s) will not be\n"
            + "  liable for any direct, indirect, special or consequential damages\n"
            + "  arising out of any use of the software or documentation, even if\n"
            + "  advised of the possibility of such damage.\n"
            + "\n"
            + "  Permission is hereby granted to use, copy, modify, and distribute\n"
            + "  this source code, or portions hereof, documentation and executables,\n"
            + "  for any purpose, without fee, subject to the following restrictions:\n"
            + "\n"
            + "    1. The origin of this source code must not be misrepresented.\n"
            + "    2. Altered versions must be plainly marked as such and must\n"
            + "       not be misrepresented as being the original source.\n"
            + "    3. This Copyright notice may not be removed or altered from any\n"
            + "       source or altered source distribution.\n"
            + "\n"
            + "  The copyright holders and contributing author(s) specifically\n"
            + "  permit, without fee, and encourage the use of this source code\n"
            + "  as a component for supporting the Hypertext Markup Language in\n"
            + "  commercial products. If you use this source code in a product,\n"
            + "  acknowledgment is not required but would be appreciated.\n";


          /// <summary>
          /// Option list printed for both the full help and the command help. It starts with a
          /// newline, so after VersionStr, which already ends in one, a blank line separates the
          /// version from the usage line.
          /// </summary>
          const string sHelpCmd =
        "\nTidyCmd [options] infile1 [infile2]...\n"
        +
        "\n\nOptions for HTML TidyCmd:\n\n" +
        "%0eFile manipulation%0f\n" +
        "-----------------\n"+
        " -inFile=<%0bfile%0f>      Specify input file or web link\n" +
        " -outFile=<%0bfile%0f>     Write output to the specified <%0bfile%0f>\n" +
        " -modify             Modify the original input files\n"+
        "\n"+
        " -config=<%0bfile%0f>      Set configuration options from the specified <%0bfile%0f>\n" +
        "\n" +
        " -errFile=<%0bfile%0f>     Write errors and warnings to the specified <%0bfile%0f>\n" +
        " -logFile=<%0bfile%0f>     Write internal log message to specified <%0bfile%0f>\n" +
        "\n"+
        "%0eProcessing directives%0f\n" +
        "---------------------\n"+
        " -indent             Indent element content\n" +
        " -wrap=<%0bcolumn%0f>      Wrap text at the specified <%0bcolumn%0f>.\n" +
        " -upper              Force tags to upper case\n" +
        " -clean              Replace FONT, NOBR and CENTER tags by CSS\n" +
        " -gdoc               Produce clean version of html exported by google docs\n" +
        " -numeric            Output numeric rather than named entities\n" +
        " -omit               Omit optional start tags and end tags\n" +
        "\n" +
        " -warnings           Show warnings \n" +
        " -errors             Show errors \n" +
        " -resources          Show resources (img, href, url) \n" +
        " -quiet              Suppress nonessential output \n" +
        " -progress           When using -errFile, use -progress to show page progress \n" +
        " -testurls=all       Test ability to load image and href urls \n" +
        "\n" +
        " -loadhrefs=host     Load and follow HREF urls, use to validate entire website \n" +
        "\n" +
        " -xml                Specify the input is well formed XML\n" +
        " -asxml, -asxhtml    Convert HTML to well formed XHTML\n" +
        " -ashtml             Force XHTML to well formed HTML\n" +
        "\n" + 
        "%0eCharacter encodings%0f\n"+
        "-------------------\n" +
        " -raw                Output values above 127 without conversion to entities\n" +
        " -ascii              Use ISO-8859-1 for input, US-ASCII for output\n" +
        " -latin0             Use ISO-8859-15 for input, US-ASCII for output\n" +
        " -latin1             Use ISO-8859-1 for both input and output\n" +
        " -utf8               Use UTF-8 for both input and output\n" +
        "\n" +
         "%0eMiscellaneous%0f\n" +
        "-------------\n" +
        " -version, -v        Show the version of Tidy\n" +
        " -?,-help,-helpfull  List the command line options\n" +
        " -help-xml           List the command line options in XML format\n" +
        " -help-config        List all configuration options\n" +
        " -xml-config         List all configuration options in XML format\n" +
        " -show-config        List the current configuration settings\n" +
        "\n" + 
        "%0eConfiguration Options%0f\n" +
        "---------------------\n" +
        " --<%0coptionName%0f> <%0boptionValue%0f> \n" +
        "Use -- to proceed configuration option overrides\n" +
        "See -config, -help-config and -show-config\n" +
        "\n" +
        "Input/Output default to stdin/stdout respectively.\n" +
        "\n" ;


        /// <summary>
        /// Printed last in the first block of the full help, and alone for the web level.
        /// </summary>
        const String sHelpWeb =
        "For more information on this HTML5-aware experimental fork of Tidy,\n"
        + "see http://w3c.github.com/tidy-html5/\n"
        + "\n"
        + "For more information on HTML, see the following:\n"
        + "\n"
        + "  HTML: Edition for Web Authors (the latest HTML specification)\n"
        + "  http://dev.w3.org/html5/spec-author-view\n"
        + "\n"
        + "  HTML: The Markup Language (an HTML language reference)\n"
        + "  http://dev.w3.org/html5/markup/\n"
        + "\n"
        + "File bug reports at https://github.com/w3c/tidy-html5/issues/\n"
        + "or send questions and comments to html-tidy@w3.org\n"
        + "\n"
        + "Validate your HTML documents using the W3C Nu Markup Validator:\n"
        + "\n"
        + "  http://validator.w3.org/nu/\n"
        + "\n";


        /** Generate help output. */
        public static void ShowHelp(HelpLevel helpLevel)
        {
            // There is no default case, so an unhandled value, such as eHelpXml or an out-of-range
            // cast, prints nothing but the closing empty line.
            switch (helpLevel)
            {
                case HelpLevel.eHelpFull:
                    // The options text goes in its own ColorizeLine call after this one rather
                    // than being appended to this string.
                    ConWriter.ColorizeLine(
                     VersionStr() 
                    + sDescription
                    + sAuthors
                    + sCopyright
                    + sHelpWeb);

                    ConWriter.ColorizeLine(sHelpCmd);

                    break;

                case HelpLevel.eHelpVersion:
                    ConWriter.ColorizeLine(VersionStr());
                    break;

                case HelpLevel.eHelpCmd:
                    // No separator is added here; the leading newline of sHelpCmd supplies the gap
                    // after the version line.
                    ConWriter.ColorizeLine(VersionStr() + sHelpCmd);
                    break;

                case HelpLevel.eHelpWeb:
                    ConWriter.ColorizeLine(sHelpWeb);
                    break;

                case HelpLevel.eHelpCfg:
                    ShowReferenceHtml();
                    break;
            }

            // Runs after every case, and also for levels with no case, giving each help output one
            // trailing empty line.
            Console.WriteLine("");
        }


        /// <summary>
        /// Copies the embedded TidyCmd.tidy-ref.html resource to a file in the current directory,
        /// then passes that path to Process.Start. Reading and writing finish inside the using
        /// blocks before the start call, so the file is complete and closed when it is opened.
        /// </summary>
        public static void ShowReferenceHtml()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // If no resource with this exact manifest name is embedded, GetManifestResourceStream
            // returns null and the StreamReader constructor throws ArgumentNullException before
            // any file is written.
            TextReader inStr = new StreamReader(myAssembly.GetManifestResourceStream(@"TidyCmd.tidy-ref.html"));

            // Relative path, resolved against the process's current working directory rather than
            // the executable's folder; StreamWriter replaces any existing file of that name.
            string refFile = @".\tidy-ref.html";
            using (inStr)
            using (TextWriter outStr = new StreamWriter(refFile))
            {
                // The whole resource is read into one string and written in a single call.
                outStr.Write(inStr.ReadToEnd());
            }
            System.Diagnostics.Process.Start(refFile);
        }
    }
}
