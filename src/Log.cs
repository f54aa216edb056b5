using System;
using System.IO;
using Microsoft.Win32;

namespace TidyCmd
{
    /// <summary>
    /// Go file or Console output
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Created on first use of Log, so the registry key is opened and the saved log path is
        /// read before any property or write runs.
        /// </summary>
        private static LogInfo sLogInfo = new LogInfo();

        /// <summary>
        /// LogInfo storage
        /// </summary>
        class LogInfo
        {
            public string mFilePath;
            public bool mConsoleInfoOutput;
            public bool mConsoleErrorOutput;
            public TextWriter mLogWriter;
            public RegistryKey mRegKey;

            public LogInfo()
            {
                // Initialize registry in user space (not machine wide)
                mRegKey = Registry.CurrentUser.CreateSubKey(@"Software\TidyNet");
                // Default path
                mFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TidyNet.log");
                // Load path and preferences from registry
                mFilePath = mRegKey.GetValue("logFile", mFilePath) as string;

                mConsoleInfoOutput = false;
                mConsoleErrorOutput = true;
            }
        }

        /// <summary>
        /// Log file 
        /// </summary>
        public static string FilePath
        {
            get { return sLogInfo.mFilePath;  } 
            set
            {
                sLogInfo.mFilePath = value;
                // The path is written to the registry, so it stays in effect for later runs until
                // set again.
                sLogInfo.mRegKey.SetValue("logFile", sLogInfo.mFilePath);   // Persist to registry
            }
        }

        /// <summary>
        /// Enable console output of Info level log messages.
        /// </summary>
        public static bool ConsoleInfoOutput
        {
            get { return sLogInfo.mConsoleInfoOutput;  }
            set { sLogInfo.mConsoleInfoOutput = value; }
        }

        /// <summary>
        /// Enable console output of Error level log messages.
        /// </summary>
        public static bool ConsoleErrorOutput
        {
            get { return sLogInfo.mConsoleErrorOutput;  }
            set { sLogInfo.mConsoleErrorOutput = value; }
        }


        /// <summary>
        /// Open log file 
        /// </summary>
        /// <returns></returns>
        public static TextWriter Open()
        {
            if (sLogInfo.mLogWriter == null)
            {
                try
                {
                    // Append creates the file if it does not exist. FileShare.ReadWrite lets other
                    // processes read or write the log while this writer holds it.
                    FileStream fileStream = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    sLogInfo.mLogWriter = new StreamWriter(fileStream);
                }
                catch (DirectoryNotFoundException)
                {
                    // This creates the folder and opens again, so the message that triggered this
                    // Open is kept.
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    return Open();
                }
                catch (Exception ex)
                {
                    // Suppress any erros trying to write to log file.
                    Console.Error.WriteLine(ex.Message + " " + FilePath);
                }
            }
            // Null when opening failed; callers must check.
            return sLogInfo.mLogWriter;
        }


        /// <summary>
        /// Close log file 
        /// </summary>
        public static void Close()
        {
            if (sLogInfo.mLogWriter != null)
            {
                sLogInfo.mLogWriter.Close();
            }
            // Clearing the writer makes the next Open reopen the file, possibly at a changed
            // FilePath.
            sLogInfo.mLogWriter = null;
        }

        /// <summary>
        /// Write message to log file
        /// </summary>
        /// <param name="msg"></param>
        static void WriteLine(String msg)
        {
            TextWriter logWriter = Open();
            if (logWriter != null)
            {
                logWriter.WriteLine(msg);
                // Flushing each line keeps the file complete if the process ends without Close.
                logWriter.Flush();
            }
        }

        /// <summary>
        /// Write message to log at error level.
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteError(String msg)
        {
            // The "s" format gives a sortable local time, for example 2014-05-01T13:45:10.
            String dateMsg = DateTime.Now.ToString("s") + " " + msg;
            WriteLine(dateMsg);

            if (ConsoleErrorOutput)
            {
                ConsoleColor prevColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(dateMsg);
                Console.ForegroundColor = prevColor;
            }
        }


        /// <summary>
        /// Write message to log at info level.
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteInfo(String msg)
        {
            String dateMsg = DateTime.Now.ToString("s") + " " + msg;
            WriteLine(dateMsg);

            if (ConsoleInfoOutput)
                Console.WriteLine(dateMsg);
        }

        /// <summary>
        /// Write message to console and log at info level.
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteInfo2(String msg)
        {
            String dateMsg = DateTime.Now.ToString("s") + " " + msg;
            WriteLine(dateMsg);
            Console.WriteLine(dateMsg);
        }
    }
}
