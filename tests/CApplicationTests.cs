/*
 * xUnit tests that run the application framework end to end. Each test writes a configuration with
 * WriteConfig and calls Run with an optional callback that sets the test application's behaviour,
 * plus any command-line arguments. It then checks the exit code, the text on standard output and
 * standard error, the log files and the recorded order of lifecycle calls. Together the tests pin
 * the code for each failure: -1 for creation, -2, -7, -8 and -9 for the configuration, -3 for a
 * thrown Main, -4 for the command line, -5 for the working folder and -11 for the licence.
 */
using System;
using System.IO;
using System.Reflection;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.Messages;
using Telviro.Common.Components.ProgramSecurity;
using Xunit;

namespace Telviro.Common.AppFramework.Applications.Tests
{
	public class CApplicationTests : CApplicationTestBase
	{
		#region Run
		[Fact]
		public void Run_GoodConfig_RunsMainAndReturnsZero()
		{
			WriteConfig();
			// A clean run returns 0. It calls Before with True first and After last, with Main in
			// between, and writes nothing to standard error.
			Assert.Equal(0, Run(null));
			Assert.Equal(new[] { "Before(True)", "Main", "After" }, m_oApplication.m_sarrCalls);
			Assert.Equal("", m_oError.ToString());
		}

		[Theory]
		[InlineData(-5, false, -5, true)]
		[InlineData(-5, true, -5, false)]
		[InlineData(3, false, 3, false)]
		public void Run_MainResult_GivesItsCodeAndShowsAFailureOnce(int i_nResultCode, bool i_bDisplayed, int i_nExitCode, bool i_bShown)
		{
			WriteConfig();
			// In the rows, -5 with false gives exit -5 and the text once, and -5 with true gives
			// exit -5 and no text. A positive 3 is returned as the exit code without any such
			// text.
			Assert.Equal(i_nExitCode, Run(oApp => oApp.m_oMain = () => new CTestResult(i_nResultCode, i_bDisplayed)));
			// Splitting on the text gives one more piece than there are matches, so Length - 1
			// counts them: "a X b" splits into two pieces, which is one match.
			int nShown = m_oError.ToString().Split("ended with error code " + i_nResultCode).Length - 1;
			Assert.Equal(i_bShown ? 1 : 0, nShown);
		}

		[Fact]
		public void Run_CreateApplicationThrows_ReturnsMinusOneWithFatalMessage()
		{
			// Even with no application created, the run returns -1, puts a fatal message with the
			// caption Test on standard error and writes the exception text to Log/EXC_Test.log
			// under the test folder.
			int nExitCode = new CTestEntryPoint(oChannel => throw new InvalidOperationException("no application")).RunArgs();
			Assert.Equal(-1, nExitCode);
			Assert.Contains("Test: The application ended with an unexpected error", m_oError.ToString());
			Assert.Contains("no application", File.ReadAllText(Path.Combine(m_sDir, "Log", "EXC_Test.log")));
		}

		[Fact]
		public void Run_MainThrows_EndsWithExecutionExceptionCode()
		{
			WriteConfig();
			// A Main that throws maps to -3 and is reported like a failed result. The exception
			// message reaches the application log, and After still runs.
			Assert.Equal(-3, Run(oApp => oApp.m_oMain = () => throw new InvalidOperationException("boom")));
			Assert.Contains("ended with error code -3", m_oError.ToString());
			Assert.Contains("Exception during the application's execution: boom", ReadLog());
			Assert.Contains("After", m_oApplication.m_sarrCalls);
		}

		[Fact]
		public void ApplicationObject_NotRemembered_FailsItsAssert()
		{
			CTestEntryPoint oEntryPoint = new CTestEntryPoint(null);
			// With p_bShowMessage off, a failed assert throws instead of printing, so reading
			// p_oApplication on an entry point that never ran can be seen to fail.
			CUfxAssert.p_bShowMessage = false;
			Assert.ThrowsAny<Exception>(() => oEntryPoint.p_oApplication);
		}
		#endregion

		#region Command line
		[Fact]
		public void CommandLine_Config_PicksTheFile()
		{
			WriteConfig(i_sFile: "Other.xml");
			// The capitalised -CONFIG is accepted, so option names are matched regardless of case.
			// The dump then lists it as Config(Other.xml).
			Assert.Equal(0, Run(null, "-CONFIG=Other.xml"));
			Assert.Equal("Config(Other.xml), ", m_oCommandLine.ArgumentsDump());
		}

