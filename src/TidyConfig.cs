using System;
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
			object getObj = methGet.Invoke(options, null);						// call TidyOptions getter with no arguments
			return getObj;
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
			get { return Default.ToString(); }
		}
		/// <summary>
		/// Names must match exactly, ignoring case. If none match, the default encoding is still
		/// stored and false is returned.
		/// </summary>
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			Boolean parseOk = (!String.IsNullOrEmpty(inStr));
			System.Text.Encoding encodeResult = this.Default;
			if (parseOk)
			{
				parseOk = false;
				String matchTo = inStr.ToLower();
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
		/// The input only decides success; the default selector is always the value stored.
		/// </summary>
		public override Boolean Parse(Tidy updTidy, String inStr)
		{
			Boolean cssResult = (!String.IsNullOrEmpty(inStr));
			string css1Type = Default;
			this.Set(updTidy.Options, css1Type);
			return cssResult;
		}
	}
}
