/*
 * Runs an application through a fixed life cycle and leaves the actual work to an abstract Main
 * that subclasses implement. A derived constructor must pass in a command-line object through
 * Ctor_InitCommandLine. The public Main(string[]) then calls MainPrv. MainPrv runs the start-up
 * steps in order: command line, working directory, trace logs, configuration load and version
 * check, Configuration, Initialization, program security and the common-source notice. It then
 * loops over BeforeApplicationStart and ApplicationExecution while a restart is requested, and
 * finally runs cleanup. Every step reports success as a null CAppResult, and the first non-null
 * result stops the sequence and is passed back up to the caller.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Threading;
using Telviro.Interfaces.Common.Base.Utils;
using Telviro.Interfaces.Common.Components.Messages;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.BasicTypes;
using Telviro.Common.Base.Utils;
using Telviro.Common.Components.CommonMessages;
using Telviro.Common.Components.Messages;
using Telviro.Common.Components.ProgramSecurity;

namespace Telviro.Common.AppFramework.Applications
{
    #region CApplicationCore

    /// <summary>
    /// Subclasses override the virtual hooks (InitDirectories, InitLogs, BeforeConfiguration,
    /// Configuration, Initialization, BeforeApplicationStart, MainSubstitution,
    /// AfterApplicationEnd) and the private *Prv wrappers around them turn exceptions and failures
    /// into result objects, usually marked as already shown to the user.
    /// </summary>
    public abstract class CApplicationCore : CDisposableCore
    {
        /// <summary>
        /// Nazwa programu
        /// </summary>
        protected string m_sApplicationName;

        /// <summary>
        /// Every user-facing message from ShowMessage_Info and ShowMessage_Error goes through this
        /// channel; Dispose disposes it.
        /// </summary>
        protected CMessageChannel m_oMessageChannel;

        /// <summary>
        /// Loaded in LoadConfiguration from the config name given on the command line, then read by
        /// CheckConfigVersion for type and version and by Configuration for the "/Config/Main"
        /// node.
        /// </summary>
        protected CXMLConfigEx m_oConfigSrc = new CXMLConfigEx();

        /// <summary>
        /// Log Aplikacji
        /// </summary>
        protected CApplicationLogCore m_oAppLogCore = new CApplicationLogCore("", true);

        /// <summary>
        /// Obiekt lini poleceń
        /// </summary>
        private CCommandLineCore m_oCommandLine;

        /// <summary>
        /// Created from the supplied defaults in the constructor and filled by Configuration; its
        /// values are then copied into static trace, assert, encoding and culture settings.
        /// </summary>
        private readonly CApplicationCoreConfig m_oConfig;

        /// <summary>
        /// Log systemowy i logi na rejestracie aplikacji.
        /// </summary>
        private readonly CApplicationLog m_oLog;

        /// <summary>
        /// Management zasobów aplikacji
        /// </summary>
        private readonly CResourceManagerEx m_oResource;

        /// <summary>
        /// Must equal the type read from the loaded configuration exactly, or configuration fails
        /// with eConfigurationPrv_InvalidConfigVersion.
        /// </summary>
        private readonly string m_sExpectedConfigType;

        /// <summary>
        /// May be null, in which case CheckConfigVersion logs that the version is not checked and
        /// accepts any version.
        /// </summary>
        private readonly string m_sExpectedConfigVersion;

        /// <summary>
        /// When true, the low-level "application end", "execution end" and "cleanup end" log
        /// entries are skipped.
        /// </summary>
        private readonly bool m_bIsWebApplication;

        /// <summary>
        /// Null when no security data was passed; CheckLicence then returns success at once and the
        /// developer-licence check in CommonSourceVersionCheck stays false.
        /// </summary>
        private readonly CProgramSecurity m_oProgramSecurity;

        /// <summary>
        /// First of two switches that must both be true for the common-source notice to be shown;
        /// the command line supplies the second.
        /// </summary>
        private bool m_bCommonSourceVersionCheck_ShowMessage = true;

        #region метод main класса

        /// <summary>
        /// Кострукторы
        /// </summary>
        protected CApplicationCore(
            string i_sApplicationName,
            CApplicationCoreConfig.CConfigDefault i_oDefaultConfig,
            CMessageChannel i_oMessageChannel,
            string i_sConfigType,
            string i_sConfigVersion,
            CProgramSecurityData i_oProgSecurityData,
            bool i_bIsWebApplication)
        {
            // The default config, name, message channel and config type are required; the config
            // version and security data may be null.
            CUfxAssert.IsNotNull(i_oDefaultConfig);
            CUfxAssert.StringNotEmpty(i_sApplicationName);
            CUfxAssert.IsNotNull(i_oMessageChannel);
            CUfxAssert.StringNotEmpty(i_sConfigType);

            m_sApplicationName = i_sApplicationName;
            m_oConfig = new CApplicationCoreConfig(i_oDefaultConfig);
            m_oMessageChannel = i_oMessageChannel;
            m_sExpectedConfigType = i_sConfigType;
            m_sExpectedConfigVersion = i_sConfigVersion;
            m_bIsWebApplication = i_bIsWebApplication;
            // Program security is optional and is only created when security data is supplied.
            if (i_oProgSecurityData != null)
            {
                m_oProgramSecurity = new CProgramSecurity(i_oProgSecurityData);
            }

            // Uses the application name as the caption for application messages.
            CApplication_Messages.SetMessagesCaption(i_sApplicationName);

            // One resource manager over this assembly's "Applications" resources serves both the
            // log and the message lookups made by ShowMessageFromResource_*.
            var oResourceManager = new ResourceManager(
                "Telviro.Common.AppFramework.Applications.Applications",
                Assembly.GetExecutingAssembly());

            // The log writes through m_oAppLogCore, so the log level, buffer and size limits set
            // later in Configuration take effect for it.
            m_oLog = new CApplicationLog(oResourceManager, (IApplicationLogCore)m_oAppLogCore, "App", "Core");
            // Built with ENoMessageAction.eException as its action for message ids it cannot find.
            m_oResource = new CResourceManagerEx(oResourceManager, ENoMessageAction.eException);
        }

        /// <summary>
        /// Has to be called from the derived class constructor; the public Main asserts that the
        /// command line was set before it does anything.
        /// </summary>
        protected void Ctor_InitCommandLine(CCommandLineCore i_oCommandLine)
        {
            CUfxAssert.IsNotNull(i_oCommandLine);
            m_oCommandLine = i_oCommandLine;
        }

        /// <summary>
        /// Default variant that installs a CCommandLineCore constructed with true.
        /// </summary>
        protected virtual void Ctor_InitCommandLine()
        {
            Ctor_InitCommandLine(new CCommandLineCore(true));
        }
        #endregion

        /// <summary>
        /// GetProperty
        /// </summary>
        public CMessageChannel p_oMessageChannel
        {
            get
            {
                return m_oMessageChannel;
            }
        }

        public CApplicationLogCore p_oAppLogCore
        {
            get
            {
                return m_oAppLogCore;
            }
        }

        #region Метод Main

        /// <summary>
        /// The application's own work. Return null for success; setting o_bAppRestart to true
        /// together with a null result makes MainPrv run BeforeApplicationStart(false) and this
        /// method again.
        /// </summary>
        protected abstract CAppResult Main(out bool o_bAppRestart);

        /// <summary>
        /// Public entry point. It returns null on success or the failing step's result, and
        /// converts any exception that escapes the pipeline into an eMain_Exception result after
        /// logging it as a fatal error.
        /// </summary>
        public CAppResult Main(string[] i_sarrArgs)
        {
            try
            {
                CUfxAssert.IsNotNull(
                    m_oCommandLine,
                    "Nie wywołano InitCommandLine w konstruktorze klasy aplikacji");

                CAppResult oAppResult = MainPrv(i_sarrArgs);

                // A null result means the whole run succeeded; a non-null one is logged with its
                // result code before it is returned.
                if (oAppResult == null)
                {
                    if (!m_bIsWebApplication)
                    {
                        m_oLog.LogLow("IDS_Log_ApplicationsCore_Main_AppEnd");
                    }
                }
                else
                {
                    m_oLog.LogLow(
                        "IDS_Log_ApplicationsCore_Main_AppFail_1",
                        oAppResult.p_nResultCode);
                }

                return oAppResult;
            }
            catch (Exception oExc)
            {
                m_oLog.LogFatalError("IDS_FatalError_ApplicationsCore_Main_Exception_1", oExc.Message);
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eMain_Exception);
            }        
        }

        #endregion

        protected CProgramSecurity p_oProgSecurity
        {
            get { return m_oProgramSecurity; }
        }

        protected bool p_bCommonSourceVersionCheck_ShowMessage
        {
            get { return m_bCommonSourceVersionCheck_ShowMessage; }
            set { m_bCommonSourceVersionCheck_ShowMessage = value; }
        }

        /// <summary>
        /// Message offered to user without other technical details.
        /// Example: invalid config when program is run
        /// </summary>
        protected virtual void ShowMessage_Info(string i_sMessage)
        {
            CMessage_Info_Application oMsg = new CMessage_Info_Application(i_sMessage, true);
            m_oMessageChannel.ShowMessage(oMsg);
        }

        protected virtual void ShowMessage_Error(string i_sMessage)
        {
            CMessage_Error_Application oMsg = new CMessage_Error_Application(i_sMessage, true);
            m_oMessageChannel.ShowMessage(oMsg);
        }

        /// <summary>
        /// Default working-directory setup. An empty folder from GetWorkingFolder leaves the
        /// current directory unchanged; otherwise the process current directory is changed, so
        /// relative paths used later in start-up, such as the "Log" trace folder, resolve against
        /// it.
        /// </summary>
        protected virtual CAppResult InitDirectories()
        {
            string sWorkingFolder = GetWorkingFolder();
            // The folder may be empty but must not be null, so an override returning null trips
            // the assert.
            CUfxAssert.IsNotNull(sWorkingFolder);

            if (sWorkingFolder.IsNullOrEmpty())
                return null;

            Directory.SetCurrentDirectory(sWorkingFolder);
            return null;
        }

        /// <summary>
        /// Points the trace writer at a "Log" folder and a file named after GetApplicationName;
        /// this runs before configuration so that later start-up failures can already be logged.
        /// </summary>
        protected virtual CAppResult InitLogs()
        {
            string sLogName = GetApplicationName();

            CTraceWriter.ChangeDefaultLogDir("Log");
            CTraceWriter.ChangeDefaultLogName(sLogName);

            return null;
        }

        protected virtual CAppResult BeforeConfiguration()
        {
            return null;
        }

        /// <summary>
        /// Applies the "/Config/Main" settings. A false result from m_oConfig.Configuration becomes
        /// an eConfiguration result; on success the values are pushed into static settings that the
        /// assert, trace, encoding and resource classes use.
        /// </summary>
        protected virtual CAppResult Configuration()
        {
            //returning  false is  used   to stop  application  from  running. Only fatal error cause 
            bool bResult = m_oConfig.Configuration(m_oConfigSrc.GetChildNode("/Config/Main"), m_oLog, m_oProgramSecurity);

            if (bResult == false)
            {
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eConfiguration);
            }

            //DebugMode
            CUfxAssert.p_bShowMessage = m_oConfig.p_bDebugMsgBreakOnAssert;

            //Logs configuration
            CTraceWriter.p_nDefaultFileSizeLimit = m_oConfig.p_nLogsFileSizeLimit;
            
            //Application log configuration
            m_oAppLogCore.p_eMessageLevel = m_oConfig.p_eMessageLevel;
            // These app-log settings apply to m_oAppLogCore, which m_oLog writes through.
            m_oAppLogCore.p_nBufferSize = m_oConfig.p_nAppLogBufferSize;
            m_oAppLogCore.p_nFileSizeLimit = m_oConfig.p_nAppLogFileSizeLimit;
            m_oAppLogCore.p_bEconoMode = m_oConfig.p_bAppLogEconoMode;

            //Encoding
            CTraceWriter.SetDefaultEncoding(m_oConfig.p_oEncoding);
            // The same encoding is used for both trace files and the exception sink.
            CExceptionSink.p_oEncoding = m_oConfig.p_oEncoding;

            //CultureInfo
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(m_oConfig.p_sCultureInfo);
            // Three separate CultureInfo objects are built from the same name. An unknown culture
            // name throws here, and EnterConfiguration turns that into
            // eEnterConfiguration_Exception.
            CResourceManagerEx.p_oCurrentUICulture = new CultureInfo(m_oConfig.p_sCultureInfo);
            CResourceManager_BasicTypes.p_oCultureInfo = new CultureInfo(m_oConfig.p_sCultureInfo);

            return null;
        }

        /// <summary>
        /// Hook for application setup after configuration; a non-null result stops start-up through
        /// InitializationPrv.
        /// </summary>
        protected virtual CAppResult Initialization()
        {
            return null;
        }

        /// <summary>
        /// Called before each execution pass, with true only on the first pass; a non-null result
        /// ends MainPrv at once without calling ApplicationCleanup.
        /// </summary>
        protected virtual CAppResult BeforeApplicationStart(bool i_bFirstStart)
        {
            return null;
        }

        protected virtual string GetApplicationName()
        {
            return m_sApplicationName;
        }

        /// <summary>
        /// <para> Pobranie ścieżki roboczej aplikacji.</para>
        /// <para> Pusty string jako wartość domyślna, nie wymagana jest implementacja przez
        /// aplikacje.</para>
        /// </summary>
        /// <returns>Ścieżka do folderu roboczego</returns>
        protected virtual string GetWorkingFolder()
        {
            // The empty default makes InitDirectories keep the current directory.
            return "";
        }

        /// <summary>
        /// Method that disposes the managed objects from memory after execution is completed.
        /// </summary>
        protected override void Dispose(bool i_bDisposing)
        {
            // All trace logs are only disposed on an explicit Dispose, while the message channel
            // is disposed on both paths whenever it is set.
            if (i_bDisposing)
            {
                //Disponowanie logow bo w przeciwnym wypadku sa tworzone nowe obiekty nie wolajac wcale destruktora   
                //musi byc wywolana w metodzie Dispose
                CTraceWriter.DisposeAllLogs();
            }

            if (m_oMessageChannel != null) { m_oMessageChannel.Dispose(); }
        }

        /// <summary>
        /// Metoda jest wywoływana po zakończeniu wykonywania aplikacji
        /// </summary>
        protected virtual void AfterApplicationEnd()
        {
        }

        /// <summary>
        /// Override and return true to replace the regular Main; the result from o_oResult is then
        /// returned as is, and the restart flag stays false.
        /// </summary>
        protected virtual bool MainSubstitution(out CAppResult o_oResult)
        {
            o_oResult = null;
            return false;
        }

        /// <summary>
        /// Walidacja uruchomienia aplikacji przed uruchomieniem właściwego wykonania
        /// Moze być wykorzystany do wywietlenia komunikatu o zakonczeniu licencji.
        /// </summary>
        /// <returns>null - sukces, result - fail</returns>
        protected virtual CAppResult CheckProgramSecurity()
        {
            // The default check is the licence check, which returns null when no program security
            // is configured.
            var oResult = CheckLicence();
            return oResult;
        }

        /// <summary>
        /// Turns the security execution mode into a result: Normal and RunLimited continue, while
        /// Restricted, ShutDown and Error give an eCheckProgramSecurityFailure result marked as
        /// displayed. Any other value asserts and fails the same way.
        /// </summary>
        protected virtual CAppResult CheckProgramSecurity_HandleExecutionMode(CProgramSecurity.EExecutionMode i_eExecutionMode)
        {
            switch (i_eExecutionMode)
            {
                case CProgramSecurity.EExecutionMode.Normal:
                    {
                        //proceed
                        return null;
                    }
                
                case CProgramSecurity.EExecutionMode.RunLimited:
                    {
                        //proceed
                        return null;
                    }

                case CProgramSecurity.EExecutionMode.Restricted:
                    {
                        return new CApplicationCoreResult(
                            CApplicationCoreResult.EResultCode.eCheckProgramSecurityFailure,
                            true);
                    }

                case CProgramSecurity.EExecutionMode.ShutDown:
                    {
                        return new CApplicationCoreResult(
                            CApplicationCoreResult.EResultCode.eCheckProgramSecurityFailure,
                            true);
                    }

                case CProgramSecurity.EExecutionMode.Error:
                    {
                        return new CApplicationCoreResult(
                            CApplicationCoreResult.EResultCode.eCheckProgramSecurityFailure,
                            true);
                    }

                default:
                    {
                        CUfxAssert.Impossible(
                            "Niemożliwy warunek switch(i_eExecutionMode) z wartością({0})",
                            i_eExecutionMode.ToString());

                        return new CApplicationCoreResult(
                            CApplicationCoreResult.EResultCode.eCheckProgramSecurityFailure,
                            true);
                    }
            }
        }

        /// <summary>
        /// Start-up runs once; if it fails, the result is logged as a fatal error and returned
        /// without running cleanup.
        /// </summary>
        private CAppResult MainPrv(string[] i_sarrArgs)
        {
            //AppStart
            CAppResult oResult = ApplicationStart(i_sarrArgs);

            if (oResult != null)
            {
                m_oLog.LogFatalError(
                    "IDS_FatalError_CApplicationCore_MainPrv_ApplicationStartFailure_1",
                    oResult.p_nResultCode);

                return oResult;
            }

            //AppExec
            bool bRestart, bFirstStart = true;
            // The restart loop. Only the first pass logs "application started", and each pass
            // receives bFirstStart so hooks can tell a restart apart from the first start.
            do
            {
                //przed uruchomieniem
                oResult = BeforeApplicationStart(bFirstStart);
                if (oResult != null)
                {
                    return oResult;
                }

                if (bFirstStart)
                {
                    m_oLog.LogLow("IDS_Log_CApplicationCore_MainPrv_ApplicationStarted");
                    bFirstStart = false;
                }

                //uruchomienie
                oResult = ApplicationExecution(out bRestart);

                // A continue in a do-while still tests bRestart, which is true here, so the loop
                // runs again. For example, Main returns null with restart = true on the first
                // pass, and the second pass calls BeforeApplicationStart(false).
                if (oResult == null)
                {
                    //OK
                    if (bRestart)
                    {
                        continue; //restart
                    }
                    if (!m_bIsWebApplication)
                    {
                        m_oLog.LogLow("IDS_Log_CApplicationCore_MainPrv_ApplicationExecutionEnd");
                    }
                }
                else
                {
                    m_oLog.LogError(
                       "IDS_Error_CApplicationCore_MainPrv_ApplicationExecutionFailure_1",
                       oResult.p_nResultCode);

                    // An execution failure ends the loop; that failing result is what MainPrv
                    // returns after cleanup.
                    bRestart = false; //koniec aplikacji
                }
            } while (bRestart);

            //AppCleanup
            ApplicationCleanup();
            if (!m_bIsWebApplication)
            {
                m_oLog.LogLow("IDS_Log_CApplicationCore_MainPrv_ApplicationCleanupEnd");
            }

            return oResult;
        }

        #region Application private methods

        /// <summary>
        /// The order matters: the command line supplies the config name and test mode, and the
        /// directory and logs must be set up before configuration errors are logged. The security
        /// check needs the configured culture for its messages.
        /// </summary>
        private CAppResult ApplicationStart(string[] i_sarrArgs)
        {
            CAppResult oAppResult;

            //parse cmdline
            oAppResult = ParseCommandLinePrv(i_sarrArgs);
            if (oAppResult != null)
            {
                return oAppResult;
            }

            //init file system

            oAppResult = InitDirectoriesPrv();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            oAppResult = InitLogsPrv();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            // Logged after InitLogsPrv so that the start separator and the entry assembly details
            // go to the newly named log.
            LogApplicationInfo();

            oAppResult = BeforeConfiguration();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            //configuration
            m_oLog.LogLow("IDS_Log_CApplicationCore_ApplicationStart_ConfigurationStart");
            oAppResult = ConfigurationPrv();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            //initialization
            m_oLog.LogLow("IDS_Log_CApplicationCore_ApplicationStart_InitializationStart");
            oAppResult = InitializationPrv();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            //CheckProgramSecurity
            oAppResult = CheckProgramSecurity();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            //CommonSourceVersionCheck
            CommonSourceVersionCheck();

            //preprocessing
            m_oLog.LogLow("IDS_Log_CApplicationCore_ApplicationStart_PreProcessingStart");

            return null;
        }

        /// <summary>
        /// -help and -version take priority and end execution with success without calling Main.
        /// Any exception from the execution path becomes eApplicationExecution_Exception.
        /// o_bAppRestart is only set by the regular Main.
        /// </summary>
        private CAppResult ApplicationExecution(out bool o_bAppRestart)
        {
            o_bAppRestart = false;

            try
            {
                //-help
                if (m_oCommandLine.p_bHelp == true)
                {
                    ShowHelp();
                    return null;
                }

                //-version
                if (m_oCommandLine.p_bVersion == true)
                {
                    ShowVersion();
                    return null;
                }

                CAppResult oAppResult;
                bool bSubstituted = MainSubstitution(out oAppResult);
                if (bSubstituted)
                {
                    return oAppResult;
                }

                //REGULAR
                return Main(out o_bAppRestart);
            }
            catch (Exception oExc)
            {
                m_oLog.LogFatalError(
                    "IDS_FatalError_CApplicationCore_ApplicationExecution_Exception_1",
                    oExc.Message);

                return new CApplicationCoreResult(
                    CApplicationCoreResult.EResultCode.eApplicationExecution_Exception);
            }
        }

        /// <summary>
        /// An exception from AfterApplicationEnd is logged but not rethrown, so MainPrv still
        /// returns the execution result.
        /// </summary>
        private void ApplicationCleanup()
        {
            try
            {
                AfterApplicationEnd();
            }
            catch (Exception oExc)
            {
                m_oLog.LogFatalError(
                    "IDS_FatalError_CApplicationCore_ApplicationCleanup_Exception_1",
                    oExc.Message);
            }
        }

        /// <summary>
        /// Parse returns error text or null; any error text is shown to the user and turned into an
        /// eParseCommandLinePrv result marked as displayed.
        /// </summary>
        private CAppResult ParseCommandLinePrv(string[] i_sarrArgs)
        {
            CUfxAssert.IsNotNull(m_oCommandLine);
            CUfxAssert.IsNotNull(i_sarrArgs);

            string sError;

            sError = m_oCommandLine.Parse(i_sarrArgs);
            if (sError != null)
            {
                ShowMessage_Error(sError);
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eParseCommandLinePrv, true);
            }

            return null;
        }

        /// <summary>
        /// A failure returned by InitDirectories is shown with a generic resource message and
        /// marked as displayed. An exception is shown with its message and becomes
        /// eInitDirectoriesPrv_Exception.
        /// </summary>
        private CAppResult InitDirectoriesPrv()
        {
            try
            {
                CAppResult oAppResult = InitDirectories();

                if (oAppResult != null)
                {
                    ShowMessageFromResource_Error("IDS_Message_CApplicationCore_InitDirectoriesPrv_Failure");
                    oAppResult.p_bDisplayed = true;
                }
                return oAppResult;
            }
            catch (Exception exc)
            {
                ShowMessageFromResource_Error("IDS_Message_CApplicationCore_InitDirectoriesPrv_Exception_1", exc.Message);
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eInitDirectoriesPrv_Exception, true);
            }
        }

        /// <summary>
        /// Same pattern as InitDirectoriesPrv, applied to InitLogs.
        /// </summary>
        private CAppResult InitLogsPrv()
        {
            try
            {
                CAppResult oAppResult = InitLogs();

                if (oAppResult != null)
                {
                    ShowMessageFromResource_Error("IDS_Message_CApplicationCore_InitLogsPrv_Failure");
                    oAppResult.p_bDisplayed = true;
                }
                return oAppResult;
            }
            catch (Exception exc)
            {
                ShowMessageFromResource_Error("IDS_Message_CApplicationCore_InitLogsPrv_Exception_1", exc.Message);
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eInitLogsPrv_Exception, true);
            }
        }

        /// <summary>
        /// Three steps in order: load the XML file, check its type and version, then run the
        /// Configuration hook. The first failure shows an error and returns a result marked as
        /// displayed.
        /// </summary>
        private CAppResult ConfigurationPrv()
        {
            bool bSuccess = LoadConfiguration();
            if (!bSuccess)
            {
                ShowMessageFromResource_Error("IDS_Message_CApplicationCore_ConfigurationPrv_LoadConfigFailed");
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eConfigurationPrv_LoadConfigFailed, true);
            }

            bSuccess = CheckConfigVersion();
            if (!bSuccess)
            {
                ShowMessageFromResource_Error("IDS_Message_CApplicationCore_ConfigurationPrv_InvalidConfigVersion");
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eConfigurationPrv_InvalidConfigVersion, true);
            }
            
            CAppResult oAppResult = EnterConfiguration();
            if (oAppResult != null)
            {
                ShowMessageFromResource_Error("IDS_Message_CApplicationCore_ConfigurationPrv_ConfigurationError");
                oAppResult.p_bDisplayed = true;
                return oAppResult;
            }

            return null;
        }

        /// <summary>
        /// sConfigName is declared outside the try so the catch can log which file failed, or
        /// "null" if the exception came before the name was read.
        /// </summary>
        private bool LoadConfiguration()
        {
            string sConfigName = null;
            try
            {
                sConfigName = m_oCommandLine.p_sConfigName;
                m_oConfigSrc.LoadConfiguration(sConfigName);
                return true;
            }
            catch (Exception exc)
            {
                m_oLog.LogFatalError(
                    "IDS_FatalError_CApplicationCore_LoadConfiguration_Exception_2",
                    sConfigName != null ? sConfigName : "null", exc.Message);
                return false;
            }

        }

        /// <summary>
        /// Example: with expected type "X" and expected version null, a file of type "X" passes
        /// with any version. A file of type "Y" fails on type before the version is looked at.
        /// </summary>
        private bool CheckConfigVersion()
        {
            string sConfigType, sVersion;
            m_oConfigSrc.GetBaseInfo(out sConfigType, out sVersion);

            if (m_sExpectedConfigType != sConfigType)
            {
                m_oLog.LogError(
                    "IDS_Error_CApplicationCore_CheckConfigVersion_TypeMismatch", sConfigType, m_sExpectedConfigType);
                return false;
            }

            if (m_sExpectedConfigVersion == null)
            {
                m_oLog.LogLow("IDS_Log_CApplicationCore_CheckConfigVersion_VersionNull", sConfigType);
            }
            else if (m_sExpectedConfigVersion != sVersion)
            {
                m_oLog.LogError(
                    "IDS_Error_CApplicationCore_CheckConfigVersion_VersionMismatch", sVersion, m_sExpectedConfigVersion);
                return false;
            }

            m_oLog.LogLow("IDS_Error_CApplicationCore_CheckConfigVersion_CheckOK", sConfigType, sVersion);
            return true;
        }

        /// <summary>
        /// Exceptions from the Configuration hook are logged here; the resulting
        /// eEnterConfiguration_Exception is shown to the user and marked displayed by
        /// ConfigurationPrv.
        /// </summary>
        private CAppResult EnterConfiguration()
        {
            try
            {
                return Configuration();
            }
            catch (Exception exc)
            {
                m_oLog.LogFatalError(
                    "IDS_FatalError_CApplicationCore_EnterConfiguration_Exception_1",
                    exc.Message);

                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eEnterConfiguration_Exception);
            }
        }

        /// <summary>
        /// In test mode a failing Initialization is still logged and marked as displayed, but no
        /// error message is shown. The exception path always shows one.
        /// </summary>
        private CAppResult InitializationPrv()
        {
            try
            {
                CAppResult oAppResult = Initialization();
                if (oAppResult != null)
                {
                    m_oLog.LogError(
                        "IDS_Error_CApplicationCore_InitializationPrv_Failure_1",
                        oAppResult.p_nResultCode);

                    if (!m_oCommandLine.p_bTestMode)
                    {
                        ShowMessageFromResource_Error("IDS_Message_CApplicationCore_InitializationPrv_Failure");
                    }
                    oAppResult.p_bDisplayed = true;
                }

                return oAppResult;
            }
            catch (Exception exc)
            {
                m_oLog.LogError("IDS_Message_CApplicationCore_InitializationPrv_Exception_1", exc.Message);
                ShowMessageFromResource_Error("IDS_Message_CApplicationCore_InitializationPrv_Exception_1", exc.Message);
                return new CApplicationCoreResult(CApplicationCoreResult.EResultCode.eInitializationPrv_Exception, true);
            }
        }

        private void ShowMessageFromResource_Error(string i_sMessageId)
        {
            CUfxAssert.StringNotEmpty(i_sMessageId);

            string sMessage = m_oResource.GetResourceString(i_sMessageId);
            ShowMessage_Error(sMessage);
        }

        /// <summary>
        /// If the resource text has placeholders beyond {0} or malformed braces, String.Format
        /// throws, and the text is shown unformatted.
        /// </summary>
        private void ShowMessageFromResource_Error(string i_sMessageId, object i_oParam)
        {
            CUfxAssert.StringNotEmpty(i_sMessageId);

            string sMessage = m_oResource.GetResourceString(i_sMessageId);
            try
            {
                string sMessageFormatted = String.Format(sMessage, i_oParam);
                ShowMessage_Error(sMessageFormatted);
            }
            catch
            {
                ShowMessage_Error(sMessage);
            }
        }

        /// <summary>
        /// Info counterpart of the parameterised error lookup, with the same fallback to the
        /// unformatted text.
        /// </summary>
        private void ShowMessageFromResource_Info(string i_sMessageId, object i_oParam)
        {
            CUfxAssert.StringNotEmpty(i_sMessageId);

            string sMessage = m_oResource.GetResourceString(i_sMessageId);
            try
            {
                string sMessageFormatted = String.Format(sMessage, i_oParam);
                ShowMessage_Info(sMessageFormatted);
            }
            catch
            {
                ShowMessage_Info(sMessage);
            }
        }

        #endregion //application methods

        #region Console applications private methods

        private void ShowHelp()
        {
            string sHelpText = m_oCommandLine.Help();
            ShowMessage_Info(sHelpText);
        }

        /// <summary>
        /// Writes the version details to the log and shows the assembly full name to the user.
        /// </summary>
        private void ShowVersion()
        {
            CVersionHandler oVersionHandler = new CVersionHandler();
            oVersionHandler.LogVersion();
            ShowMessage_Info(oVersionHandler.p_sAssembly_FullName);
        }

        /// <summary>
        /// A licence counts as a developer licence only when program security exists and its
        /// "DeveloperVersion" parameter equals 1.
        /// </summary>
        private void CommonSourceVersionCheck()
        {
            bool bIsDeveloperLicence = false;
            if (m_oProgramSecurity != null)
            {
                var nDeveloperVersion = m_oProgramSecurity.GetParamValue_Int("DeveloperVersion");
                if(nDeveloperVersion == 1)
                {
                    bIsDeveloperLicence = true;
                }
            }

            CommonSourceVersionCheckInternal(bIsDeveloperLicence);
        }

        /// <summary>
        /// Decision table: a release build with a normal licence does nothing, and a release build
        /// with a developer licence warns about the licence. A non-release build always warns,
        /// using the COMMONSRC_LICENCE or COMMONSRC variant depending on the licence.
        /// </summary>
        private void CommonSourceVersionCheckInternal(bool i_bIsDeveloperLicence)
        {
            string sLogMsgId;
            string sInfoMsgId;

            bool bIsReleaseVersion = CCommonSourceVersionStatus.p_bIsReleaseVersion;
            if (bIsReleaseVersion)
            {
                if (i_bIsDeveloperLicence)
                {
                    sLogMsgId = "IDS_Warning_CApplicationCore_CommonSourceVersionCheck_BETA_WARNING_LICENCE";
                    sInfoMsgId = "IDS_MESSAGE_COMMON_SOURCE_BETA_WARNING_LICENCE";
                }
                else
                {
                    //OK, Release Version, normal licence
                    return;
                }
            }
            else
            {
                if (i_bIsDeveloperLicence)
                {
                    sLogMsgId = "IDS_Warning_CApplicationCore_CommonSourceVersionCheck_BETA_WARNING_COMMONSRC_LICENCE";
                    sInfoMsgId = "IDS_MESSAGE_COMMON_SOURCE_BETA_WARNING_COMMONSRC_LICENCE";
                }
                else
                {
                    sLogMsgId = "IDS_Warning_CApplicationCore_CommonSourceVersionCheck_BETA_WARNING_COMMONSRC";
                    sInfoMsgId = "IDS_MESSAGE_COMMON_SOURCE_BETA_WARNING_COMMONSRC";
                }
            }

            // The warning is always logged, even when showing the notice is switched off.
            m_oLog.LogWarning(sLogMsgId);

            if (!ShouldShowCommonSourceVersionCheckMessage())
            {
                return;
            }

            // The notice text is read through a separately constructed resource manager over the
            // same resource base name and assembly.
            var oRM = new CResourceManagerEx(
                "Telviro.Common.AppFramework.Applications.Applications",
                Assembly.GetExecutingAssembly(),
                ENoMessageAction.eException);

            var sMsg = oRM.GetResourceString(sInfoMsgId);
            ShowMessage_Info(sMsg);
        }

        /// <summary>
        /// Both the class-level switch and the command-line switch must be true for the notice to
        /// appear.
        /// </summary>
        private bool ShouldShowCommonSourceVersionCheckMessage()
        {
            if (!m_bCommonSourceVersionCheck_ShowMessage)
            {
                return false;
            }

            if(!m_oCommandLine.p_bCommonSourceVersionCheck_ShowMessage)
            {
                return false;
            }

            return true;
        }

        #endregion //console application methods

        #region License Security

        /// <summary>
        /// With no program security this returns null. Otherwise the licence is verified first, and
        /// any failing result is returned before the expiry warning is considered.
        /// </summary>
        private CAppResult CheckLicence()
        {
            if (m_oProgramSecurity == null)
            {
                return null;
            }

            CAppResult oAppResult = CheckProgramSecurity_Internal();
            if (oAppResult != null)
            {
                return oAppResult;
            }

            CUfxDateTime oExpirationDate = m_oProgramSecurity.p_oExpirationDate;
            CProgramSecurity.EDemoFlag eDemo = m_oProgramSecurity.p_eDemoFlag;
            // The expiry warning only applies to non-release demo flags that have an expiration
            // date, and it never fails the check.
            if ((oExpirationDate != null) && (eDemo != CProgramSecurity.EDemoFlag.Release))
            {
                System.DateTime oToday = System.DateTime.Today;
                System.DateTime oThreshold = oExpirationDate.m_tmDateTime.Subtract(new System.TimeSpan(7, 0, 0, 0, 0));

                // The threshold is seven days before expiry. For example, with expiry on the 20th
                // the threshold is the 13th, so the info message appears from the 13th on,
                // including after the date has passed.
                if (oThreshold <= oToday)
                {
                    string sExpirationDate = oExpirationDate.m_tmDateTime.ToString("dd-MM-yyyy");
                    ShowMessageFromResource_Info("IDS_MESSAGE_CApplicationCore_CheckProgramSecurity_ExpireationDateWarning_1", sExpirationDate);
                }
            }

            return null;
        }

        /// <summary>
        /// The verification outcome only decides what is logged or shown; whether start-up
        /// continues is decided afterwards by the execution mode.
        /// </summary>
        private CAppResult CheckProgramSecurity_Internal()
        {
            if (m_oProgramSecurity == null)
            {
                return null;
            }

            string sErrorMsg;
            CProgramSecurity.ESecurityResult eSecurityResult =
                m_oProgramSecurity.VerifyProgramLicence(out sErrorMsg);
            
            if (eSecurityResult == CProgramSecurity.ESecurityResult.Success_Ok)
            {
                m_oLog.LogLow(
                    "IDS_Log_CApplicationCore_CheckProgramSecurity_SecuritySuccess_4",
                    m_oProgramSecurity.p_sLicenceNumber,
                    m_oProgramSecurity.p_sClient,
                    m_oProgramSecurity.p_sExpirationDateString,
                    (int)m_oProgramSecurity.p_eDemoFlag);
            }
            else if (eSecurityResult == CProgramSecurity.ESecurityResult.Success_Partial_NotComplete)
            {
                m_oLog.LogLow(
                    "IDS_Log_CApplicationCore_CheckProgramSecurity_SecuritySuccess_RunLimited_4",
                    m_oProgramSecurity.p_sLicenceNumber,
                    m_oProgramSecurity.p_sClient,
                    m_oProgramSecurity.p_sExpirationDateString,
                    (int)m_oProgramSecurity.p_eDemoFlag);
            }
            else
            {
                CUfxAssert.StringNotEmpty(sErrorMsg);

                // A missing registration file is treated more mildly than other failures: it is
                // logged as a warning and shown as info, not as an error.
                if (eSecurityResult == CProgramSecurity.ESecurityResult.Fail_NoRegFile)
                {
                    m_oLog.LogWarning("IDS_Warning_CApplicationCore_CheckProgramSecurity_Security_NoRegFile");
                    ShowMessage_Info(sErrorMsg);
                }
                else
                {
                    m_oLog.LogError(
                        "IDS_Error_CApplicationCore_CheckProgramSecurity_Security_Error_1",
                        sErrorMsg);
                    ShowMessage_Error(sErrorMsg);
                }
            }

            // The mode is read after verification and passed to the virtual handler, so subclasses
            // can change which modes stop the application.
            var eExecutionMode = m_oProgramSecurity.p_eExecutionMode;
            CAppResult oAppResult = CheckProgramSecurity_HandleExecutionMode(eExecutionMode);

            return oAppResult;
        }

        #endregion //License Security

        private void LogApplicationInfo()
        {
            // The entry assembly can be null, and then empty name and location strings are logged.
            var oAssembly = Assembly.GetEntryAssembly();
            
            string sFullName = "";
            string sLocation = "";

            if(oAssembly != null)
            {
                sFullName = oAssembly.FullName;
                sLocation = oAssembly.Location;
            }

            m_oLog.LogLow("IDS_Low_CApplicationCore_LogApplicationInfo_ApplicationStartSeparator");
            m_oLog.LogLow("IDS_Low_CApplicationCore_LogApplicationInfo_ApplicationInfo_2", sFullName, sLocation);
        }
    }

    #endregion //class CApplicationCore

    #region CConsoleAppCore

    /// <summary>
    /// Base for console applications
    /// </summary>
    public abstract class CConsoleApplicationBase : CApplicationCore
    {
        /// <summary>
        /// Console applications are never web applications, so this constructor passes false and
        /// the end-of-run log entries are written.
        /// </summary>
        protected CConsoleApplicationBase 
            (string i_sApplicationName, CApplicationCoreConfig.CConfigDefault i_oDefaultConfig,
            CMessageChannel i_oMessageChannel,
            string i_sConfigType, string i_sConfigVersion,
            CProgramSecurityData i_oProgSecurityData) : 
                base (i_sApplicationName, i_oDefaultConfig, i_oMessageChannel, i_sConfigType, i_sConfigVersion, i_oProgSecurityData, false)
        {

        }

        /// <summary>
        /// Lets a derived class choose the web flag itself; all other arguments go straight to
        /// CApplicationCore.
        /// </summary>
        protected CConsoleApplicationBase
            (string i_sApplicationName, CApplicationCoreConfig.CConfigDefault i_oDefaultConfig,
            CMessageChannel i_oMessageChannel,
            string i_sConfigType, string i_sConfigVersion,
            CProgramSecurityData i_oProgSecurityData, bool i_bIsWebApplication) :
            base(i_sApplicationName, i_oDefaultConfig, i_oMessageChannel, i_sConfigType, i_sConfigVersion, i_oProgSecurityData, i_bIsWebApplication)
        {

        }
    }

    #endregion
}
