using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// MessageCenter VM
    /// </summary>
    public interface IMessageCenterVM : IDisposable
    {
        /// <summary>
        /// Current state
        /// </summary>
        string State { get; }

        /// <summary>
        /// Open license dialog command
        /// </summary>
        ICommand OpenLicenseDialogCommand { get; }

        /// <summary>
        /// Days until license update expire
        /// </summary>
        uint LicenseDaysUntilUpdateExpire { get; set; }

        /// <summary>
        /// Days until license is valid
        /// </summary>
        uint LicenseDaysUntilValidExpire { get; set; }
    }
}
