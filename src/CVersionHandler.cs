/*
 * Writes a version report for an assembly, by default the entry assembly, and for every assembly
 * reachable through its references to a trace log with the prefix "VER". LogVersion first writes a
 * header with the date and the checked assembly, then walks the reference graph recursively. Each
 * dependency gets its own CVersionHandler, or null if it cannot be loaded. The results are
 * filtered by the log level, turned into "status,name" lines, sorted and aligned into columns.
 * Detail level decides whether a name appears as the short name, the full name, or the full name
 * with its location.
 */
namespace Telviro.Common.AppFramework.Applications
{
	using System;
	using System.Reflection;
	using System.Text;
	using Telviro.Interfaces.Common.Base.Utils;
	using Telviro.Interfaces.Common.Base.CoreUtils;
	using Telviro.Common.Base.CoreUtils;
	using Telviro.Common.Base.Utils;
    using System.Resources;
	using System.Collections;
	
	
	public class CVersionHandler
	{
		#region Types
		public enum EVersionDetailLevel
		{
			/// <summary><list type="bullet">
			/// <item><description>CVersionHandler.ShortName</description></item>
			/// </list></summary>
			eLow	,
			/// <summary><list type="bullet">
			/// <item><description>CVersionHandler.FullName</description></item>
			/// </list></summary>
			eMedium	,
			/// <summary><list type="bullet">
			/// <item><description>FullName+Location</description></item>
			/// </list></summary>
			eHigh	,
		}
		public enum EVersionLogLevel
		{
			eLogSuccess	,
			eLogFailure	,
			eLogAll		,
		}
		#endregion Types

		#region Constructors
		
		/// <summary>
		/// By default the entry assembly is checked with full detail, and both loaded and failed
		/// references are logged.
		/// </summary>
		public CVersionHandler() :
			this( Assembly.GetEntryAssembly(), EVersionDetailLevel.eHigh, EVersionLogLevel.eLogAll)
		{
		}

		public CVersionHandler( Assembly i_oAssemblyToCheck) :
			this( i_oAssemblyToCheck, EVersionDetailLevel.eHigh, EVersionLogLevel.eLogAll)
		{
		}

		public CVersionHandler( Assembly i_oAssemblyToCheck, EVersionDetailLevel i_eVersionDetailLevel, EVersionLogLevel i_eVersionLogLevel)
		{
			CUfxAssert.IsNotNull( i_oAssemblyToCheck);

			m_oAssemblyToCheck=i_oAssemblyToCheck;
			m_eVersionDetailLevel=i_eVersionDetailLevel;;
			m_eVersionLogLevel=i_eVersionLogLevel;
			
			// Header and status texts come from the
			// "Telviro.Common.AppFramework.Applications.Applications" resources of the assembly
			// holding this code, not from the assembly being checked.
			ResourceManager oResource = new ResourceManager("Telviro.Common.AppFramework.Applications.Applications", Assembly.GetExecutingAssembly());
			m_oResource = new CResourceManagerEx(oResource, ENoMessageAction.eNoMessageAction_NoResName);
		}

		#endregion Constructors

		#region Properties
		public string p_sAssembly_ShortName
		{
			get
			{
				CUfxAssert.IsNotNull( m_oAssemblyToCheck);
			
				return m_oAssemblyToCheck.GetName().Name;
			}
		}

		public string p_sAssembly_FullName
		{
			get
			{
				CUfxAssert.IsNotNull( m_oAssemblyToCheck);
			
				return m_oAssemblyToCheck.FullName;
			}
		}

		public string p_sAssembly_Location
		{
			get
			{
				CUfxAssert.IsNotNull( m_oAssemblyToCheck);

				return m_oAssemblyToCheck.Location;
			}
		}

		public string p_sVersionInfo
		{
			get
			{
				switch(m_eVersionDetailLevel)
				{
					case EVersionDetailLevel.eLow:
						return p_sAssembly_ShortName;
					case EVersionDetailLevel.eMedium:
						return p_sAssembly_FullName;
					case EVersionDetailLevel.eHigh:
						// For eHigh the result looks like the assembly full name followed by a
						// comma, a space and the quoted file location.
						string sOut=string.Format( "{0}, \"{1}\"",
							p_sAssembly_FullName,
							p_sAssembly_Location
							);
						return sOut;
					default:
						CUfxAssert.Impossible( "Niemożliwy warunek switch(m_eVersionDetailLevel) z wartością({0})", m_eVersionDetailLevel.ToString());
						return "???";
				}
			}
		}
		#endregion Properties

