using System;
using System.IO;

namespace TidyCmd
{
	/// <summary>
	/// Writes messages to standard error, in colour when that is a console, or to a file.
	/// </summary>
	public class ConWriter
	{
		/// <summary>
		/// Colours of a message.
		/// </summary>
		public class ConColors
		{
		}

		/// <summary>
		/// Foreground colour of a message.
		/// </summary>
		public class ConFgColor : ConColors
		{
			public ConsoleColor fg;
		}

		private TextWriter mStream = Console.Error;
		private Boolean mToConsole = !Console.IsErrorRedirected;

		/// <summary>
		/// The writer that messages go to.
		/// </summary>
		public TextWriter Stream
		{
			get { return mStream; }
		}

		/// <summary>
		/// Sends all later output to the file at path. Each line is flushed as it is written,
		/// since nothing closes the file.
		/// </summary>
		public void CreateFile(String path)
		{
			mStream = new StreamWriter(path) { AutoFlush = true };
			mToConsole = false;
		}

		public void WriteLine(String msg)
		{
			mStream.WriteLine(msg);
		}

		/// <summary>
		/// Writes msg in the foreground colour of colors when writing to the console, then restores
		/// the colour.
		/// </summary>
		public void WriteLine(ConColors colors, String msg)
		{
			ConFgColor fgColor = colors as ConFgColor;
			if (!mToConsole || fgColor == null)
			{
				WriteLine(msg);
				return;
			}
			ConsoleColor saveColor = Console.ForegroundColor;
			Console.ForegroundColor = fgColor.fg;
			WriteLine(msg);
			Console.ForegroundColor = saveColor;
		}

		/// <summary>
		/// Writes text to standard output. Each %0X marker, X one hex digit that is a ConsoleColor
		/// value, switches the foreground colour and is not written.
		/// </summary>
		public static void ColorizeLine(String text)
		{
			ConsoleColor saveColor = Console.ForegroundColor;
			String[] parts = text.Split(new String[] { "%0" }, StringSplitOptions.None);
			Console.Write(parts[0]);
			for (Int32 idx = 1; idx != parts.Length; ++idx)
			{
				Int32 color;
				if (parts[idx].Length != 0 && Int32.TryParse(parts[idx].Substring(0, 1), System.Globalization.NumberStyles.HexNumber, null, out color))
				{
					Console.Out.Flush();
					Console.ForegroundColor = (ConsoleColor)color;
					Console.Write(parts[idx].Substring(1));
				}
				else
					Console.Write("%0" + parts[idx]);
			}
			Console.Out.Flush();
			Console.ForegroundColor = saveColor;
		}
	}
}
