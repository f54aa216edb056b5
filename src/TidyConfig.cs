using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;

using TidyNetLib;

namespace TidyCmd
{
	/// <summary>
	/// used to extract default values from TidyOptions class and to set them into string format for processing by console commands
	/// </summary>
	public abstract class TidyOptionImpl
	{
		public TidyOptionId m_id;
		public TidyConfigCategory m_category;
		public String m_name;
		public TidyOptionType m_type;
		public String[] m_pickList;

		public TidyOptionImpl(TidyOptionId id, TidyConfigCategory category, String name, TidyOptionType type, String[] pickList)
		{
			this.m_id = id;
			this.m_category = category;
			this.m_name = name;
			this.m_type = type;
			this.m_pickList = pickList;
		}
		public abstract Boolean Parse(Tidy updTidy, String inStr);
		public abstract String DefaultStr
		{
			get;
		}
		/// <summary>
		/// Each pick-list entry holds comma-separated synonyms, and an entry's position selects the
		/// enum value at that same index. Matching is by case-insensitive prefix, so "y" matches
		/// "yes"; the first entry that matches wins.
		/// </summary>
		public Boolean GetPickList<TT>(String inStr, ref TT outVal)
		{
			// inStr can be one of a selection, i.e "yesno, true, false", "no, false" 
			// or a const like "4" matching a position in the enum list
			if (!String.IsNullOrEmpty(inStr))
			{
				String matchStr = inStr.ToLower();
				for (int idx = 0; idx != m_pickList.Length; ++idx)
				{
					foreach (String test in m_pickList[idx].Split(','))
						if (test.Trim().ToLower().StartsWith(matchStr))
						{
							outVal = (TT)Enum.GetValues(typeof(TT)).GetValue(idx);
							return true;
						}
				}
			}
			return false;
		}
		/// <summary>
		/// Only the first character matters: t or y means true, f or n means false. Anything else
		/// leaves bValue unchanged and returns false.
		/// </summary>
		public static Boolean GetBool(String inStr, ref Boolean bValue)
		{
			if (!String.IsNullOrEmpty(inStr))
			{
				switch (Char.ToLower(inStr[0]))
				{
					case 't':
					case 'y':
						bValue = true;
						return true;
					case 'f':
					case 'n':
						bValue = false;
						return true;
					default:
						break;
				}
			}
			return false;
		}
		public object Get(TidyOptions options)
		{
			// Options are read and set by reflection, through the property mapped to m_id.
			TidyAndOptionProp tao = TidyConfig.sOptAndPropDic[this.m_id];		// find PropertyInfo in TidyOptions class using the OptionId
			MethodInfo methGet = tao.mPropertyInfo.GetGetMethod();				// get method reference for getting propery value
			return methGet.Invoke(options, null);								// call TidyOptions getter with no arguments
		}
		public void Set(TidyOptions options, object objValue)
		{
			TidyAndOptionProp tao = TidyConfig.sOptAndPropDic[this.m_id];		// find PropertyInfo in TidyOptions class using the OptionId
			MethodInfo methSet = tao.mPropertyInfo.GetSetMethod();				// get method reference for setting propery value
			methSet.Invoke(options, new object[] { objValue });					// call TidyOptions setter with value
		}
	}
	public class ParseCharEnc : TidyOptionImpl
	{
		public ParseCharEnc(TidyOptionId id, TidyConfigCategory category, String name, TidyOptionType type, System.Text.Encoding dflt, String[] pickList)
			: base(id, category, name, type, pickList) { this.Default  = dflt; }
		public System.Text.Encoding Default
		{
			get; set;
		}
		public override String DefaultStr
		{
			get { return Default.WebName; }
		}
		/// <summary>
		/// Names must match exactly, ignoring case; a pick-list name stands for the encoding named
		/// after it. If none match, the default encoding is still stored and false is returned.
		/// </summary>
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			Boolean parseOk = (!String.IsNullOrEmpty(inStr));
			System.Text.Encoding encodeResult = this.Default;
			if (parseOk)
			{
				parseOk = false;
				String matchTo = inStr.ToLower();
				foreach (String pick in m_pickList)
					if (pick.StartsWith(matchTo + ","))
						matchTo = pick.Substring(pick.IndexOf(',') + 1).Trim();
				foreach (System.Text.EncodingInfo info in System.Text.Encoding.GetEncodings())
				{
					if (info.Name.ToLower().Equals(matchTo))
					{
						parseOk = true;
						encodeResult = info.GetEncoding();
						break;
					}
				}
			}
			this.Set(updTidy.Options, encodeResult);
			return parseOk;
		}
	}
	public class ParseBool : TidyOptionImpl
	{
		public ParseBool(TidyOptionId id, TidyConfigCategory category, String name, TidyOptionType type, Boolean dflt, String[] pickList)
			: base(id, category, name, type, pickList) { this.Default = dflt; }
		public Boolean Default
		{
			get; set;
		}
		public override String DefaultStr
		{
			get { return Default.ToString(); }
		}
		/// <summary>
		/// When parsing fails, Default is stored in the options, replacing the value held before.
		/// </summary>
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			Boolean bResult = Default;
			Boolean bParse = GetBool(inStr, ref bResult);
			this.Set(updTidy.Options, bResult);
			return bParse;
		}
	}
	public class ParseAutoBool : TidyOptionImpl
	{
		public ParseAutoBool(TidyOptionId id, TidyConfigCategory category, String name, TidyOptionType type, TidyTriState dflt, String[] pickList)
			: base(id, category, name, type, pickList) { Default = dflt; }
		public TidyTriState Default { get; set; }
		public override String DefaultStr
		{
			get { return Default.ToString(); }
		}
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			TidyTriState autoResult = Default;
			Boolean getResult = this.GetPickList<TidyTriState>(inStr, ref autoResult);
			this.Set(updTidy.Options, autoResult);
			return getResult;
		}
	}
	public class ParseDocType : TidyOptionImpl
	{
		public ParseDocType(TidyOptionId id, TidyConfigCategory category, String name, TidyOptionType type, TidyDoctypeModes dflt, String[] pickList)
			: base(id, category, name, type, pickList) { this.Default = dflt; }
		public TidyDoctypeModes Default { get; set; }
		public override String DefaultStr
		{
			get { return Default.ToString(); }
		}
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			TidyDoctypeModes docType = Default;
			Boolean docResult = this.GetPickList<TidyDoctypeModes>(inStr, ref docType);
			this.Set(updTidy.Options, docType);
			return docResult;
		}
	}
	public class ParseCSS1Selector : TidyOptionImpl
	{
		public ParseCSS1Selector(TidyOptionId id, TidyConfigCategory category, String name, TidyOptionType type, String dflt, String[] pickList)
			: base(id, category, name, type, pickList) { this.Default = dflt; }
		public string Default { get; set; }
		public override String DefaultStr
		{
			get { return Default.ToString(); }
		}
		/// <summary>
		/// An empty input stores the default selector and returns false.
		/// </summary>
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			Boolean cssResult = (!String.IsNullOrEmpty(inStr));
			string css1Type = (cssResult ? inStr : Default);
			this.Set(updTidy.Options, css1Type);
			return cssResult;
		}
	}
	/// <summary>
	/// The TidyOptions property that holds an option.
	/// </summary>
	public class TidyAndOptionProp
	{
		public PropertyInfo mPropertyInfo;
	}
	/// <summary>
	/// The table of configuration options, read from the command line and from config files.
	/// </summary>
	public class TidyConfig
	{
		private static readonly String[] sBoolPicks = { "no, false", "yes, true" };
		public static readonly TidyOptionImpl[] sOptions =
		{
			new ParseBool(TidyOptionId.eIndentContent, TidyConfigCategory.ePrettyPrint, "indent", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eUpperCaseTags, TidyConfigCategory.eMarkup, "uppercase-tags", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eMakeClean, TidyConfigCategory.eMarkup, "clean", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eNumEntities, TidyConfigCategory.eMarkup, "numeric-entities", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eHideEndTags, TidyConfigCategory.eMarkup, "hide-endtags", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eXmlTags, TidyConfigCategory.eMarkup, "input-xml", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eXmlOut, TidyConfigCategory.eMarkup, "output-xml", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseBool(TidyOptionId.eXhtmlOut, TidyConfigCategory.eMarkup, "output-xhtml", TidyOptionType.eBoolean, false, sBoolPicks),
			new ParseCharEnc(TidyOptionId.eInCharEncoding, TidyConfigCategory.eEncoding, "input-encoding", TidyOptionType.ePickList,
				new System.Text.UTF8Encoding(false), new String[] { "raw, iso-8859-1", "ascii, us-ascii", "latin0, iso-8859-15", "latin1, iso-8859-1", "utf8, utf-8" }),
			new ParseAutoBool(TidyOptionId.eBodyOnly, TidyConfigCategory.eMarkup, "show-body-only", TidyOptionType.ePickList,
				TidyTriState.eNo, new String[] { "no, false", "yes, true", "auto" }),
			new ParseDocType(TidyOptionId.eDocType, TidyConfigCategory.eMarkup, "doctype", TidyOptionType.ePickList,
				TidyDoctypeModes.eAuto, new String[] { "omit", "auto", "strict", "loose, transitional" }),
			new ParseCSS1Selector(TidyOptionId.eCSSPrefix, TidyConfigCategory.eMarkup, "css-prefix", TidyOptionType.eString, "c", new String[0])
		};
		/// <summary>
		/// Maps each option id to the TidyOptions property named as the id without its leading e.
		/// </summary>
		public static readonly Dictionary<TidyOptionId, TidyAndOptionProp> sOptAndPropDic = sOptions.ToDictionary(opt => opt.m_id,
			opt => new TidyAndOptionProp() { mPropertyInfo = typeof(TidyOptions).GetProperty(opt.m_id.ToString().Substring(1)) });

		private static TidyOptionImpl FindOption(String name)
		{
			return sOptions.FirstOrDefault(opt => opt.m_name.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		public static String GetOptionName(TidyOptionId id)
		{
			return sOptions.First(opt => opt.m_id == id).m_name;
		}

		/// <summary>
		/// Sets the option called name from value; false for an unknown name or a bad value.
		/// </summary>
		public Boolean Parse(Tidy tidy, String name, String value)
		{
			TidyOptionImpl option = FindOption(name);
			return option != null && option.Parse(tidy, value);
		}

		/// <summary>
		/// Reads "name: value" lines, skipping blank lines and # comments.
		/// </summary>
		public Boolean LoadConfig(Tidy tidy, String file, out String errMsg)
		{
			errMsg = String.Empty;
			String[] lines;
			try
			{
				lines = File.ReadAllLines(file);
			}
			catch (Exception ex)
			{
				errMsg = "Cannot read config file " + file + ": " + ex.Message;
				return false;
			}
			for (Int32 idx = 0; idx != lines.Length; ++idx)
			{
				String line = lines[idx].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				Int32 colon = line.IndexOf(':');
				if (colon < 0 || !Parse(tidy, line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()))
				{
					errMsg = String.Format("Bad option at line {0} of {1}: {2}", idx + 1, file, line);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes each option with its type and current value.
		/// </summary>
		public void ShowConfig(Tidy tidy, TextWriter writer)
		{
			foreach (TidyOptionImpl option in sOptions)
			{
				object value = option.Get(tidy.Options);
				if (value is System.Text.Encoding)
					value = ((System.Text.Encoding)value).WebName;
				else if (value is Enum)
					value = value.ToString().Substring(1);
				writer.WriteLine("{0,-20} {1,-10} {2}", option.m_name, option.m_type.ToString().Substring(1), value);
			}
		}

		/// <summary>
		/// Appends the pick list of the option called name.
		/// </summary>
		public void GetPossibleValues(String name, ref String errs)
		{
			TidyOptionImpl option = FindOption(name);
			if (option != null && option.m_pickList.Length != 0)
				errs += "\nPossible values: " + String.Join(" | ", option.m_pickList);
		}
	}
}