		#region Methods
		public void LogVersion()
		{
			System.Text.StringBuilder sbLog=new System.Text.StringBuilder();
			
			AddLogHeader(sbLog);
			
			//zapisz od razu nagłówek, aby informacja płynęła strumieniem w razie wystąpieniu krytycznego błędu w działającym programie 
			CVersionHandler.CVersionLog oVersionLog=new CVersionHandler.CVersionLog();
			oVersionLog.LogMessage( sbLog.ToString());

			// The dependency walk runs only after the header has been traced, so the header is
			// already in the log even if the walk fails.
			ArrayList alHlp=GetDependentAssembliesInfo(m_oAssemblyToCheck);
			foreach( string sInfo in alHlp)
			{
				oVersionLog.LogMessage( sInfo); 
			}
		}
		
		/// <summary>
		/// Depth-first walk that fills io_htAssemblies with one entry per referenced short name: a
		/// CVersionHandler that shares this instance's detail and log levels, or null when
		/// Assembly.Load throws.
		/// </summary>
		private void GetDependentAssemblies(Assembly i_oAssembly, IDictionary io_htAssemblies)
		{
			CUfxAssert.IsNotNull( i_oAssembly);
			CUfxAssert.IsNotNull( io_htAssemblies);

			//wyciąga informacje o współpracujących assemblies
			AssemblyName[] oNeightbours = i_oAssembly.GetReferencedAssemblies();
			foreach (AssemblyName oNeighbour in oNeightbours)
			{
				//przygotuj klucz, jest to krótka nazwa assembly sama, bez wersji, locale i kluczy 
				string sKey = oNeighbour.Name;

				// Checking the short name before loading means each assembly is loaded once, even
				// when it is referenced from several places.
				if (!io_htAssemblies.Contains(sKey))
				{
					//załaduj assembly, znając jego nazwę i wersję(chyba tylko nazwę...).
					try
					{
						//za pomocą Assembly.LoadWithPartialName nie da się załadować Microsoft.JScript.dll(standardowa biblioteka .NET, uważaj!)
						Assembly oDependentAssembly = Assembly.Load( oNeighbour);
				
						//zapisanie informacji w słowniku
						CVersionHandler oCheckVersion=new CVersionHandler( oDependentAssembly, m_eVersionDetailLevel, m_eVersionLogLevel);
						// The entry is added before recursing, so an assembly that references back
						// to one already being visited finds its key and stops the recursion.
						io_htAssemblies.Add( sKey, oCheckVersion);

						//sprawdź zależności dla załadowanego assembly
                        GetDependentAssemblies(oDependentAssembly, io_htAssemblies);
					}
                    catch
					{
						//nie da się załadować assembly, wykryto zależność, jednak sprawdzenie wersji assmbly nie udało się
						io_htAssemblies.Add(sKey, null);
					}
				}
			}
		}