		[Theory]
		[InlineData("-nosuch", "Test: Unknown argument")]
		[InlineData("nodash", "Syntax error in argument 1")]
		[InlineData("-help=x", "-help takes no value")]
		[InlineData("-betamsgoff", "-betamsgoff needs a value")]
		[InlineData("-config", "-config needs a value")]
		[InlineData("-config=", "The configuration file name is empty")]
		[InlineData(null, "The command line is empty")]
		public void CommandLine_Mistake_ShowsItsMessageAndEndsWithMinusFour(string i_sArg, string i_sMessage)
		{
			WriteConfig();
			// Each row gets a fresh CCommandLineCore(false). Under it, even an empty command line
			// ends with -4 and "The command line is empty".
			m_oCommandLine = new CCommandLineCore(false);
			Assert.Equal(-4, Run(null, i_sArg == null ? new string[0] : new[] { i_sArg }));
			Assert.Contains(i_sMessage, m_oError.ToString());
			// m_sUICulture stays null, so a command-line mistake stops the run before the
			// application records any UI culture.
			Assert.Null(m_oApplication.m_sUICulture);
		}
		#endregion

		#region Help and version
		[Fact]
		public void Help_ShowsTheHelpAndSkipsMain()
		{
			WriteConfig();
			// -? prints the help, which includes -config=FILE, on standard output. It returns 0
			// and never reaches Main.
			Assert.Equal(0, Run(null, "-?"));
			Assert.Contains("-config=FILE", m_oOut.ToString());
			Assert.DoesNotContain("Main", m_oApplication.m_sarrCalls);
		}

		[Fact]
		public void Version_WritesTheVersionLogAndShowsTheFullName()
		{
			WriteConfig();
			// -version prints the entry assembly's full name and writes a VER_Test log. That log
			// names the checked assembly and lists its dependencies with OK in front; the " +" in
			// the patterns allows any run of spaces between the columns.
			Assert.Equal(0, Run(null, "-version"));
			Assert.Contains(Assembly.GetEntryAssembly().FullName, m_oOut.ToString());
			string sLog = ReadLog("VER_Test");
			Assert.Matches("Checked assembly +: " + Assembly.GetEntryAssembly().GetName().Name, sLog);
			Assert.Contains("Dependent assemblies", sLog);
			Assert.Matches("OK +System\\.Runtime +Version=", sLog);
		}

		[Theory]
		[InlineData(CVersionHandler.EVersionDetailLevel.eLow)]
		[InlineData(CVersionHandler.EVersionDetailLevel.eMedium)]
		[InlineData(CVersionHandler.EVersionDetailLevel.eHigh)]
		public void VersionHandler_DetailLevel_ChoosesTheVersionInfo(CVersionHandler.EVersionDetailLevel i_eLevel)
		{
			Assembly oAssembly = typeof(CVersionHandler).Assembly;
			// The array is indexed by the level's integer value, so the test needs eLow, eMedium
			// and eHigh to be 0, 1 and 2. They expect the short name, the full name, and the full
			// name followed by the quoted file location.
			string[] sarrExpected = { oAssembly.GetName().Name, oAssembly.FullName, oAssembly.FullName + ", \"" + oAssembly.Location + "\"" };
			CVersionHandler oHandler = new CVersionHandler(oAssembly, i_eLevel, CVersionHandler.EVersionLogLevel.eLogAll);
			Assert.Equal(sarrExpected[(int)i_eLevel], oHandler.p_sVersionInfo);
		}
		#endregion

		#region Configuration and application log
		[Fact]
		public void Configuration_MainSettings_ReachTheLogsAssertsAndCulture()
		{
			// Sizes in the configuration are megabytes. AppLog's FileSizeLimit '3' becomes 3 *
			// 1024 * 1024 = 3145728 bytes, and Logs' '4' becomes the 4194304-byte default for
			// other logs. The lowercase 'medium' is still read as eMedium.
			WriteConfig("<DebugMsgBreakOnAssert>Yes</DebugMsgBreakOnAssert>"
				+ "<AppLog MessageLevel='medium' BufferSize='2' FileSizeLimit='3' LogEconoMode='Yes'/>"
				+ "<Logs FileSizeLimit='4'/><LangOption Encoding='utf-8' CultureInfo='pl-PL'/>");
			Assert.Equal(0, Run(null));
			Assert.Equal(EAppLog_MessageLevel.eMedium, m_oApplication.p_oAppLogCore.p_eMessageLevel);
			Assert.Equal(2, m_oApplication.p_oAppLogCore.p_nBufferSize);
			Assert.Equal(3 * 1024 * 1024, m_oApplication.p_oAppLogCore.p_nFileSizeLimit);
			Assert.True(m_oApplication.p_oAppLogCore.p_bEconoMode);
			Assert.Equal(4 * 1024 * 1024, CTraceWriter.p_nDefaultFileSizeLimit);
			// DebugMsgBreakOnAssert Yes shows up as p_bShowMessage true, under which a failed
			// assert prints and does not throw.
			Assert.True(CUfxAssert.p_bShowMessage);
			Assert.Equal("pl-PL", m_oApplication.m_sUICulture);
		}

