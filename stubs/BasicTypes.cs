// Stand-in for the maker's library Telviro.Common.Base.BasicTypes, which can't be had, with only
// the members that the framework calls.
using System;
using System.Globalization;

namespace Telviro.Common.Base.BasicTypes
{
	public static class CStringExt
	{
		public static bool IsNullOrEmpty(this string i_sText)
		{
			return String.IsNullOrEmpty(i_sText);
		}
	}

	public class CUfxDateTime
	{
		public DateTime m_tmDateTime;
	}

	public static class CResourceManager_BasicTypes
	{
		public static CultureInfo p_oCultureInfo { get; set; }
	}
}
