using System;

using Telviro.Interfaces.Common.Base.Utils;
using Telviro.Interfaces.Common.Components.Messages;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.Utils;
using Telviro.Common.Components.CommonMessages;
using Telviro.Common.Components.Messages;

namespace Telviro.Common.AppFramework.Applications
{
///<summary>
///Klasa bazowa punktu wejścia do aplikacji (entry point)
///</summary>
public abstract class CEntryPoint
	{
	#region Variables
	///<summary>
	///Czy zapamiętywać obiekty aplikacji i kanału
	///</summary>
	private readonly bool m_bRememberApplicationObjects;
	///<summary>
	///Obiekt aplikacji (NULL gdy aplikacja jest pusta)
	///</summary>
	private CApplicationCore m_oApplication;
	///<summary>
	///Kanał do przesyłania komunikatów (NULL gdy aplikacja jest pusta)
	///</summary>
	private CMessageChannel m_oMessageChannel;
	#endregion

	#region Methods - Public/Protected
	#region Abstract Methods
	///<summary>
	///Do zaimplementowania w klasie pochodnej - tworzy i zwraca obiekt CMessageChannel
	///</summary>
	///<returns>Obiekt CMessageChannel, nigdy null</returns>
	protected abstract CMessageChannel CreateMessageChannel();

	/// <summary>
	/// Do implementacji w klasie pochodnej. Tworzy i zwraca obiekt CApplicationCore
	/// </summary>
	/// <param name="i_oMessageChannel">Kanał komunikatów</param>
	/// <returns>Obiekt CApplicationCore, nigdy null</returns>
	protected abstract CApplicationCore CreateApplication(CMessageChannel i_oMessageChannel);

	/// <summary>
	/// Do implementacji w klasie pochodnej
	/// </summary>
	/// <param name="i_sMessage"></param>
	protected abstract void ShowMessageIfNoMsgChannel(string i_sMessage);
	#endregion
	#endregion

	#region Life cycle
	///<summary>
	///Konstruktor
	///</summary>
	protected CEntryPoint()
			: this(false)
		{
		}

	/// <summary>
	/// Konstruktor
	/// </summary>
	/// <param name="i_bRememberApplicationObjects">Czy przechowywać obiekt aplikacji, aby możliwe było odwoływanie się do niego z poziomu zewnętrznego</param>
	protected CEntryPoint(bool i_bRememberApplicationObjects)
	{
		// Fixed at construction, so the two accessors below either always assert or never do for
		// the whole life of this object.
		m_bRememberApplicationObjects = i_bRememberApplicationObjects;
	}
	#endregion

	#region Properties
	/// <summary>
	/// Obiekt aplikacji. Dostępny RO
	/// </summary>
	public CApplicationCore p_oApplication
	{
		get
		{
			// Fails when remembering was not switched on; the field would stay null in that case
			// anyway.
			CUfxAssert.Assert(m_bRememberApplicationObjects, "Przechowywanie obiektu aplikacji nie zostało włączone");
			return m_oApplication;
		}
	}

	/// <summary>
	/// Same rule as p_oApplication: only filled by Run when remembering is enabled, and null before
	/// Run reaches that point.
	/// </summary>
	public CMessageChannel p_oMessageChannel
	{
		get
		{
			CUfxAssert.Assert(m_bRememberApplicationObjects, "Przechowywanie obiektu aplikacji nie zostało włączone");
			return m_oMessageChannel;
		}
	}
	#endregion

	#region Methods - Private Instance
	///<summary>
	///Metoda uruchamiająca aplikację
	///</summary>
	///<param name="i_sarrArgs">wiersz poleceń</param>
	///<returns>kod wyjścia aplikacji</returns>
	protected virtual int Run(string[] i_sarrArgs)
		{
		CMessageChannel messageChannel = null;

		try
			{
			// Turns off assert pop-ups for the whole run, so a failing check surfaces as an
			// exception handled below instead of a dialog.
			CUfxAssert.p_bShowMessage = false;

			// Created first and kept outside the try scope so the catch block can still report
			// through it if application creation or Main throws.
			messageChannel = CreateMessageChannel();
			CUfxAssert.IsNotNull(messageChannel);

			CApplicationCore applicationBase = CreateApplication(messageChannel);
			CUfxAssert.IsNotNull(applicationBase);

			// Stored before Main runs so outside code can reach the objects while the application
			// is running; they are kept even after disposal.
			if (m_bRememberApplicationObjects)
				{
				m_oApplication = applicationBase;
				m_oMessageChannel = messageChannel;
				}

			CAppResult appResult;
			// The application is disposed as soon as Main returns, before its result is examined
			// or reported.
			using (applicationBase)
				{
				appResult = applicationBase.Main(i_sarrArgs);
				}

			// A null result counts as success with exit code 0.
			if (appResult == null)
				{
				return 0;
				}


			if (appResult.IsSucces())
				{
				return appResult.p_nResultCode;
				}

			// A failure is shown only once: if the application already displayed it, only the code
			// is returned.
			if (!appResult.p_bDisplayed)
				{
				//Wyświetlenie komunikatu o niepowodzeniu jeżeli jeszcze nie wyświetlony
				CResourceManagerEx resourcemanager = GetResourceManager();
				string sFormat = resourcemanager.GetResourceString("IDS_MESSAGE_APPLICATION_MAIN_ERROR_RESULT_1");
				CMessage_Error_Application message = new CMessage_Error_Application(String.Format(sFormat, appResult.p_nResultCode), true);
				messageChannel.ShowMessage(message);
				}

			return appResult.p_nResultCode;
			}
		catch (Exception e)
			{
			// Logged before any message is built, so the crash is recorded even if loading the
			// resource string throws.
			CExceptionSink.LogException(e);

			CResourceManagerEx resourceManager = GetResourceManager();
			string sMessage = resourceManager.GetResourceString("IDS_MESSAGE_APPLICATION_MAIN_EXCEPTION");
			// Null here means CreateMessageChannel itself failed, so the derived class must show
			// the text without a channel.
			if (messageChannel != null)
				{
				//kanał komunikatów jest dostępny
				CMessage_FatalError_Application message = new CMessage_FatalError_Application(sMessage, true);
				messageChannel.ShowMessage(message);
				}
			else
				{
				ShowMessageIfNoMsgChannel(sMessage);
				}
			// Every crash maps to -1, whatever result code the application might have produced.
			return -1;
			}
		}
	#endregion

	#region Methods - Private Static
	///<summary>
	///Metoda zwraca główny menedzer zasobów
	///</summary>
	///<returns>główny menadżer zasobów</returns>
	private static CResourceManagerEx GetResourceManager()
		{
		return new CResourceManagerEx("Telviro.Common.AppFramework.Applications.Applications", typeof(CEntryPoint).Assembly, ENoMessageAction.DopiszLogikaNieLadujeZasobu);
		}
	#endregion
	}
}
