// Stand-in for the maker's libraries Telviro.Common.Components.Messages and
// Telviro.Common.Components.CommonMessages, which can't be had: the console message channel and
// the application's messages.
using System;
using Telviro.Interfaces.Common.Components.Messages;

namespace Telviro.Common.Components.Messages
{
	public abstract class CMessageChannel : IDisposable
	{
		public abstract void ShowMessage(IMessage i_oMessage);

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// One line a message: information on standard output, errors on standard error. It still
	/// prints after Dispose.
	/// </summary>
	public class CMessageChannel_Console : CMessageChannel
	{
		public override void ShowMessage(IMessage i_oMessage)
		{
			string sText=i_oMessage.p_sCaption == null ? i_oMessage.p_sText : i_oMessage.p_sCaption+": "+i_oMessage.p_sText;
			(i_oMessage.p_bError ? Console.Error : Console.Out).WriteLine(sText);
		}
	}
}

namespace Telviro.Common.Components.CommonMessages
{
	public static class CApplication_Messages
	{
		private static string m_sCaption;

		internal static string p_sCaption{ get{ return m_sCaption;}}

		public static void SetMessagesCaption(string i_sCaption)
		{
			m_sCaption=i_sCaption;
		}
	}

	public abstract class CMessage_Application : IMessage
	{
		private readonly string m_sCaption;
		private readonly string m_sText;
		private readonly bool m_bError;

		protected CMessage_Application(string i_sText, bool i_bWithCaption, bool i_bError)
		{
			m_sCaption=i_bWithCaption ? CApplication_Messages.p_sCaption : null;
			m_sText=i_sText;
			m_bError=i_bError;
		}

		public string p_sCaption{ get{ return m_sCaption;}}
		public string p_sText{ get{ return m_sText;}}
		public bool p_bError{ get{ return m_bError;}}
	}

	public class CMessage_Info_Application : CMessage_Application
	{
		public CMessage_Info_Application(string i_sText, bool i_bWithCaption) : base(i_sText, i_bWithCaption, false)
		{
		}
	}

	public class CMessage_Error_Application : CMessage_Application
	{
		public CMessage_Error_Application(string i_sText, bool i_bWithCaption) : base(i_sText, i_bWithCaption, true)
		{
		}
	}

	public class CMessage_FatalError_Application : CMessage_Application
	{
		public CMessage_FatalError_Application(string i_sText, bool i_bWithCaption) : base(i_sText, i_bWithCaption, true)
		{
		}
	}
}
