/*
 * A console program whose Main passes its arguments to the inherited Run and returns the result as
 * the exit code. CreateApplication builds a CExampleApplication on the channel it is handed, and
 * that application's Main shows one info line and asks for no restart.
 */
using System;
using System.Globalization;
using Telviro.Common.AppFramework.Applications;
using Telviro.Common.Components.Messages;

namespace Telviro.Example
{
///<summary>
///Punkt wejścia przykładowej aplikacji
///</summary>
public class CExampleEntryPoint : CConsoleEntryPoint
	{
	public static int Main(string[] i_sarrArgs)
		{
		return new CExampleEntryPoint().Run(i_sarrArgs);
		}

	protected override CApplicationCore CreateApplication(CMessageChannel i_oMessageChannel)
		{
		return new CExampleApplication(i_oMessageChannel);
		}
	}

///<summary>
///Przykładowa aplikacja: pokazuje swoją nazwę i kulturę ustawioną w Config.xml
///</summary>
public class CExampleApplication : CConsoleApplicationBase
	{
	public CExampleApplication(CMessageChannel i_oMessageChannel)
			: base("Example", new CApplicationCoreConfig.CConfigDefault("Low", false, 0, 0, false, 0), i_oMessageChannel, "Example", "1.0", null)
		{
		Ctor_InitCommandLine();
		}

	protected override CAppResult Main(out bool o_bAppRestart)
		{
		o_bAppRestart = false;
		// The culture is read from the thread when Main runs, so the line shows whatever UI
		// culture is in force at that point.
		ShowMessage_Info(String.Format("{0} runs with the UI culture {1}.", GetApplicationName(), CultureInfo.CurrentUICulture.Name));
		return null;
		}
	}
}
