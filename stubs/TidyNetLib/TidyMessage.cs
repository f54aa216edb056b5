// Replacement of the TidyNetLib library, which no registry serves: the messages that Tidy.Parse
// reports.
using System;
using System.Collections.Generic;

namespace TidyNetLib
{
	/// <summary>
	/// One message about the parsed document, at a line and column of its input.
	/// </summary>
	public class TidyMessage
	{
		private static readonly Dictionary<MessageLevel, String> sLevelNames = new Dictionary<MessageLevel, String>()
		{
			{ MessageLevel.eInfo, "Info" },
			{ MessageLevel.eWarn, "Warning" },
			{ MessageLevel.eError, "Error" }
		};

		public TidyMessage(MessageLevel level, Int32 line, Int32 column, String text)
		{
			Level = level;
			Line = line;
			Column = column;
			Text = text;
		}

		public MessageLevel Level { get; private set; }
		public Int32 Line { get; private set; }
		public Int32 Column { get; private set; }
		public String Text { get; private set; }

		public override String ToString()
		{
			return String.Format("line {0} column {1} - {2}: {3}", Line, Column, sLevelNames[Level], Text);
		}
	}

	/// <summary>
	/// The messages of one parse.
	/// </summary>
	public class TidyMessageCollection : List<TidyMessage>
	{
	}
}
