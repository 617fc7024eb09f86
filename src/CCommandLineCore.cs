using System;
using System.Text;

using Telviro.Interfaces.Common.Base.Utils;
using Telviro.Common.Base.BasicTypes;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.Utils;

namespace Telviro.Common.AppFramework.Applications
{
/// <summary>
/// Klasa bazowa do implementacji parsera parametrów wywołania aplikacji.
/// Instacja klasy CCommandLineCore nie może być używana więcej niż JEDEN raz!
/// </summary>
public class CCommandLineCore
	{
	#region Variables
	/// <summary>
	/// Defaults to true; the parameterless constructor keeps it that way.
	/// </summary>
	private readonly bool m_bAllowEmptyCommandLine = true;
	/// <summary>
	/// Default used when no config argument is given; an explicit empty value later fails
	/// CheckArguments.
	/// </summary>
	private string m_sConfigName = "Config.xml";
	private readonly CResourceManagerEx m_oResources;
	private bool m_bHelp;
	private bool m_bVersion;
	/// <summary>
	/// Stays true unless betamsgoff carries today's date.
	/// </summary>
	private bool m_bCommonSourceVersionCheck_ShowMessage = true;
	private bool m_bTestMode;
	#endregion
	public CCommandLineCore()
		: this(true)
		{
		}

	/// <summary>
	/// Konstruktor
	/// </summary>
	/// <param name="i_bAllowEmptyCommandLine">Czy dopuszczalny jest pusty wiersz poleceń</param>
	public CCommandLineCore(bool i_bAllowEmptyCommandLine)
		{
		m_bAllowEmptyCommandLine = i_bAllowEmptyCommandLine;

		m_oResources = new CResourceManagerEx("Telviro.Common.AppFramework.Applications.Applications", typeof(CCommandLineCore).Assembly, ENoMessageAction.DopiszLogikaNieLadujeZasobu);
		}

	#region Propery
	/// <summary>
	/// Zwraca informację czy zostało zgłoszone żądanie wypisania HELPU. Dostepny RO
	/// </summary>
	public bool p_bHelp
		{
		get { return m_bHelp; }
		}

	/// <summary>
	/// Tryb testowy. Dostępny RW
	/// </summary>
	public bool p_bTestMode
		{
		get { return m_bTestMode; }
		set { m_bTestMode = value; }
		}

	/// <summary>
	/// Zwraca informację czy zostało zgłoszone żądanie wypisania informacji o wersji. Dostepny RO
	/// </summary>
	public bool p_bVersion
		{
		get { return m_bVersion; }
		}

	/// <summary>
	/// Zwraca nazwę pliku z konfiguracją. Dostepny RO
	/// </summary>
	public string p_sConfigName
		{
		get { return m_sConfigName; }
		}

	public bool p_bCommonSourceVersionCheck_ShowMessage
		{
		get { return m_bCommonSourceVersionCheck_ShowMessage; }
		}
	#endregion

	#region Methods
	/// <summary>
	/// Interpretuje wiersz poleceń i przypisuje wartości do parametrów. Metoda wywoływana tylko raz!
	/// </summary>
	/// <param name="i_sarrArgs">Argumenty programu (bez nazwy programu)</param>
	/// <returns>>NULL - OK. NOT NULL - zawiera komunikat błędu</returns>
	public string Parse(string[] i_sarrArgs)
		{
		try
			{
			CUfxAssert.IsNotNull(i_sarrArgs);

			bool bArgumentsPresent;
			// Must run before the null check on the array is relied on: it turns a null array into
			// a message instead of a crash.
			string sResult = CheckArgumentsArray(i_sarrArgs, out bArgumentsPresent);
			if (sResult != null)
				{
				return sResult;
				}
			// An empty but allowed command line skips CheckArguments too, so the default config
			// name is never validated on that path.
			if (!bArgumentsPresent)
				{
				return null;
				}

			// Stops at the first failing argument; later arguments are not handled and fields set
			// by earlier ones stay set.
			sResult = ParsePrv(i_sarrArgs);
			if (sResult != null)
				{
				return sResult;
				}

			sResult = CheckArguments();
			return sResult;
			}
		catch (Exception e)
			{
			// Any exception becomes an error message, so callers only ever see a string or null.
			return ParseMessage_Exception(e);
			}
		}

	/// <summary>
	/// Wypisuje helpa dla wersji podstawowej
	/// </summary>
	/// <returns>tekst helpa</returns>
	public string Help()
		{
		StringBuilder oStringBuilder = new StringBuilder(1024);
		PrepareHelp(oStringBuilder);
		return oStringBuilder.ToString();
		}

	/// <summary>
	/// Zrzut parametrów
	/// </summary>
	/// <returns>sparsowane parametry</returns>
	public string ArgumentsDump()
		{
		StringBuilder oStringBuilder = new StringBuilder(1024);
		PrepareArgumentsDump(oStringBuilder);
		return oStringBuilder.ToString();
		}

