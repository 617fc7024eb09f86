// Stand-in for the maker's library Telviro.Common.Base.Utils, which can't be had: resources,
// the XML configuration reader, the application log and the command line parser, with only the
// members that the framework calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Xml;
using Telviro.Interfaces.Common.Base.CoreUtils;
using Telviro.Interfaces.Common.Base.Utils;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.Messages;

namespace Telviro.Common.Base.Utils
{
	/// <summary>
	/// What GetResourceString does with an id that isn't there.
	/// </summary>
	public enum ENoMessageAction
	{
		eException					,
		eNoMessageAction_NoResName	,
		DopiszLogikaNieLadujeZasobu	,
	}

	public class CResourceManagerEx
	{
		#region Fields
		private readonly ResourceManager m_oResourceManager;
		private readonly ENoMessageAction m_eNoMessageAction;
		#endregion Fields

		#region Constructors
		public CResourceManagerEx(string i_sBaseName, Assembly i_oAssembly, ENoMessageAction i_eNoMessageAction) :
			this(new ResourceManager(i_sBaseName, i_oAssembly), i_eNoMessageAction)
		{
		}

		public CResourceManagerEx(ResourceManager i_oResourceManager, ENoMessageAction i_eNoMessageAction)
		{
			CUfxAssert.IsNotNull(i_oResourceManager);
			m_oResourceManager=i_oResourceManager;
			m_eNoMessageAction=i_eNoMessageAction;
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// Culture of the texts; null: the thread's UI culture.
		/// </summary>
		public static CultureInfo p_oCurrentUICulture { get; set; }
		#endregion Properties

		#region Methods
		public string GetResourceString(string i_sId)
		{
			string sText=m_oResourceManager.GetString(i_sId, p_oCurrentUICulture ?? CultureInfo.CurrentUICulture);
			if(sText != null)
			{
				return sText;
			}
			if(m_eNoMessageAction == ENoMessageAction.eException)
			{
				throw new MissingManifestResourceException(String.Format("Resource {0} not found", i_sId));
			}
			return i_sId;
		}
		#endregion Methods
	}

	/// <summary>
	/// An XML configuration file, or one node of it.
	/// </summary>
	public class CXMLConfigEx
	{
		#region Fields
		private XmlNode m_oNode;
		#endregion Fields

		#region Constructors
		public CXMLConfigEx()
		{
		}

		private CXMLConfigEx(XmlNode i_oNode)
		{
			m_oNode=i_oNode;
		}
		#endregion Constructors

		#region Methods
		public void LoadConfiguration(string i_sFileName)
		{
			XmlDocument oDocument=new XmlDocument();
			oDocument.Load(i_sFileName);
			m_oNode=oDocument;
		}

		/// <summary>
		/// The Type and Version attributes of the root element Config; null where absent.
		/// </summary>
		public void GetBaseInfo(out string o_sType, out string o_sVersion)
		{
			XmlElement oRoot=m_oNode.SelectSingleNode("/Config") as XmlElement;
			o_sType=oRoot?.GetAttributeNode("Type")?.Value;
			o_sVersion=oRoot?.GetAttributeNode("Version")?.Value;
		}

		public CXMLConfigEx GetChildNode(string i_sXPath)
		{
			XmlNode oNode=m_oNode.SelectSingleNode(i_sXPath);
			if(oNode == null)
			{
				throw new XmlException(String.Format("Node {0} not found", i_sXPath));
			}
			return new CXMLConfigEx(oNode);
		}

		public void AssertNodeName(string i_sName)
		{
			CUfxAssert.Assert(m_oNode.Name == i_sName, "Node {0} expected, {1} found", i_sName, m_oNode.Name);
		}

		public string GetString_Optional(string i_sXPath, string i_sDefault)
		{
			XmlNode oNode=m_oNode.SelectSingleNode(i_sXPath);
			return oNode == null ? i_sDefault : oNode.InnerText;
		}

		public int GetInt_Optional(string i_sXPath, int i_nDefault)
		{
			string sValue=GetString_Optional(i_sXPath, null);
			return sValue == null ? i_nDefault : Int32.Parse(sValue, CultureInfo.InvariantCulture);
		}

		public bool GetYesNo_Optional(string i_sXPath, bool i_bDefault)
		{
			string sValue=GetString_Optional(i_sXPath, null);
			switch(sValue?.Trim())
			{
				case null: return i_bDefault;
				case "Yes": return true;
				case "No": return false;
				default:
					throw new FormatException(String.Format("{0}: Yes or No expected, {1} found", i_sXPath, sValue));
			}
		}
		#endregion Methods
	}

	/// <summary>
	/// Looks the entries up in the resources, formats them and hands them to the log core.
	/// </summary>
	public class CApplicationLog : IApplicationLog
	{
		#region Fields
		private readonly CResourceManagerEx m_oResource;
		private readonly IApplicationLogCore m_oLogCore;
		private readonly string m_sSource;
		private readonly string m_sModule;
		#endregion Fields