		[Theory]
		[InlineData(null, "1.0", -7, "cannot be loaded")]
		[InlineData("", "2.0", -8, "wrong type or version")]
		[InlineData("<AppLog MessageLevel='Wrong'/>", "1.0", -2, "The configuration is invalid")]
		[InlineData("<AppLog BufferSize='-1'/>", "1.0", -2, "The configuration is invalid")]
		[InlineData("<Logs FileSizeLimit='ten'/>", "1.0", -9, "The configuration is invalid")]
		public void Configuration_Fault_EndsWithItsCodeAndMessage(string i_sMain, string i_sVersion, int i_nExitCode, string i_sMessage)
		{
			// A null row writes no file, so loading the configuration itself fails.
			if (i_sMain != null)
			{
				WriteConfig(i_sMain, i_sVersion);
			}
			// The rows give: no file -7, a version other than 1.0 -8, an unknown level name or a
			// negative buffer size -2, and a size that is not a number -9. None of these reaches a
			// lifecycle call or prints "ended with error code".
			Assert.Equal(i_nExitCode, Run(null));
			Assert.Contains(i_sMessage, m_oError.ToString());
			Assert.DoesNotContain("ended with error code", m_oError.ToString());
			Assert.Empty(m_oApplication.m_sarrCalls);
		}

		[Fact]
		public void Configuration_WrongType_IsRefusedEvenWithoutAVersionCheck()
		{
			File.WriteAllText(Path.Combine(m_sDir, "Config.xml"), "<Config Type='Other' Version='9'><Main/></Config>");
			// With no expected version, the first run is still refused with -8 for the type. The
			// second run, with version 9 and the right type, passes with 0.
			m_sExpectedVersion = null;
			Assert.Equal(-8, Run(null));
			Assert.Contains("Configuration type Other does not match the expected type Test", ReadLog());

			WriteConfig(i_sVersion: "9");
			m_oCommandLine = new CCommandLineCore();
			Assert.Equal(0, Run(null));
		}

		[Fact]
		public void ApplicationLog_EntriesFromResources_AreFilteredByLevel()
		{
			WriteConfig("<AppLog MessageLevel='High' BufferSize='50'/>");
			// BufferSize 50 holds entries in memory, yet the file read after the run holds them,
			// so they were written out by the end.
			Assert.Equal(-5, Run(oApp => oApp.m_oMain = () => new CTestResult(-5)));
			string sLog = ReadLog();
			Assert.Contains("Configuration type Test, version 1.0 accepted", sLog);
			// The line is in the format of CApplicationLogCore.LogMessage: eHigh loses its first
			// letter to give High, followed by source App and module Core. "Application started"
			// is below High and is dropped, but the accepted-configuration line is still present.
			Assert.Contains("High App/Core: Application execution failed with result code -5", sLog);
			Assert.DoesNotContain("Application started", sLog);
		}
		#endregion

		#region Life cycle
		[Fact]
		public void LifeCycle_RestartRequest_RunsMainAgain()
		{
			WriteConfig();
			// With one restart asked for, Before runs again with False and Main runs a second
			// time. After comes only once, at the very end.
			Assert.Equal(0, Run(oApp => oApp.m_nRestarts = 1));
			Assert.Equal(new[] { "Before(True)", "Main", "Before(False)", "Main", "After" }, m_oApplication.m_sarrCalls);
		}

		[Fact]
		public void LifeCycle_MainSubstitution_ReplacesMain()
		{
			WriteConfig();
			// With substitution on, Substitution runs in place of Main and its 7 becomes the exit
			// code. The restart request set here brings no second pass.
			Assert.Equal(7, Run(oApp => { oApp.m_bSubstitute = true; oApp.m_nRestarts = 1; oApp.m_oMain = () => new CTestResult(7); }));
			Assert.Equal(new[] { "Before(True)", "Substitution", "After" }, m_oApplication.m_sarrCalls);
		}