	#region Methods - metody wirtualne i abstrakcyjne
	/// <summary>
	/// Wypełnia bufor helpa dla wersji podstawowej
	/// </summary>
	/// <param name="io_oHelpMessage">bufor helpa (wypełniony lub nie)</param>
	protected virtual void PrepareHelp(StringBuilder io_oHelpMessage)
		{
		CUfxAssert.IsNotNull(io_oHelpMessage);
		// Overrides must append their own text after calling this base method; calling it on a
		// non-empty buffer breaks the intended order.
		CUfxAssert.Assert(io_oHelpMessage.Length == 0, "Błądna kolejność zbierania helpu - Help({0})", io_oHelpMessage.ToString());

		string sTitle = m_oResources.GetResourceString("IDS_Help_CCommandLineCore_PrepareHelp_Title");
		string sHelp = m_oResources.GetResourceString("IDS_Help_CCommandLineCore_PrepareHelp_Help");
		string sConfigFile = m_oResources.GetResourceString("IDS_Help_CCommandLineCore_PrepareHelp_ConfigFile");

		io_oHelpMessage.Append(sTitle);
		io_oHelpMessage.Append("\r\n");
		io_oHelpMessage.Append(sHelp);
		io_oHelpMessage.Append("\r\n");
		io_oHelpMessage.Append(sConfigFile);
		io_oHelpMessage.Append("\r\n");
		}

	/// <summary>
	/// Wypełnia bufor parametrów dla wersji podstawowej
	/// </summary>
	/// <param name="io_oArguments">bufor parametrów (wypełniony lub nie)</param>
	protected virtual void PrepareArgumentsDump(StringBuilder io_oArguments)
		{
		CUfxAssert.IsNotNull(io_oArguments);
		// Same ordering rule as PrepareHelp: the base part always comes first.
		CUfxAssert.Assert(io_oArguments.Length == 0, "Błądna kolejność zbierania zrzutu argumentów - Help({0})", io_oArguments.ToString());

		io_oArguments.AppendFormat("Config({0}), ", m_sConfigName);
		}

	/// <summary>
	/// Przetwarza parametr z wiersza poleceń i zapamiętuje w polach klasy
	/// </summary>
	/// <param name="i_oArgument">parametr z wiersza poleceń</param>
	/// <param name="o_sErrorMsg">NULL - OK. NOT NULL - zawiera komunikat błędu</param>
	/// <returns>true - parametr obsłużony, false - parametr nieznany</returns>
	protected virtual bool HandleArgument(CCommandParser.CArgument i_oArgument, out string o_sErrorMsg)
		{
		CUfxAssert.IsNotNull(i_oArgument);

		// Names are matched case-insensitively, so "Config" and "CONFIG" both select the config
		// case.
		switch (i_oArgument.p_sName.ToLowerInvariant())
			{
			case "config":
				{
				o_sErrorMsg = HandleArgumentPrv_Config(i_oArgument);
				return true;
				}
			case "betamsgoff":
				{
				o_sErrorMsg = HandleArgumentPrv_CommonSourceCheck(i_oArgument);
				return true;
				}

			case "help":
			case "h":
			case "?":
				{
				o_sErrorMsg = HandleArgumentPrv_Help(i_oArgument);
				return true;
				}
			case "version":
			case "v":
				{
				o_sErrorMsg = HandleArgumentPrv_Version(i_oArgument);
				return true;
				}

			default:
				{
				// Unknown names are not errors here; HandleArgumentPrv turns a false result into
				// the unknown-argument message.
				o_sErrorMsg = null;
				return false;
				}
			}
		}

	/// <summary>
	/// Kontrola parametrów po przetworzeniu wiersza poleceń oraz wszystkich pozostałych źródeł. Metoda wirtualna
	/// </summary>
	/// <returns>>NULL - OK. NOT NULL - zawiera komunikat błędu</returns>
	protected virtual string CheckArguments()
		{
		// Catches an explicit empty config value, since the default is never empty.
		if (CStringExt.IsNullOrEmpty(m_sConfigName))
			{
			return GetResourceString("IDS_Message_CommandLineCore_CheckArguments_ConfigName_Empty");
			}

		return null;
		}
	#endregion
	#endregion

	#region Private Methods
	private string ParsePrv(string[] i_sarrArgs)
		{
		CUfxAssert.IsNotNull(i_sarrArgs);

		CCommandParser oCommandParser = new CCommandParser();
		int nInvalidArgument = 0;

		if (!oCommandParser.Parse(i_sarrArgs, ref nInvalidArgument))
			{
			return ParseMessage_Syntax(nInvalidArgument);
			}

		CCommandParser.CArgument[] oArguments = oCommandParser.GetAllArguments();
		CUfxAssert.IsNotNull(oArguments);
		// Reached only when the assert above does not stop execution, and keeps the loop from
		// dereferencing null.
		if (oArguments == null)
			{
			return GetResourceString("IDS_Message_CommandLineCore_Parse_NoMessageExtracted");
			}

		for (int i = 0; i < oArguments.Length; i++)
			{
			string sMessage = HandleArgumentPrv(oArguments[i]);
			if (sMessage != null)
				{
				return sMessage;
				}
			}

		return null;
		}

