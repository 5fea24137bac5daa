/*
 * Fills a video-decoder settings view model with fixed sample values. These are a two-item
 * TV-format list with its first item selected, a detected signal, a line count of 625, and an
 * output-enable entry marked disabled. Update does nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraConfigSettingsDirectshowVideoDecoderDesignVM : ICameraConfigSettingsDirectshowVideoDecoderVM
    {
        public CameraConfigSettingsDirectshowVideoDecoderDesignVM()
        {
            TVFormat = new SettingsEntryEnumerationVM();
            // The selection on the next line depends on this list being non-empty.
            TVFormat.AvailableValues = new ReadOnlyCollection<string>(new List<string>
            {
                "PAL_B",
                "NTSC_M"
            });
            // First() selects "PAL_B". With two items present it cannot throw.
            TVFormat.Value = TVFormat.AvailableValues.First();

            VCRInput = new SettingsEntryBoolVM();

            SignalDetected = new SettingsEntryBoolVM()
            {
                Value = true
            };

            // A fixed sample count, never read from a device.
            LinesDetected = new SettingsEntryIntVM()
            {
                Value = 625
            };

            // Only Enabled is set. The entry's value keeps its own default.
            OutputEnable = new SettingsEntryBoolVM()
            {
                Enabled = false
            };
        }

        public void Update()
        {
           
        }

        public SettingsEntryEnumerationVM TVFormat { get; set; }
        public SettingsEntryBoolVM VCRInput { get; }
        public SettingsEntryBoolVM OutputEnable { get; }
        public SettingsEntryBoolVM SignalDetected { get; }
        public SettingsEntryIntVM LinesDetected { get; }
    }
}
