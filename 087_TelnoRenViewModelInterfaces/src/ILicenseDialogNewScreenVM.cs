using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// View model interface for LicenseDialogNewScreen user control
    /// </summary>
    public interface ILicenseDialogNewScreenVM : IDataErrorInfo
    {
        /// <summary>
        /// Is license valid
        /// </summary>
        bool IsLicenseValid { get; set; }

        /// <summary>
        /// License key
        /// </summary>
        string LicenseKey { get; set; }

        /// <summary>
        /// Paste license key from clipboard command
        /// </summary>
        ICommand PasteFromClipboardCommand { get; }

        /// <summary>
        /// Load license from file command
        /// </summary>
        ICommand LoadFromFileCommand { get; }

        /// <summary>
        /// OK Button command
        /// </summary>
        ICommand OKButtonCommand { get; }

        /// <summary>
        /// Ocurrs to ask the platform-specific code to open the file picker and return the selected file path (or null if cancelled).
        /// </summary>
        event Func<string> ShowSelectLicenseFilePicker;

        /// <summary>
        /// Ocurrs when user presses OK button
        /// </summary>
        event Action OkButtonClicked;

        /// <summary>
        /// Occurs when the license key changes
        /// </summary>
        event Action<string> LicenseKeyChanged;
    }
}