	private string HandleArgumentPrv(CCommandParser.CArgument i_oArgument)
		{
		CUfxAssert.IsNotNull(i_oArgument);
		string sMessage;
		bool bHandled = HandleArgument(i_oArgument, out sMessage);
		if (bHandled)
			{
			return sMessage;
			}

		return GetResourceString("IDS_Message_CommandLineCore_HandleArgument_UnknownArgument");
		}

	private string HandleArgumentPrv_Config(CCommandParser.CArgument i_oArgument)
		{
		CUfxAssert.IsNotNull(i_oArgument);
		// Config needs a value; a bare flag is rejected.
		if (!i_oArgument.IsValue())
			{
			return GetResourceString("IDS_Message_CommandLineCore_HandleArgumentPrvConfig_InvalidType");
			}

		m_sConfigName = i_oArgument.p_sValue;
		return null;
		}

	private string HandleArgumentPrv_CommonSourceCheck(CCommandParser.CArgument i_oArgument)
		{
		CUfxAssert.IsNotNull(i_oArgument);
		if (!i_oArgument.IsValue())
			{
			return GetResourceString("IDS_Message_CommandLineCore_HandleArgumentPrvCommonSourceCheck_InvalidType");
			}

		string sValue = i_oArgument.p_sValue;
		// The notice is suppressed only when the value equals the local date, e.g. 20240315 on
		// that day; any other value is silently accepted and leaves the notice on.
		string sDate = DateTime.Now.ToString("yyyyMMdd");
		if (sValue == sDate)
			{
			m_bCommonSourceVersionCheck_ShowMessage = false;
			}
		return null;
		}

	private string HandleArgumentPrv_Help(CCommandParser.CArgument i_oArgument)
		{
		CUfxAssert.IsNotNull(i_oArgument);
		// Help and version are pure flags; giving them a value is an error.
		if (!i_oArgument.IsEmpty())
			{
			return GetResourceString("IDS_Message_CommandLineCore_HandleArgumentPrvHelp_InvalidType");
			}

		m_bHelp = true;
		return null;
		}

	private string HandleArgumentPrv_Version(CCommandParser.CArgument i_oArgument)
		{
		CUfxAssert.IsNotNull(i_oArgument);
		if (!i_oArgument.IsEmpty())
			{
			return GetResourceString("IDS_Message_CommandLineCore_HandleArgumentPrvVersion_InvalidType");
			}

		m_bVersion = true;
		return null;
		}

	private string CheckArgumentsArray(string[] i_sarrArgs, out bool o_bArgumentsPresent)
		{
		// Reports null instead of asserting, so Parse still returns a message if its own check
		// lets a null array through.
		if (i_sarrArgs == null)
			{
			o_bArgumentsPresent = false;
			return GetResourceString("IDS_Message_CommandLineCore_CheckArgumentsArray_NullArguments");
			}

		o_bArgumentsPresent = i_sarrArgs.Length > 0;

		if (i_sarrArgs.Length == 0)
			{
			if (m_bAllowEmptyCommandLine)
				{
				return null;
				}

			return GetResourceString("IDS_Message_CommandLineCore_CheckArgumentsArray_NoArguments");
			}

		return null;
		}

	private string ParseMessage_Exception(Exception i_oException)
		{
		try
			{
			CUfxAssert.IsNotNull(i_oException);

			string sMessage = GetResourceString("IDS_Message_CommandLineCore_Parse_Exception_1");
			string sExceptionMessage = "";
			if (i_oException != null)
				{
				sExceptionMessage = i_oException.Message;
				}

			return String.Format(sMessage, sExceptionMessage);
			}
		catch (Exception e)
			{
			CExceptionSink.LogException(e);
			// Fixed text so that formatting or resource failures never escape the error path.
			return "Exception";
			}
		}

	private string ParseMessage_Syntax(int i_nInvalidArgument)
		{
		try
			{
			string sMessage = GetResourceString("IDS_Message_CommandLineCore_Parse_Sytax_1");
			// The index returned by the parser is inserted into the message; 0 is passed in and
			// may be left unchanged.
			return String.Format(sMessage, i_nInvalidArgument);
			}
		catch (Exception e)
			{
			CExceptionSink.LogException(e);
			return "Exception";
			}
		}

	private string GetResourceString(string i_sMessageId)
		{
		CUfxAssert.StringNotEmpty(i_sMessageId);
		CUfxAssert.IsNotNull(m_oResources);

		return m_oResources.GetResourceString(i_sMessageId);
		}

	#endregion
	}
}