		private ArrayList GetDependentAssembliesInfo(System. Reflection.Assembly i_oAssemblyToCheck)
		{
			CUfxAssert.IsNotNull( i_oAssemblyToCheck);

			// Hashtable enumeration order is not defined, which is why the lines are sorted before
			// formatting.
			System.Collections.Hashtable htCheckedAssemblies=new System.Collections.Hashtable();
			GetDependentAssemblies(i_oAssemblyToCheck, htCheckedAssemblies);
			// teraz w htCheckedAssemblies trzymane są informacje o wszystkich załadowanych assembly

			// wybierz z htCheckedAssemblies informacje o wersjach zgodnie z ustawieniem m_eVersionLogLevel
			bool bLogSuccess=false;
			bool bLogFailure=false;
			// eLogSuccess keeps only loaded assemblies, eLogFailure only those that failed to
			// load, and eLogAll keeps both.
			switch(m_eVersionLogLevel)
			{
				case EVersionLogLevel.eLogSuccess:{ bLogSuccess=true; break;}
				case EVersionLogLevel.eLogFailure:{ bLogFailure=true; break;}
				case EVersionLogLevel.eLogAll:{ bLogSuccess=true; bLogFailure=true; break;}
				default:
					CUfxAssert.Impossible( "Niemożliwy warunek switch(m_eVersionLogLevel) z wartością({0})", m_eVersionLogLevel.ToString());
					break;
			}
			
			
			//Success
			string sStatus_Success=m_oResource.GetResourceString("IDS_Message_CApplicationCore_VersionHandler_Status_Success");
			
			//Failure
			string sStatus_Failure=m_oResource.GetResourceString("IDS_Message_CApplicationCore_VersionHandler_Status_Failure");
			
			ArrayList alOut=new ArrayList( htCheckedAssemblies.Count);		// w alOut zostanie zapisany wynik tej funkcji - lista 
																			// kolejnych linijek zawierających opis informacji o kolejnych 
																			// zaleznościach

			foreach (DictionaryEntry de in htCheckedAssemblies)
			{
				string sAssemblyShortName=(string)de.Key;
				CVersionHandler oValue=de.Value as CVersionHandler;
				string sAssemblyName="";
				string sAssemblyStatus="";
				bool bStore=false;

				// A null value means the load failed, so only the short name key is available to
				// report.
				if (oValue != null) 
				{	//sukces
					if(bLogSuccess)
					{
						sAssemblyName=oValue.p_sVersionInfo;
						sAssemblyStatus=sStatus_Success;
						bStore=true;
					}
				} 
				else 
				{ //niepowodzenie
					if(bLogFailure)
					{
						sAssemblyName=sAssemblyShortName;
						sAssemblyStatus=sStatus_Failure;
						bStore=true;
					}
				}

				if(bStore)
				{
					// The status leads the line. In eMedium and eHigh the full name has its own
					// commas, so its version, culture and key parts also become aligned columns.
					string sLineInfo=string.Format( "{0},{1}", sAssemblyStatus, sAssemblyName);
					alOut.Add(sLineInfo);
				}
			}
			// Sorting groups the lines by status text first and then by name.
			alOut.Sort();
			
			return FormatSimilarSeparatedTextLines(alOut, ",", 2);
		}
		
		/// <summary>
		/// Aligns delimited lines in two passes: first the widest cell of each column is found,
		/// then every cell is padded to that width and followed by i_nTabSizeBetweenColumns spaces,
		/// the last cell included. With "a,bbb" and "cc,d" and a gap of 2, the widths are 2 and 3,
		/// giving "a   bbb  " and "cc  d    ".
		/// </summary>
		private static ArrayList FormatSimilarSeparatedTextLines( ArrayList i_alTextLines, string i_sSeparators, int i_nTabSizeBetweenColumns)
		{
			CUfxAssert.IsNotNull( i_alTextLines);
			CUfxAssert.IsNotNegative( i_nTabSizeBetweenColumns);
			
			ArrayList alIndexForColumnSize=new ArrayList();
			
			char[] ca_Separetors=i_sSeparators.ToCharArray();
			//policz najdłuższe nazwy komórek w każdej kolumnie
			foreach( object oHlp in i_alTextLines)
			{
				string sHlp=(string)oHlp;
				string[] saHlpSeparated=sHlp.Split( ca_Separetors);
				// Lines can have different numbers of fields, so the width list grows to match the
				// longest line, and new columns start at width 0.
				while( saHlpSeparated.Length > alIndexForColumnSize.Count)
				{
					alIndexForColumnSize.Add( 0);
				}
				for( int nIndex=0; nIndex < saHlpSeparated.Length; nIndex++)
				{
					int nHlpStringLen=saHlpSeparated[nIndex].Length;
					if( nHlpStringLen > (int)alIndexForColumnSize[nIndex])
					{
						alIndexForColumnSize[nIndex]=nHlpStringLen;
					}
				}
			}
			
			//skonstruuj ciąg spacji o długości 'nTabSize'
			System.Text.StringBuilder sbTabOut=new System.Text.StringBuilder( i_nTabSizeBetweenColumns); 
			// Builds the gap between columns as i_nTabSizeBetweenColumns spaces; a value of 0
			// gives no gap.
			for(int nIndex=0; nIndex < i_nTabSizeBetweenColumns; nIndex++)
			{
				sbTabOut.AppendFormat(" ");
			}
			string sTabOut=sbTabOut.ToString();
			
			//dopasuj rozmiar każdej komórki do najdłuższej z danej kolumny(pojedyncze i_sSeparators na końcu leniej
			ArrayList alFormatedLines=new ArrayList( i_alTextLines.Count);
			foreach( object oHlp in i_alTextLines)
			{
				string sHlp=(string)oHlp;
				string[] saHlpSeparated=sHlp.Split( ca_Separetors);
				System.Text.StringBuilder sbHlp=new StringBuilder();
				for( int nIndex=0; nIndex < saHlpSeparated.Length; nIndex++)
				{
					int nSpace=(int)alIndexForColumnSize[nIndex];
					string sText=saHlpSeparated[nIndex];
					sbHlp.AppendFormat( "{0}{1}", sText.PadRight( nSpace), sTabOut);
				}
				alFormatedLines.Add( sbHlp.ToString());
			}
			return alFormatedLines;
		}

