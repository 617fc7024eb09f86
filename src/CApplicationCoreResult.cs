/*
 * Defines result objects that carry an integer result code and a settable flag for whether the
 * result has been displayed. Non-negative codes count as success, while CApplicationCoreResult
 * supplies named negative codes for each failing stage of the application core.
 */
namespace Telviro.Common.AppFramework.Applications
{
	public class CAppResult
	{
		#region Constants
		public const int def_nResultCode_Success=0;
		#endregion Constants
		#region Public Constructors
		/// <summary>
		/// Both constructors are protected, so results are created only through derived types such
		/// as CApplicationCoreResult.
		/// </summary>
		protected CAppResult( int i_nResultCode)
		{
			m_nResultCode=i_nResultCode;
		}
		protected CAppResult( int i_nResultCode, bool i_bDisplayed)
		{
			m_nResultCode=i_nResultCode;
			m_bDisplayed=i_bDisplayed;
		}
		#endregion Public Constructors
		#region Propertties
		public int p_nResultCode{ get{ return m_nResultCode;}}
		public bool p_bDisplayed
		{ 
			get{ return m_bDisplayed;}
			set{ m_bDisplayed=value; }
		}
		#endregion Propertties
		#region Public  Methods
		/// <summary>
		/// Any non-negative code counts as success, not only def_nResultCode_Success: 0 and 5
		/// succeed, while -1 fails.
		/// </summary>
		public bool IsSucces()
		{
			if( m_nResultCode < 0)
				return false;

			return true;
		}
		
		#endregion Public Methods
		private readonly int m_nResultCode;
		private bool m_bDisplayed;
	}

	public class CApplicationCoreResult: CAppResult
	{
		#region Constructors
		public CApplicationCoreResult( EResultCode i_eResultCode) : base( (int)i_eResultCode)
		{
		}		
		public CApplicationCoreResult( EResultCode i_eResultCode, bool i_bDisplayed) : base( (int)i_eResultCode, i_bDisplayed)
		{
		}		
		#endregion Constructors

		#region Types
		/// <summary>
		/// Every named value is negative, so a result built from any of them reports false from
		/// IsSucces.
		/// </summary>
		public enum EResultCode
		{
			eMain_Exception=-1							,
			eConfiguration=-2							,
			eApplicationExecution_Exception=-3			,
			eParseCommandLinePrv=-4						,
			eInitDirectoriesPrv_Exception=-5			,
			eInitLogsPrv_Exception=-6					,
			eConfigurationPrv_LoadConfigFailed=-7		,
			eConfigurationPrv_InvalidConfigVersion=-8	,
			eEnterConfiguration_Exception=-9			,
			eInitializationPrv_Exception=-10			,
			eCheckProgramSecurityFailure=-11			,
		}
		#endregion Types
	}
}
