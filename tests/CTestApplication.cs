/*
 * Test scaffolding for the console application framework: a test builds a CTestApplication through
 * CTestEntryPoint, whose factory lambda creates the application, lets the test set its fields, and
 * returns it to the entry point's Run. The application's overridden steps append names to
 * m_sarrCalls and return results taken from delegates, so a test can check the order of lifecycle
 * calls and the exit code. CApplicationTestBase moves into a fresh temporary folder and captures
 * the console on construction. Its Dispose puts back the console, current folder, UI culture and
 * several framework statics, then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.Utils;
using Telviro.Common.Components.Messages;
using Telviro.Common.Components.ProgramSecurity;
using Xunit;

// The framework keeps static state (asserts, log defaults, culture, the current folder).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telviro.Common.AppFramework.Applications.Tests
{
	/// <summary>
	/// A result with any code, as an application makes one.
	/// </summary>
	public class CTestResult : CAppResult
	{
		public CTestResult(int i_nResultCode, bool i_bDisplayed = false) : base(i_nResultCode, i_bDisplayed)
		{
		}
	}

	/// <summary>
	/// Application whose steps record their calls and take their results from the test.
	/// </summary>
	public class CTestApplication : CConsoleApplicationBase
	{
		/// <summary>
		/// Step names in call order; a bool concatenates as "True" or "False", giving entries such
		/// as "Before(True)".
		/// </summary>
		public readonly List<string> m_sarrCalls = new List<string>();
		public string m_sWorkingFolder = "";
		public Func<CAppResult> m_oInitialization;
		public Func<CAppResult> m_oMain;
		/// <summary>
		/// Restarts still to request; with 2, the first two Main calls ask for a restart and the
		/// third does not.
		/// </summary>
		public int m_nRestarts;
		public bool m_bSubstitute;
		public bool m_bBetaMessage = true;
		/// <summary>
		/// Null keeps the base security check; a value routes the check through the handler for
		/// that mode.
		/// </summary>
		public CProgramSecurity.EExecutionMode? m_eExecutionMode;
		public string m_sUICulture;

		public CTestApplication(CMessageChannel i_oMessageChannel, string i_sConfigVersion, CProgramSecurityData i_oSecurityData, CCommandLineCore i_oCommandLine)
			: base("Test", new CApplicationCoreConfig.CConfigDefault("Low", false, 0, 0, false, 0), i_oMessageChannel, "Test", i_sConfigVersion, i_oSecurityData)
		{
			Ctor_InitCommandLine(i_oCommandLine);
		}

		protected override string GetWorkingFolder()
		{
			return m_sWorkingFolder;
		}

		protected override CAppResult Initialization()
		{
			// Copied into the base property on every initialization, so a test can turn the
			// message off before the run.
			p_bCommonSourceVersionCheck_ShowMessage = m_bBetaMessage;
			return m_oInitialization == null ? null : m_oInitialization();
		}

		protected override CAppResult CheckProgramSecurity()
		{
			return m_eExecutionMode == null ? base.CheckProgramSecurity() : CheckProgramSecurity_HandleExecutionMode(m_eExecutionMode.Value);
		}

		protected override CAppResult BeforeApplicationStart(bool i_bFirstStart)
		{
			m_sarrCalls.Add("Before(" + i_bFirstStart + ")");
			return null;
		}

		protected override bool MainSubstitution(out CAppResult o_oResult)
		{
			// Returns the same flag it tests, so a false return always comes with a null result.
			o_oResult = m_bSubstitute ? RunMain("Substitution") : null;
			return m_bSubstitute;
		}

		protected override CAppResult Main(out bool o_bAppRestart)
		{
			// Post-decrement: with 1, this compares 1 > 0 (restart) and leaves 0; the next call
			// compares 0 and stops.
			o_bAppRestart = m_nRestarts-- > 0;
			return RunMain("Main");
		}

		protected override void AfterApplicationEnd()
		{
			m_sarrCalls.Add("After");
		}

		private CAppResult RunMain(string i_sCall)
		{
			m_sarrCalls.Add(i_sCall);
			// Records the UI culture in force while main runs, so tests can see which culture the
			// framework applied.
			m_sUICulture = CultureInfo.CurrentUICulture.Name;
			return m_oMain == null ? null : m_oMain();
		}
	}

	public class CTestEntryPoint : CConsoleEntryPoint
	{
		private readonly Func<CMessageChannel, CApplicationCore> m_oCreateApplication;

		public CTestEntryPoint(Func<CMessageChannel, CApplicationCore> i_oCreateApplication)
		{
			m_oCreateApplication = i_oCreateApplication;
		}

		public int RunArgs(params string[] i_sarrArgs)
		{
			return Run(i_sarrArgs);
		}

		protected override CApplicationCore CreateApplication(CMessageChannel i_oMessageChannel)
		{
			return m_oCreateApplication(i_oMessageChannel);
		}
	}

	/// <summary>
	/// Each test runs in its own temporary folder, with the console captured and the framework's
	/// static state put back afterwards.
	/// </summary>
	public abstract class CApplicationTestBase : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own new subdirectory with the prefix appfw, removed
		/// recursively in Dispose.
		/// </summary>
		protected readonly string m_sDir = Directory.CreateTempSubdirectory("appfw").FullName;
		protected readonly StringWriter m_oOut = new StringWriter();
		protected readonly StringWriter m_oError = new StringWriter();
		protected string m_sExpectedVersion = "1.0";
		protected CProgramSecurityData m_oSecurityData;
		protected CCommandLineCore m_oCommandLine = new CCommandLineCore();
		protected CTestApplication m_oApplication;
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the values from before
		/// the redirection.
		/// </summary>
		private readonly string m_sOldDir = Directory.GetCurrentDirectory();
		private readonly TextWriter m_oOldOut = Console.Out;
		private readonly TextWriter m_oOldError = Console.Error;
		private readonly CultureInfo m_oOldCulture = CultureInfo.CurrentUICulture;

		protected CApplicationTestBase()
		{
			Directory.SetCurrentDirectory(m_sDir);
			Console.SetOut(m_oOut);
			Console.SetError(m_oError);
		}

		public void Dispose()
		{
			Console.SetOut(m_oOldOut);
			Console.SetError(m_oOldError);
			Directory.SetCurrentDirectory(m_sOldDir);
			CultureInfo.CurrentUICulture = m_oOldCulture;
			// These statics go back to fixed values rather than saved ones.
			CResourceManagerEx.p_oCurrentUICulture = null;
			CTraceWriter.p_nDefaultFileSizeLimit = 0;
			CUfxAssert.p_bShowMessage = true;
			// Runs after the current directory has moved away, since a folder in use as current
			// directory may not be deletable.
			Directory.Delete(m_sDir, true);
		}

		protected void WriteConfig(string i_sMain = "", string i_sVersion = "1.0", string i_sFile = "Config.xml")
		{
			// WriteConfig("x") writes <Config Type="Test" Version="1.0"><Main>x</Main></Config>;
			// the values are inserted without escaping.
			File.WriteAllText(Path.Combine(m_sDir, i_sFile), "<Config Type=\"Test\" Version=\"" + i_sVersion + "\"><Main>" + i_sMain + "</Main></Config>");
		}

		protected int Run(Action<CTestApplication> i_oSetUp, params string[] i_sarrArgs)
		{
			return new CTestEntryPoint(oChannel =>
			{
				// Created inside the factory so m_oApplication is the instance the run used;
				// set-up runs before the framework touches it.
				m_oApplication = new CTestApplication(oChannel, m_sExpectedVersion, m_oSecurityData, m_oCommandLine);
				i_oSetUp?.Invoke(m_oApplication);
				return m_oApplication;
			}).RunArgs(i_sarrArgs);
		}

		protected string ReadLog(string i_sName = "Test")
		{
			// For the default name this reads Log/Test.log under the test folder.
			return File.ReadAllText(Path.Combine(m_sDir, "Log", i_sName + ".log"));
		}
	}
}