		private void AddLogHeader( StringBuilder io_sbLog)
		{
			ArrayList alHeaderInfo=new ArrayList(10);
			string sHeaderInfo;

			//log date
			sHeaderInfo=string.Format( "{0}|: {1}", m_oResource.GetResourceString("IDS_Message_CApplicationCore_VersionHandler_Header_LogDate"),	DateTime.Now);
			alHeaderInfo.Add( sHeaderInfo);

			//checked assembly
			sHeaderInfo=string.Format( "{0}|: {1}", m_oResource.GetResourceString("IDS_Message_CApplicationCore_VersionHandler_Header_CheckedAssembly"),	p_sVersionInfo);
			alHeaderInfo.Add( sHeaderInfo);

			//dependent assemblies
			sHeaderInfo=string.Format( "{0}|:", m_oResource.GetResourceString("IDS_Message_CApplicationCore_VersionHandler_Header_DependentAssemblies"));
			alHeaderInfo.Add( sHeaderInfo);

			//formatowanie
			ArrayList alFormatedInfo = FormatSimilarSeparatedTextLines( alHeaderInfo, "|", 1);

			//zapisanie do stringbuildera
			for (int nIndex=0; nIndex < alFormatedInfo.Count; nIndex++)
			{
				string sHlp=(string)alFormatedInfo[nIndex];
				io_sbLog.Append( sHlp);
				// A CRLF line end is added to every header line, so the header is traced as one
				// multi-line message.
				io_sbLog.Append( "\r\n");
			}
		}
		#endregion Methods

		#region CVersionLogger
		/// <summary>
		/// Trace log used only for version reports, with the fixed prefix "VER".
		/// </summary>
		internal class CVersionLog: CTraceCore
		{
			#region Consts
			private const string def_sVersionLogPrefix="VER";
			#endregion Consts

			#region Statics
			private static readonly CTraceCore.CMessageField[] def_oMessageFieldsArray;

			static CVersionLog()
			{
				//inicjalizacja informacji o staonym formacie komunikatów
				def_oMessageFieldsArray=new CTraceCore.CMessageField[1];
				//informacja o atomatycznie dodawanym znaczniku daty
				def_oMessageFieldsArray[0] = new CTraceCore.CMessageField(CTraceCore.EMessageFieldType.eCurrentDate);
			}
			#endregion Statics
			public CVersionLog():
			base( null, def_sVersionLogPrefix, "", null, null, 0, def_oMessageFieldsArray, false, 0)
			{
			}

			public void LogMessage( string i_sMessage)
			{
				CUfxAssert.IsNotNull( i_sMessage);
				
				// Failures from Trace are passed to CExceptionSink instead of being thrown, so
				// LogVersion goes on with the remaining lines.
				try
				{
					Trace( i_sMessage);
				}
				catch( Exception oExc)
				{
					CExceptionSink.LogException( oExc);
				}
			}
		}
		#endregion CVersionLogger

		#region Fields
		/// <summary>
		/// Every constructor chains to the three-argument one, which assigns all these fields, so
		/// the initializers on the level fields are always replaced.
		/// </summary>
		readonly Assembly m_oAssemblyToCheck;
		readonly CResourceManagerEx m_oResource;
		readonly EVersionDetailLevel m_eVersionDetailLevel=EVersionDetailLevel.eHigh;
		readonly EVersionLogLevel m_eVersionLogLevel=EVersionLogLevel.eLogAll;
		#endregion Fields
    }
}
