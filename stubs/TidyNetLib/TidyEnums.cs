// Replacement of the TidyNetLib library, which no registry serves: the enums that TidyCmd and its
// option table use.
namespace TidyNetLib
{
	/// <summary>
	/// Severity of a TidyMessage.
	/// </summary>
	public enum MessageLevel
	{
		eInfo,
		eWarn,
		eError
	}

	/// <summary>
	/// Values of an option that can be no, yes or auto, in the order of its pick list.
	/// </summary>
	public enum TidyTriState
	{
		eNo,
		eYes,
		eAuto
	}

	/// <summary>
	/// Values of the doctype option, in the order of its pick list.
	/// </summary>
	public enum TidyDoctypeModes
	{
		eOmit,
		eAuto,
		eStrict,
		eLoose
	}

	/// <summary>
	/// Each id names the TidyOptions property that holds the option, after its leading e.
	/// </summary>
	public enum TidyOptionId
	{
		eIndentContent,
		eUpperCaseTags,
		eMakeClean,
		eNumEntities,
		eHideEndTags,
		eXmlTags,
		eXmlOut,
		eXhtmlOut,
		eInCharEncoding,
		eBodyOnly,
		eDocType,
		eCSSPrefix
	}

	public enum TidyConfigCategory
	{
		eMarkup,
		ePrettyPrint,
		eEncoding
	}

	public enum TidyOptionType
	{
		eString,
		eBoolean,
		ePickList
	}
}
