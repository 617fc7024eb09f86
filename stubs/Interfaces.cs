// Stand-in for the maker's libraries Telviro.Interfaces.* and Telviro.Common.Base.Messages,
// which can't be had: the interfaces that the framework's logs and messages go through.
using Telviro.Common.Base.Messages;

namespace Telviro.Common.Base.Messages
{
	public enum EAppLog_MessageLevel
	{
		eLow	,
		eMedium	,
		eHigh	,
	}
}

namespace Telviro.Interfaces.Common.Base.Utils
{
	/// <summary>
	/// What CApplicationLog writes its entries through.
	/// </summary>
	public interface IApplicationLogCore
	{
		void LogMessage(EAppLog_MessageLevel i_eLevel, string i_sSource, string i_sModule, string i_sMessage);
	}
}

namespace Telviro.Interfaces.Common.Base.CoreUtils
{
	public interface IApplicationLog
	{
		void LogLow(string i_sId, params object[] i_oarrArgs);
		void LogError(string i_sId, params object[] i_oarrArgs);
	}
}

namespace Telviro.Interfaces.Common.Components.Messages
{
	/// <summary>
	/// What a message channel shows.
	/// </summary>
	public interface IMessage
	{
		/// <summary>
		/// Null: shown without a caption.
		/// </summary>
		string p_sCaption { get; }
		string p_sText { get; }
		bool p_bError { get; }
	}
}
