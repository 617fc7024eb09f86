/*
 * Reads the application core settings from the "Main" node of an XML configuration: the
 * break-on-assert flag, the application log settings, encoding and culture, and optionally the
 * licence file locations. Configuration runs these steps in a fixed order and stops at the first
 * one that returns false. Any value the config omits is taken from the CConfigDefault object
 * supplied to the constructor, or for encoding and culture from the fields' initial values. The
 * validated results are kept in private fields and exposed through read-only properties, with file
 * size limits converted from megabytes to bytes.
 */
namespace Telviro.Common.AppFramework.Applications
{
	using System;
	using System.Threading;
	using System.Text;
	using Telviro.Interfaces.Common.Base.Utils;
	using Telviro.Interfaces.Common.Base.CoreUtils;
	using Telviro.Common.Base.CoreUtils;
	using Telviro.Common.Base.Messages;
	using Telviro.Common.Base.Utils;
	using Telviro.Common.Components.ProgramSecurity;	
	
	public class CApplicationCoreConfig
	{
		#region Constructors
		/// <summary>
		/// The default encoding Windows-1250 needs the code-pages provider.
		/// </summary>
		static CApplicationCoreConfig()
		{
			// Encoding.GetEncoding on .NET Core knows only a few built-in encodings, so the
			// code-pages provider is registered once for the type; this lets names such as the
			// default "Windows-1250" resolve in p_oEncoding.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}
		/// <summary>
		/// Only stores the defaults; until Configuration runs, the properties return the field
		/// initial values: false, 0, eLow, "Windows-1250" and the current culture name.
		/// </summary>
		public CApplicationCoreConfig( CConfigDefault i_oConfig)
		{	
			CUfxAssert.IsNotNull( i_oConfig);
			m_oDefaultConfig=i_oConfig;
		}
		#endregion Constructors
		#region Properties		
		public bool p_bDebugMsgBreakOnAssert{ get{ return m_bDebugMsgBreakOnAssert;}}
		public EAppLog_MessageLevel p_eMessageLevel { get{ return m_eMessageLevel;}}
		public int p_nAppLogBufferSize{ get{ return m_nAppLogBufferSize;}}
		public int p_nAppLogFileSizeLimit{ get{ return m_nAppLogFileSizeLimit;}}
		public bool p_bAppLogEconoMode{ get{ return m_bAppLogEconomicMode;}}
		public int p_nLogsFileSizeLimit{ get{ return m_nLogsFileSizeLimit;}}
		/// <summary>
		/// The encoding is looked up from the stored name on every read, so an unknown name from
		/// the config fails here with an exception from Encoding.GetEncoding rather than during
		/// Configuration.
		/// </summary>
		public Encoding p_oEncoding{ get{ return Encoding.GetEncoding(m_sEncodingName);}}
		public string p_sCultureInfo{ get{ return m_sCultureInfo;}}		
		#endregion Properties

		#region IConfiguration implementation
		/// <summary>
		/// dodatkowe metody
		/// </summary>
		public bool Configuration(CXMLConfigEx i_oConfig, CApplicationLog io_oLog, CProgramSecurity io_oProgramSecurity)
		{
			bool bResult;

			CUfxAssert.IsNotNull( i_oConfig);
			CUfxAssert.IsNotNull(io_oLog);

			// The steps run in this order, and the first false return ends the call; fields set by
			// earlier steps keep their new values, while later fields keep their previous ones.
			bResult=Configuration_AssertBreak(i_oConfig, io_oLog);
			if(bResult==false)
			{
				return false;
			}
			
			bResult=Configuration_AppLog(i_oConfig, io_oLog);
			if(bResult==false)
			{
				return false;
			}
			
			bResult=Configuration_LangInfo(i_oConfig, io_oLog);
			if(bResult==false)
			{
				return false;
			}
			
			// The summary is logged only after all three steps succeed, so it shows the final
			// values; econo mode and the Logs size limit are not part of it.
			io_oLog.LogLow("IDS_Log_CApplicationCoreConfig_Configuration_Main_6",
				m_bDebugMsgBreakOnAssert,
				m_eMessageLevel,
				m_nAppLogBufferSize,
				m_nAppLogFileSizeLimit,
				m_sEncodingName,
				m_sCultureInfo
				);

			// With a null security object the licence settings are skipped and the call can still
			// return true.
			if(io_oProgramSecurity != null)
			{
				bResult=Configuration_ProgramSecurity(i_oConfig, io_oLog, io_oProgramSecurity);
				if(bResult==false)
				{
					return false;
				}
			}
			
			return true;
		}
		#endregion IConfiguration implementation	
				
		
		#region Implementation
		/// <summary>
		/// konfiguracja dla informacji o asercji
		/// </summary>
		bool Configuration_AssertBreak(CXMLConfigEx i_oConfig, CApplicationLog io_oLog)
		{
			CUfxAssert.IsNotNull( io_oLog);
			CUfxAssert.IsNotNull( i_oConfig);

			// Each step asserts that i_oConfig is positioned on the "Main" node before reading its
			// values.
			i_oConfig.AssertNodeName("Main");

			m_bDebugMsgBreakOnAssert=i_oConfig.GetYesNo_Optional("DebugMsgBreakOnAssert", m_oDefaultConfig.m_bDebugMsgBreakOnAssert);

			return true;
		}
		
		
		/// <summary>
		/// konfiguracja dla logów
		/// </summary>
		bool Configuration_AppLog(CXMLConfigEx i_oConfig, IApplicationLog io_oLog)
		{
			int nHlp;		
			
			CUfxAssert.IsNotNull( io_oLog);
			CUfxAssert.IsNotNull( i_oConfig);

			i_oConfig.AssertNodeName("Main");

			string sLogLevel= i_oConfig.GetString_Optional("AppLog/@MessageLevel", m_oDefaultConfig.m_sLogLevel);
			CUfxAssert.StringNotEmpty( sLogLevel);			
			// An unrecognised level ends the step here, so the buffer size and size limits are not
			// read at all.
			if( !GetLogLevel( sLogLevel, io_oLog)) return false;

			m_nAppLogBufferSize=i_oConfig.GetInt_Optional("AppLog/@BufferSize",  m_oDefaultConfig.m_nAppLogBufferSize);
			// Zero is accepted; only a negative buffer size is refused.
			if(m_nAppLogBufferSize < 0)
			{
				io_oLog.LogError("IDS_Error_CApplicationCoreConfig_ConfigurationAppLog_InvalidBufferSize_1",m_nAppLogBufferSize);
				return false;
			}

			nHlp= i_oConfig.GetInt_Optional("AppLog/@FileSizeLimit", m_oDefaultConfig.m_nAppLogFileSizeLimit);
			// Zero passes and is stored as a 0-byte limit.
			if(nHlp < 0 || nHlp > int.MaxValue/(1024*1024))
			{
				io_oLog.LogError("IDS_Error_CApplicationCoreConfig_ConfigurationAppLog_InvalidFileSizeLimit_1",nHlp);
				return false;
			}
			// The configured value is in megabytes and is stored in bytes, e.g. 10 becomes
			// 10*1024*1024 = 10485760; a value above 2047 would overflow int and is refused above.
			m_nAppLogFileSizeLimit=nHlp*1024*1024;	// z MB na B

			m_bAppLogEconomicMode=i_oConfig.GetYesNo_Optional("AppLog/@LogEconoMode", m_oDefaultConfig.m_bAppLogEconoMode);

			// The Logs limit is a separate value with the same range check and conversion; its
			// error uses the same message id as the AppLog limit.
			nHlp= i_oConfig.GetInt_Optional("Logs/@FileSizeLimit", m_oDefaultConfig.m_nLogsFileSizeLimit);
			if(nHlp < 0 || nHlp > int.MaxValue/(1024*1024))
			{
				io_oLog.LogError("IDS_Error_CApplicationCoreConfig_ConfigurationAppLog_InvalidFileSizeLimit_1",nHlp);
				return false;
			}
			m_nLogsFileSizeLimit=nHlp*1024*1024;	// z MB na B

			return true;
		}

		/// <summary>
		/// Konfiguracja mechanizmu zabezpieczeń aplikacji
		/// <param name="io_oProgramSecurity">W przypadku nieobecności konfiguracji parametrów programu ustawić w obiekcie io_oProgramSecurity wartości domyślne</param>
		/// </summary>
		private static bool Configuration_ProgramSecurity(CXMLConfigEx i_oConfig, IApplicationLog io_oLog, CProgramSecurity io_oProgramSecurity)
		{
			CUfxAssert.IsNotNull( io_oLog);
			CUfxAssert.IsNotNull( i_oConfig);
			CUfxAssert.IsNotNull( io_oProgramSecurity);

			i_oConfig.AssertNodeName("Main");

			// When the attributes are absent, the defaults are the current directory "." and the
			// files "Licence.sec" and "Reg.sec".
			string sLicencePath= i_oConfig.GetString_Optional("Licence/@Path", ".");
			string sLicenceFile= i_oConfig.GetString_Optional("Licence/@LicenceFile", "Licence.sec");
			string sRegFile= i_oConfig.GetString_Optional("Licence/@RegFile", "Reg.sec");

			sLicencePath=sLicencePath.Trim();
			sLicenceFile=sLicenceFile.Trim();
			sRegFile=sRegFile.Trim();

			// The extension is appended only when missing, so "Licence" becomes "Licence.sec" and
			// "Licence.sec" stays as it is.
			if(!sLicenceFile.EndsWith(".sec"))
				sLicenceFile+=".sec";
			if(!sRegFile.EndsWith(".sec"))
				sRegFile+=".sec";

			// The trimmed file names are passed first and the path last.
			io_oProgramSecurity.ChangeDiskParams(sLicenceFile, sRegFile, sLicencePath);

			io_oLog.LogLow("IDS_Log_CApplicationCoreConfig_Configuration_ProgramSecurity_SecurityConfig_3",
				sLicencePath,
				sLicenceFile,
				sRegFile
				);

			return true;
		}
		
		/// <summary>
		/// The current field values serve as fallbacks here, so the defaults come from the field
		/// initializers, not from CConfigDefault; the encoding name is not checked until
		/// p_oEncoding is read.
		/// </summary>
		bool Configuration_LangInfo(CXMLConfigEx i_oConfig, CApplicationLog io_oLog)
		{
			CUfxAssert.IsNotNull( io_oLog);
			CUfxAssert.IsNotNull( i_oConfig);

			i_oConfig.AssertNodeName("Main");

			//domyślnie: Windows-1250
			m_sEncodingName=i_oConfig.GetString_Optional("LangOption/@Encoding", m_sEncodingName);
			//domyślnie: Thread.CurrentThread.CurrentCulture.Name
			m_sCultureInfo=i_oConfig.GetString_Optional("LangOption/@CultureInfo", m_sCultureInfo);

			return true;
		}
	
		
		bool GetLogLevel( string i_sLogLevel, IApplicationLog io_oLog)
		{			
			CUfxAssert.IsNotNull( io_oLog);
			CUfxAssert.StringNotEmpty( i_sLogLevel);

			// Lower-casing makes the match case-insensitive: "Medium" or "MEDIUM" gives eMedium.
			// Any other text logs an error, leaves m_eMessageLevel unchanged and returns false.
			string sHlp=i_sLogLevel.ToLowerInvariant();
			switch( sHlp)
			{
				case "low": m_eMessageLevel=EAppLog_MessageLevel.eLow;break;
				case "medium": m_eMessageLevel=EAppLog_MessageLevel.eMedium;break;
				case "high": m_eMessageLevel=EAppLog_MessageLevel.eHigh;break;
				default:
					io_oLog.LogError("IDS_Error_CApplicationCoreConfig_GetLogLevel_InvalidLogLevel_1", i_sLogLevel);
					return false;
			}
			return true;
		}
		#endregion Implementation
		#region Fields
		/// <summary>
		/// Supplies the fallback values used by Configuration_AssertBreak and Configuration_AppLog.
		/// </summary>
		readonly CConfigDefault m_oDefaultConfig;

		bool m_bDebugMsgBreakOnAssert;
		EAppLog_MessageLevel m_eMessageLevel=EAppLog_MessageLevel.eLow;		
		int m_nAppLogBufferSize;
		int m_nAppLogFileSizeLimit;
		bool m_bAppLogEconomicMode;
		int m_nLogsFileSizeLimit;
		string m_sEncodingName="Windows-1250";
		/// <summary>
		/// The culture name is captured from the thread that constructs the instance, when it is
		/// created.
		/// </summary>
		string m_sCultureInfo=System.Threading.Thread.CurrentThread.CurrentCulture.Name;
		#endregion Fields

		#region Config
		/// <summary>
		/// przechowałnia odczytanych wartości konfiguracyjnych
		/// </summary>
		public class CConfigDefault
		{
			public string m_sLogLevel="Low";
			public bool m_bDebugMsgBreakOnAssert;
			public int m_nAppLogBufferSize;		
			public int m_nAppLogFileSizeLimit;
			public bool m_bAppLogEconoMode;
			public int m_nLogsFileSizeLimit;
			

			/// <summary>
			/// The file size limits passed here are in megabytes, since Configuration_AppLog
			/// multiplies the value it reads, including a fallback default, by 1024*1024.
			/// </summary>
			public CConfigDefault( string i_sLogLevel, bool i_bDebugMsgBreakOnAssert, int i_nAppLogBufferSize, int i_nAppLogFileSizeLimit, bool i_bAppLogEconomicMode, int i_nLogsFileSizeLimit)
			{
				CUfxAssert.StringNotEmpty( i_sLogLevel);
				CUfxAssert.IsNotNegative( i_nAppLogBufferSize);
				CUfxAssert.IsNotNegative( i_nAppLogFileSizeLimit);

				m_sLogLevel=i_sLogLevel;
				m_bDebugMsgBreakOnAssert=i_bDebugMsgBreakOnAssert;
				m_nAppLogBufferSize=i_nAppLogBufferSize;
				m_nAppLogFileSizeLimit=i_nAppLogFileSizeLimit;
				m_bAppLogEconoMode=i_bAppLogEconomicMode;
				m_nLogsFileSizeLimit=i_nLogsFileSizeLimit;
			}
		}
		#endregion Config
		
	}
}
