// Stand-in for the maker's licence check, Telviro.Common.Components.ProgramSecurity, which can't
// be had. It reads no key and always refuses: no licence file is an error, no registration file
// leaves the program restricted, and files that it finds are a licence that it cannot verify.
using System;
using System.IO;
using System.Reflection;
using Telviro.Common.Base.BasicTypes;
using Telviro.Common.Base.CoreUtils;

namespace Telviro.Common.Components.ProgramSecurity
{
	/// <summary>
	/// Handed in by a program to switch the licence check on.
	/// </summary>
	public class CProgramSecurityData
	{
		private readonly string m_sProgramName;

		public CProgramSecurityData(string i_sProgramName)
		{
			CUfxAssert.StringNotEmpty(i_sProgramName);
			m_sProgramName=i_sProgramName;
		}

		public string p_sProgramName{ get{ return m_sProgramName;}}
	}

	public class CProgramSecurity
	{
		#region Types
		public enum ESecurityResult
		{
			Success_Ok					,
			Success_Partial_NotComplete	,
			Fail_NoRegFile				,
			Fail_NoLicenceFile			,
			Fail_LicenceNotVerified		,
		}

		public enum EExecutionMode
		{
			Normal		,
			RunLimited	,
			Restricted	,
			ShutDown	,
			Error		,
		}

		public enum EDemoFlag
		{
			Demo	,
			Release	,
		}
		#endregion Types

		#region Fields
		private readonly CProgramSecurityData m_oData;
		private string m_sLicenceFile="Licence.sec";
		private string m_sRegFile="Reg.sec";
		private string m_sPath=".";
		private EExecutionMode m_eExecutionMode=EExecutionMode.Error;
		#endregion Fields

		public CProgramSecurity(CProgramSecurityData i_oData)
		{
			CUfxAssert.IsNotNull(i_oData);
			m_oData=i_oData;
		}

		#region Properties
		public EExecutionMode p_eExecutionMode{ get{ return m_eExecutionMode;}}
		/// <summary>
		/// No licence was read, so there is no licence data.
		/// </summary>
		public EDemoFlag p_eDemoFlag{ get{ return EDemoFlag.Demo;}}
		public CUfxDateTime p_oExpirationDate{ get{ return null;}}
		public string p_sLicenceNumber{ get{ return null;}}
		public string p_sClient{ get{ return null;}}
		public string p_sExpirationDateString{ get{ return null;}}
		#endregion Properties

		#region Methods
		public void ChangeDiskParams(string i_sLicenceFile, string i_sRegFile, string i_sPath)
		{
			m_sLicenceFile=i_sLicenceFile;
			m_sRegFile=i_sRegFile;
			m_sPath=i_sPath;
		}

		public ESecurityResult VerifyProgramLicence(out string o_sErrorMsg)
		{
			string sLicenceFile=Path.Combine(m_sPath, m_sLicenceFile);
			string sRegFile=Path.Combine(m_sPath, m_sRegFile);
			if(!File.Exists(sLicenceFile))
			{
				o_sErrorMsg=String.Format("{0}: licence file {1} not found", m_oData.p_sProgramName, sLicenceFile);
				m_eExecutionMode=EExecutionMode.Error;
				return ESecurityResult.Fail_NoLicenceFile;
			}
			if(!File.Exists(sRegFile))
			{
				o_sErrorMsg=String.Format("{0}: registration file {1} not found", m_oData.p_sProgramName, sRegFile);
				m_eExecutionMode=EExecutionMode.Restricted;
				return ESecurityResult.Fail_NoRegFile;
			}
			o_sErrorMsg=String.Format("{0}: the licence in {1} cannot be verified", m_oData.p_sProgramName, sLicenceFile);
			m_eExecutionMode=EExecutionMode.ShutDown;
			return ESecurityResult.Fail_LicenceNotVerified;
		}

		/// <summary>
		/// No licence was read, so no parameter has a value: 0.
		/// </summary>
		public int GetParamValue_Int(string i_sName)
		{
			return 0;
		}
		#endregion Methods
	}

	public static class CCommonSourceVersionStatus
	{
		/// <summary>
		/// True only when this assembly was built in the Release configuration.
		/// </summary>
		public static bool p_bIsReleaseVersion
		{
			get{ return typeof(CCommonSourceVersionStatus).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration == "Release";}
		}
	}
}
