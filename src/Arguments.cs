using System;
using System.Collections.Generic;

namespace TidyCmd
{
	/// <summary>
	/// Splits a command line into named options and plain arguments. A name starts with - or --;
	/// -name=value and --name=value split at the first =, --name value takes the next argument when
	/// that is not a name, and a name with no value gets sTrue. Plain arguments go into rawArgs[""].
	/// </summary>
	public class Arguments
	{
		/// <summary>
		/// The value of a name given without one.
		/// </summary>
		public const String sTrue = "true";

		private List<String> mKeys = new List<String>();
		private Dictionary<String, String> mValues = new Dictionary<String, String>();

		public Arguments(String[] args, Boolean caseSensitive, ref Dictionary<String, List<String>> rawArgs)
		{
			for (Int32 idx = 0; idx != args.Length; ++idx)
			{
				String arg = args[idx];
				if (!IsName(arg))
				{
					if (!rawArgs.ContainsKey(""))
						rawArgs.Add("", new List<String>());
					rawArgs[""].Add(arg);
					continue;
				}
				Boolean longName = arg.StartsWith("--");
				String name = arg.Substring(longName ? 2 : 1);
				String value = sTrue;
				Int32 equals = name.IndexOf('=');
				if (equals >= 0)
				{
					value = name.Substring(equals + 1);
					name = name.Substring(0, equals);
				}
				else if (longName && idx + 1 != args.Length && !IsName(args[idx + 1]))
				{
					value = args[++idx];
				}
				if (!caseSensitive)
					name = name.ToLower();
				if (!mValues.ContainsKey(name))
					mKeys.Add(name);
				mValues[name] = value;
			}
		}

		private static Boolean IsName(String arg)
		{
			return arg.Length > 1 && arg.StartsWith("-");
		}

		/// <summary>
		/// The names in command-line order.
		/// </summary>
		public IEnumerable<String> Keys
		{
			get { return mKeys; }
		}

		public String this[String name]
		{
			get { return mValues[name]; }
		}
	}
}
