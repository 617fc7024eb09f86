/*
 * Adapts the entry-point base to a console: messages go to a console message channel, and fallback
 * error text goes to standard output.
 */
using System;
using Telviro.Common.Components.Messages;

namespace Telviro.Common.AppFramework.Applications
{
///<summary>
///Punkt wejścia aplikacji w trybie konsolowym
///</summary>
public abstract class CConsoleEntryPoint : CEntryPoint
	{
	#region Methods - Implementation of CEntryPoint
	/// <summary>
	/// Base Run calls this only when an exception occurs before the message channel exists.
	/// </summary>
	protected override void ShowMessageIfNoMsgChannel(string i_sMessage)
		{
		Console.WriteLine(i_sMessage);
		}

	protected override CMessageChannel CreateMessageChannel()
		{
		return new CMessageChannel_Console();
		}
	#endregion
	}
}