		[Theory]
		[InlineData(true, false, -10, "Initialization failed: boom")]
		[InlineData(false, false, -20, "Initialization failed; see the application log.")]
		[InlineData(false, true, -20, null)]
		public void LifeCycle_FailingInitialization_StopsTheStart(bool i_bThrow, bool i_bTestMode, int i_nExitCode, string i_sMessage)
		{
			WriteConfig();
			m_oCommandLine.p_bTestMode = i_bTestMode;
			// A thrown initialisation gives -10 and shows the exception text. A failed result of
			// -20 points to the application log, or prints nothing in test mode. In no row does
			// any lifecycle call happen.
			Assert.Equal(i_nExitCode, Run(oApp => oApp.m_oInitialization = () => i_bThrow ? throw new InvalidOperationException("boom") : new CTestResult(-20)));
			// The "Test: " caption is stripped and the output trimmed, so the whole error output
			// must equal the message, or be empty where the row has null.
			Assert.Equal(i_sMessage ?? "", m_oError.ToString().Trim().Replace("Test: ", ""));
			Assert.Empty(m_oApplication.m_sarrCalls);
		}

		[Fact]
		public void LifeCycle_MissingWorkingFolder_EndsWithMinusFive()
		{
			// No configuration is written, yet the code is -5 rather than the -7 for a missing
			// file, so the working folder is tried before the configuration is loaded.
			Assert.Equal(-5, Run(oApp => oApp.m_sWorkingFolder = Path.Combine(m_sDir, "none")));
			Assert.Contains("Cannot set the working folder:", m_oError.ToString());
		}
		#endregion

		#region Licence and beta warning
		[Theory]
		[InlineData(false, "licence file lic/Mine.sec not found")]
		[InlineData(true, "registration file lic/MyReg.sec not found")]
		public void Licence_StandInRefusal_StopsWithMinusEleven(bool i_bLicenceFile, string i_sMessage)
		{
			// The Licence attributes are trimmed, and .sec is added to a name that lacks it: ' lic
			// ' and ' Mine ' give lic/Mine.sec, while MyReg.sec stays as it is.
			WriteConfig("<Licence Path=' lic ' LicenceFile=' Mine ' RegFile='MyReg.sec'/>");
			Directory.CreateDirectory(Path.Combine(m_sDir, "lic"));
			if (i_bLicenceFile)
			{
				File.WriteAllText(Path.Combine(m_sDir, "lic", "Mine.sec"), "");
			}
			// With security data given, the licence check runs and refuses in both rows, each
			// ending with -11 before any lifecycle call. A missing licence file is reported on
			// standard error, a missing registration file on standard output.
			m_oSecurityData = new CProgramSecurityData("Test");
			Assert.Equal(-11, Run(null));
			Assert.Contains(i_sMessage, (i_bLicenceFile ? m_oOut : m_oError).ToString());
			Assert.DoesNotContain("ended with error code", m_oError.ToString());
			Assert.Empty(m_oApplication.m_sarrCalls);
		}

		[Theory]
		[InlineData(CProgramSecurity.EExecutionMode.Normal, 0)]
		[InlineData(CProgramSecurity.EExecutionMode.RunLimited, 0)]
		[InlineData(CProgramSecurity.EExecutionMode.ShutDown, -11)]
		public void Licence_ExecutionMode_DecidesTheStart(CProgramSecurity.EExecutionMode i_eMode, int i_nExitCode)
		{
			WriteConfig();
			// Normal and RunLimited run Main and return 0. ShutDown stops with -11, and Main never
			// runs.
			Assert.Equal(i_nExitCode, Run(oApp => oApp.m_eExecutionMode = i_eMode));
			Assert.Equal(i_nExitCode == 0, m_oApplication.m_sarrCalls.Contains("Main"));
		}

		[Theory]
		[InlineData(null, true, true)]
		[InlineData("today", true, false)]
		[InlineData(null, false, false)]
		[InlineData("20000101", true, true)]
		public void BetaWarning_ShownInADebugBuildUnlessSwitchedOff(string i_sBetaMsgOff, bool i_bApplicationSwitch, bool i_bShown)
		{
			WriteConfig();
			// "today" becomes the current date as yyyyMMdd. A -betamsgoff with today's date hides
			// the warning, an old date such as 20000101 does not, and turning off the
			// application's own switch hides it too.
			string sDate = i_sBetaMsgOff == "today" ? DateTime.Now.ToString("yyyyMMdd") : i_sBetaMsgOff;
			Assert.Equal(0, Run(oApp => oApp.m_bBetaMessage = i_bApplicationSwitch, sDate == null ? new string[0] : new[] { "-betamsgoff=" + sDate }));
			bool bDebug = !CCommonSourceVersionStatus.p_bIsReleaseVersion;
			Assert.Equal(i_bShown && bDebug, m_oOut.ToString().Contains("beta build"));
			// The warning only shows on output when the assembly is not a Release build. The beta
			// line in the log appears in every non-Release run, whatever the switches.
			Assert.Equal(bDebug, ReadLog().Contains("Beta build of the base libraries"));
		}
		#endregion
	}
}