		#region Constructors
		public CApplicationLog(ResourceManager i_oResourceManager, IApplicationLogCore i_oLogCore, string i_sSource, string i_sModule)
		{
			CUfxAssert.IsNotNull(i_oLogCore);
			m_oResource=new CResourceManagerEx(i_oResourceManager, ENoMessageAction.eNoMessageAction_NoResName);
			m_oLogCore=i_oLogCore;
			m_sSource=i_sSource;
			m_sModule=i_sModule;
		}
		#endregion Constructors

		#region Methods
		public void LogLow(string i_sId, params object[] i_oarrArgs)
		{
			Log(EAppLog_MessageLevel.eLow, i_sId, i_oarrArgs);
		}

		public void LogWarning(string i_sId, params object[] i_oarrArgs)
		{
			Log(EAppLog_MessageLevel.eMedium, i_sId, i_oarrArgs);
		}

		public void LogError(string i_sId, params object[] i_oarrArgs)
		{
			Log(EAppLog_MessageLevel.eHigh, i_sId, i_oarrArgs);
		}

		public void LogFatalError(string i_sId, params object[] i_oarrArgs)
		{
			Log(EAppLog_MessageLevel.eHigh, i_sId, i_oarrArgs);
		}

		private void Log(EAppLog_MessageLevel i_eLevel, string i_sId, object[] i_oarrArgs)
		{
			string sText=m_oResource.GetResourceString(i_sId);
			if(i_oarrArgs.Length > 0)
			{
				sText=String.Format(sText, i_oarrArgs);
			}
			m_oLogCore.LogMessage(i_eLevel, m_sSource, m_sModule, sText);
		}
		#endregion Methods
	}

	/// <summary>
	/// The application log file &lt;log folder&gt;/&lt;name&gt;.log; an empty name is
	/// CTraceWriter's default name when it writes.
	/// </summary>
	public class CApplicationLogCore : CTraceCore, IApplicationLogCore
	{
		#region Statics
		private static readonly CMessageField[] def_oMessageFieldsArray={ new CMessageField(EMessageFieldType.eCurrentDate) };
		#endregion Statics

		#region Constructors
		public CApplicationLogCore(string i_sLogName, bool i_bAppend) :
			base(null, null, i_sLogName, null, null, 0, def_oMessageFieldsArray, i_bAppend, 0)
		{
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// Entries below this level are dropped.
		/// </summary>
		public EAppLog_MessageLevel p_eMessageLevel { get; set; }
		public int p_nBufferSize
		{
			get{ return m_nBufferSize;}
			set{ m_nBufferSize=value;}
		}
		public int p_nFileSizeLimit
		{
			get{ return m_nFileSizeLimit;}
			set{ m_nFileSizeLimit=value;}
		}
		public bool p_bEconoMode
		{
			get{ return m_bEconoMode;}
			set{ m_bEconoMode=value;}
		}
		#endregion Properties

		#region IApplicationLogCore implementation
		public void LogMessage(EAppLog_MessageLevel i_eLevel, string i_sSource, string i_sModule, string i_sMessage)
		{
			if(i_eLevel < p_eMessageLevel)
			{
				return;
			}
			Trace(String.Format("{0} {1}/{2}: {3}", i_eLevel.ToString().Substring(1), i_sSource, i_sModule, i_sMessage));
		}
		#endregion IApplicationLogCore implementation
	}

	/// <summary>
	/// Arguments -name (a flag) and -name=value (the value may be empty).
	/// </summary>
	public class CCommandParser
	{
		#region Types
		public class CArgument
		{
			private readonly string m_sName;
			private readonly string m_sValue;

			public CArgument(string i_sName, string i_sValue)
			{
				m_sName=i_sName;
				m_sValue=i_sValue;
			}

			public string p_sName{ get{ return m_sName;}}
			public string p_sValue{ get{ return m_sValue;}}

			public bool IsValue()
			{
				return m_sValue != null;
			}

			public bool IsEmpty()
			{
				return m_sValue == null;
			}
		}
		#endregion Types

		#region Fields
		private readonly List<CArgument> m_oarrArguments=new List<CArgument>();
		#endregion Fields

		#region Methods
		/// <summary>
		/// False on an argument without the leading '-' or with an empty name;
		/// io_nInvalidArgument is then its position, counted from 1.
		/// </summary>
		public bool Parse(string[] i_sarrArgs, ref int io_nInvalidArgument)
		{
			for(int nIndex=0; nIndex < i_sarrArgs.Length; nIndex++)
			{
				string sArg=i_sarrArgs[nIndex];
				string sName=sArg.StartsWith("-") ? sArg.Substring(1).Split('=')[0] : "";
				if(sName.Length == 0)
				{
					io_nInvalidArgument=nIndex+1;
					return false;
				}
				int nEquals=sArg.IndexOf('=');
				m_oarrArguments.Add(new CArgument(sName, nEquals < 0 ? null : sArg.Substring(nEquals+1)));
			}
			return true;
		}

		public CArgument[] GetAllArguments()
		{
			return m_oarrArguments.ToArray();
		}
		#endregion Methods
	}
}
