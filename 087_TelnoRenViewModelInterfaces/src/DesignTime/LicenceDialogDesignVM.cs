/*
 * Design-time licence dialog that creates its info and new-licence screen models in the
 * constructor. It always reports the licence as valid. State and GoToInfoState are never set here,
 * so they stay null.
 */
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class LicenceDialogDesignVM : ILicenseDialogVM
	{

		#region ILicenseDialogVM

		public ILicenseDialogInfoScreenVM InfoScreenVM { get; private set; }
		public ILicenseDialogNewScreenVM NewScreenVM { get; private set; }

		public string State { get; private set; }

		public bool IsLicenseValid { get { return true; } }

        public ICommand GoToInfoState { get; set; }

        #endregion



        #region Constructors
	    ///<summary>
		/// Creates a new instance of LicenceDialogDesignVM
		/// </summary>
		public LicenceDialogDesignVM()
		{
            InfoScreenVM = new LicenseDialogInfoScreenDesignVM();
            NewScreenVM = new LicenseDialogNewScreenDesignVM();
		}

		#endregion Constructors
    }
}
