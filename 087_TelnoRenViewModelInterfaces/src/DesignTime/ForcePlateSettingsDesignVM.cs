/*
 * Fills a force plate settings view model with fixed display text. The plate is enabled and
 * licensed but shown as not connected, and both serial numbers and the calibration value are shown
 * as a dash. The status and calibration lines are built by putting a label property in front of a
 * value, so each label must be assigned before the text that uses it.
 */
using TelnoRen.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class ForcePlateSettingsDesignVM : IForcePlateSettingsVM
    {
        public ForcePlateSettingsDesignVM()
        {
            ForcePlateEnabled = true;
            LicenseForcePlateEnabled = true;

            ForcePlateStateDescription = "Connection Status: ";
            ForcePlateZeroSetLabelStart = "Calibration: ";
            ForcePlateVerticalDeviceDescription = "Vertical Device (S/N):";
            ForcePlateHorizontalDeviceDescription = "Horizontal Device (S/N):";
            ForcePlateSwapButtonContent = "Swap";
            // The label is read at this moment, giving "Connection Status: Not connected".
            // Changing ForcePlateStateDescription later does not update this text.
            ForcePlateState = ForcePlateStateDescription + "Not connected";
            ForcePlateVerticalSerialNumber = "-";
            ForcePlateHorizontalSerialNumber = "-";
            // Gives "Calibration: -". Like ForcePlateState, it is a one-time snapshot of the
            // label.
            ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "-";
        }

        public bool LicenseForcePlateEnabled
        {
            get;
            set;
        }

        public string ForcePlateZeroSetLabelStart
        {
            get;
            set;
        }

        public string ForcePlateZeroSetText
        {
            get;
            set;
        }

        public IEnumerable<string> ConnectedForcePlates
        {
            get;
            set;
        }

        public bool ForcePlateEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Left at false, which matches the "Not connected" text built in the constructor.
        /// </summary>
        public bool ForcePlateConnected
        {
            get;
            set;
        }

        public string ForcePlateSwapButtonContent
        {
            get;
            set;
        }

        public string ForcePlateState
        {
            get;
            set;
        }

        public string ForcePlateVerticalDeviceDescription
        {
            get;
            set;
        }

        public string ForcePlateHorizontalDeviceDescription
        {
            get;
            set;
        }

        public string ForcePlateStateDescription
        {
            get;
            set;
        }

        public string ForcePlateVerticalSerialNumber
        {
            get;
            set;
        }

        public string ForcePlateHorizontalSerialNumber
        {
            get;
            set;
        }

        public ICommand EnableCommand
        {
            get;
            set;
        }

        public ICommand SwapCommand
        {
            get;
            set;
        }
    }
}
