/*
 * Design-time view model for the license activation screen. The constructor fills it with a fixed
 * sample key and a validity flag that can change from one instance to the next. It also implements
 * IDataErrorInfo: both the per-column indexer and Error return an empty string, which that
 * interface reads as "no validation error", so bound fields never show an error state.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// View model for the License Activation Screen.
    /// </summary>
    public sealed class LicenseDialogNewScreenDesignVM : TelnoRen.ViewModel.Interfaces.ILicenseDialogNewScreenVM, IDataErrorInfo
    {
        #region Static Fields

        /// <summary>
        /// Shared by every instance of the class; the constructor draws the initial validity flag
        /// from it.
        /// </summary>
        private static readonly Random R = new Random();
        #endregion
        #region Properties

        public bool IsLicenseValid { get; set; }

        public string LicenseKey { get; set; }

        public ICommand PasteFromClipboardCommand { get; private set; }

        public ICommand LoadFromFileCommand { get; private set; }

        public ICommand OKButtonCommand { get; private set; }
        #endregion
        #region Constructors

        /// <summary>
        /// Constructs a new instance of the LicenseDialogNewScreenDesignVM class.
        /// </summary>
        public LicenseDialogNewScreenDesignVM()
        {
            // Comes from the NextBool extension called on the shared Random, so the flag is not
            // fixed across instances.
            IsLicenseValid = R.NextBool(0.5);
            LicenseKey = "XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX";
        }

        public event Action? OkButtonClicked;
        public event Action? CancelButtonClicked;
        public event Action? InstallLicenseClicked;
        public event Func<string>? ShowSelectLicenseFilePicker;
        public event Action<string>? LicenseKeyChanged;

        public string this[string columnName]
        {
            get
            {
                return "";
            }
        }

        public string Error
        {
            get
            {
                return "";
            }
        }
        #endregion
    }
}
