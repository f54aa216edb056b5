// Replacement of the TidyNetLib library, which no registry serves: the options that Tidy.Parse
// follows and the resources it collects.
using System;
using System.Collections.Generic;
using System.Text;

namespace TidyNetLib
{
	/// <summary>
	/// Settings of a Tidy, and the images, links, anchors and styles of the last parsed document.
	/// </summary>
	public class TidyOptions
	{
		public TidyOptions()
		{
			InCharEncoding = new UTF8Encoding(false);
			BodyOnly = TidyTriState.eNo;
			DocType = TidyDoctypeModes.eAuto;
			CSSPrefix = "c";
		}

		public Boolean IndentContent { get; set; }
		public Boolean UpperCaseTags { get; set; }
		public Boolean MakeClean { get; set; }
		public Boolean NumEntities { get; set; }
		public Boolean HideEndTags { get; set; }
		public Boolean XmlTags { get; set; }
		public Boolean XmlOut { get; set; }
		public Boolean XhtmlOut { get; set; }
		public Encoding InCharEncoding { get; set; }
		public TidyTriState BodyOnly { get; set; }
		public TidyDoctypeModes DocType { get; set; }
		public String CSSPrefix { get; set; }
		/// <summary>
		/// Column at which text is wrapped; 0 wraps nothing.
		/// </summary>
		public Int32 WrapLen { get; set; }

		/// <summary>
		/// The src of each img element.
		/// </summary>
		public HashSet<String> ImgSrcSet { get; } = new HashSet<String>();
		/// <summary>
		/// The href of each a element.
		/// </summary>
		public HashSet<String> AHrefSet { get; } = new HashSet<String>();
		/// <summary>
		/// The name of each a element.
		/// </summary>
		public HashSet<String> ANameSet { get; } = new HashSet<String>();
		/// <summary>
		/// Each class defined in a style element, with the number of elements that name it.
		/// </summary>
		public Dictionary<String, Int32> Styles { get; } = new Dictionary<String, Int32>();

		/// <summary>
		/// Empties the collected resources; the settings stay.
		/// </summary>
		public void Clear()
		{
			ImgSrcSet.Clear();
			AHrefSet.Clear();
			ANameSet.Clear();
			Styles.Clear();
		}
	}
}
