using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// View model for Message Center.
    /// </summary>
    /// <seealso cref="TelnoRen.ViewModel.Interfaces.IMessageCenterVM" />
    [UsedImplicitly]
    public class MessageCenterDesignVM : IMessageCenterVM
    {
        /// <summary>
        /// A string representing the internal state of this message center.
        /// </summary>
        public string State { get; }

        public System.Windows.Input.ICommand OpenLicenseDialogCommand { get; set; }

        /// <summary>
        /// Day counts are uint, so an expired license cannot be shown as a negative value.
        /// </summary>
        public uint LicenseDaysUntilUpdateExpire { get; set; }

        public uint LicenseDaysUntilValidExpire { get; set; }

        /// <summary>
        /// Constructs a new instance of the MessageCenterDesignVM class.
        /// </summary>
        public MessageCenterDesignVM()
        {
            // State holds the name of a LicenseInfoStatesEnum member. The view selects its visual state by
            // this string, so it must match a member name exactly.
            State = nameof(TelnoRen.Licensing.LicenseInfoStatesEnum.WarnLicenseSoonExpireState);
        }

        public void Dispose()
        {
        }
    }
}
