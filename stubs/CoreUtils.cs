// Stand-in for the maker's library Telviro.Common.Base.CoreUtils, which can't be had: asserts,
// the disposable base, trace log files and the exception log, with only the members that the
// framework calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Telviro.Common.Base.CoreUtils
{
	/// <summary>
	/// A failed check throws when p_bShowMessage is off; otherwise it writes its text to standard
	/// error (the console's assert dialog) and goes on.
	/// </summary>
	public static class CUfxAssert
	{
		#region Properties
		public static bool p_bShowMessage { get; set; } = true;
		#endregion Properties

		#region Methods
		public static void Assert(bool i_bCondition, string i_sFormat, params object[] i_oarrArgs)
		{
			if(i_bCondition)
			{
				return;
			}

			string sMessage=i_oarrArgs.Length > 0 ? String.Format(i_sFormat, i_oarrArgs) : i_sFormat;
			if(!p_bShowMessage)
			{
				throw new InvalidOperationException("Assert: "+sMessage);
			}
			Console.Error.WriteLine("Assert: "+sMessage);
		}

		public static void IsNotNull(object i_oObject)
		{
			Assert(i_oObject != null, "IsNotNull");
		}

		public static void IsNotNull(object i_oObject, string i_sMessage)
		{
			Assert(i_oObject != null, i_sMessage);
		}

		public static void StringNotEmpty(string i_sText)
		{
			Assert(!String.IsNullOrEmpty(i_sText), "StringNotEmpty");
		}

		public static void IsNotNegative(int i_nValue)
		{
			Assert(i_nValue >= 0, "IsNotNegative({0})", i_nValue);
		}

		public static void Impossible(string i_sFormat, params object[] i_oarrArgs)
		{
			Assert(false, i_sFormat, i_oarrArgs);
		}
		#endregion Methods
	}

	public abstract class CDisposableCore : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool i_bDisposing)
		{
		}
	}

	/// <summary>
	/// Defaults of the trace logs, and the logs that still hold entries.
	/// </summary>
	public static class CTraceWriter
	{
		#region Fields
		private static string m_sDefaultLogDir="Log";
		private static string m_sDefaultLogName=Assembly.GetEntryAssembly()?.GetName().Name ?? "Application";
		private static Encoding m_oDefaultEncoding=Encoding.UTF8;
		private static readonly HashSet<CTraceCore> m_oOpenLogs=new HashSet<CTraceCore>();
		#endregion Fields

		#region Properties
		/// <summary>
		/// In bytes; 0: no limit.
		/// </summary>
		public static int p_nDefaultFileSizeLimit { get; set; }
		internal static string p_sDefaultLogDir{ get{ return m_sDefaultLogDir;}}
		internal static string p_sDefaultLogName{ get{ return m_sDefaultLogName;}}
		internal static Encoding p_oDefaultEncoding{ get{ return m_oDefaultEncoding;}}
		#endregion Properties

		#region Methods
		public static void ChangeDefaultLogDir(string i_sLogDir)
		{
			m_sDefaultLogDir=i_sLogDir;
		}

		public static void ChangeDefaultLogName(string i_sLogName)
		{
			m_sDefaultLogName=i_sLogName;
		}

		public static void SetDefaultEncoding(Encoding i_oEncoding)
		{
			m_oDefaultEncoding=i_oEncoding;
		}

		/// <summary>
		/// Writes out what the open logs still hold.
		/// </summary>
		public static void DisposeAllLogs()
		{
			CTraceCore[] oarrLogs;
			lock(m_oOpenLogs)
			{
				oarrLogs=new CTraceCore[m_oOpenLogs.Count];
				m_oOpenLogs.CopyTo(oarrLogs);
				m_oOpenLogs.Clear();
			}
			foreach(CTraceCore oLog in oarrLogs)
			{
				oLog.Flush();
			}
		}

		internal static void Register(CTraceCore i_oLog)
		{
			lock(m_oOpenLogs)
			{
				m_oOpenLogs.Add(i_oLog);
			}
		}
		#endregion Methods
	}

	/// <summary>
	/// A trace log file: [dir/][prefix_]name.ext. A null directory, extension or encoding, an empty
	/// name and a size limit of 0 take CTraceWriter's defaults.
	/// </summary>
	public abstract class CTraceCore
	{
		#region Types
		public enum EMessageFieldType
		{
			eCurrentDate	,
		}

		/// <summary>
		/// A column written before each line's text; eCurrentDate is the only type.
		/// </summary>
		public class CMessageField
		{
			public CMessageField(EMessageFieldType i_eFieldType)
			{
			}

			internal string GetText()
			{
				return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
			}
		}
		#endregion Types

		#region Fields
		private readonly string m_sLogDir;
		private readonly string m_sPrefix;
		private readonly string m_sLogName;
		private readonly string m_sExtension;
		private readonly Encoding m_oEncoding;
		private readonly CMessageField[] m_oarrFields;
		private readonly List<string> m_sarrBuffer=new List<string>();
		private bool m_bAppend;
		/// <summary>
		/// Past this many bytes the file starts anew and the last one is kept as .old; 0: no limit.
		/// </summary>
		protected int m_nFileSizeLimit;
		/// <summary>
		/// Entries held before they are written; 0: written at once.
		/// </summary>
		protected int m_nBufferSize;
		/// <summary>
		/// Writes the lines without their fields.
		/// </summary>
		protected bool m_bEconoMode;
		#endregion Fields

		#region Constructors
		protected CTraceCore(string i_sLogDir, string i_sPrefix, string i_sLogName, string i_sExtension, Encoding i_oEncoding,
			int i_nFileSizeLimit, CMessageField[] i_oarrFields, bool i_bAppend, int i_nBufferSize)
		{
			m_sLogDir=i_sLogDir;
			m_sPrefix=i_sPrefix;
			m_sLogName=i_sLogName;
			m_sExtension=i_sExtension;
			m_oEncoding=i_oEncoding;
			m_nFileSizeLimit=i_nFileSizeLimit != 0 ? i_nFileSizeLimit : CTraceWriter.p_nDefaultFileSizeLimit;
			m_oarrFields=i_oarrFields ?? new CMessageField[0];
			m_bAppend=i_bAppend;
			m_nBufferSize=i_nBufferSize;
		}
		#endregion Constructors

		#region Methods
		/// <summary>
		/// Appends one line.
		/// </summary>
		protected void Trace(string i_sMessage)
		{
			StringBuilder sbLine=new StringBuilder();
			if(!m_bEconoMode)
			{
				foreach(CMessageField oField in m_oarrFields)
				{
					sbLine.Append(oField.GetText()).Append(' ');
				}
			}
			sbLine.Append(i_sMessage);

			lock(m_sarrBuffer)
			{
				m_sarrBuffer.Add(sbLine.ToString());
				if(m_sarrBuffer.Count > m_nBufferSize)
				{
					Flush();
				}
				else
				{
					CTraceWriter.Register(this);
				}
			}
		}

		internal void Flush()
		{
			lock(m_sarrBuffer)
			{
				if(m_sarrBuffer.Count == 0)
				{
					return;
				}

				string sName=String.IsNullOrEmpty(m_sLogName) ? CTraceWriter.p_sDefaultLogName : m_sLogName;
				if(!String.IsNullOrEmpty(m_sPrefix))
				{
					sName=m_sPrefix+"_"+sName;
				}
				string sPath=Path.Combine(m_sLogDir ?? CTraceWriter.p_sDefaultLogDir, sName+(m_sExtension ?? ".log"));
				Encoding oEncoding=m_oEncoding ?? CTraceWriter.p_oDefaultEncoding;
				string sText=String.Join(Environment.NewLine, m_sarrBuffer)+Environment.NewLine;

				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sPath)));
				if(m_bAppend && m_nFileSizeLimit > 0 && File.Exists(sPath)
					&& new FileInfo(sPath).Length+oEncoding.GetByteCount(sText) > m_nFileSizeLimit)
				{
					File.Move(sPath, sPath+".old", true);
				}
				using(StreamWriter oWriter=new StreamWriter(sPath, m_bAppend, oEncoding))
				{
					oWriter.Write(sText);
				}
				m_bAppend=true;
				m_sarrBuffer.Clear();
			}
		}
		#endregion Methods
	}

	/// <summary>
	/// Appends exceptions to EXC_&lt;name&gt;.log in the log folder.
	/// </summary>
	public static class CExceptionSink
	{
		#region Properties
		/// <summary>
		/// Null: CTraceWriter's default encoding.
		/// </summary>
		public static Encoding p_oEncoding { get; set; }
		#endregion Properties

		#region Methods
		public static void LogException(Exception i_oException)
		{
			new CExceptionLog().LogException(i_oException);
		}
		#endregion Methods

		private class CExceptionLog : CTraceCore
		{
			private static readonly CMessageField[] def_oMessageFieldsArray={ new CMessageField(EMessageFieldType.eCurrentDate) };

			public CExceptionLog() :
				base(null, "EXC", "", null, p_oEncoding, 0, def_oMessageFieldsArray, true, 0)
			{
			}

			public void LogException(Exception i_oException)
			{
				Trace(i_oException.ToString());
			}
		}
	}
}
