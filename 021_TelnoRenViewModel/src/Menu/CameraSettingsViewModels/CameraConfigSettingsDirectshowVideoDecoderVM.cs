/*
 * Shows a DirectShow device's video decoder state as five setting entries: a TV format chosen from
 * a list, three on/off flags and a detected line count with a range. Update reads the entries from
 * the IDirectshowConfigurator in turn. It uses one overload per entry kind, each of which recovers
 * the setting tag from the concrete entry type. Edits come back through three ValueChanged
 * handlers. These copy the TV format, VCR input and output enable into the video source's
 * SettingsDirectShow, write to the device unless updating, then refresh all entries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.GUI.ViewModels;
using MelraLin.WpfFramework.VM;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    /// <summary>
    /// Implements one handler per value type, so list, bool and numeric entries can all report
    /// their changes to this object.
    /// </summary>
    public class CameraConfigSettingsDirectshowVideoDecoderVM : ICameraConfigSettingsDirectshowVideoDecoderVM,
        IHandleValueChangedHandler<string, DirectshowSettingMode>,
        IHandleValueChangedHandler<bool, DirectshowSettingInt>,
        IHandleValueChangedHandler<int, DirectshowSettingInt>
    {
        #region Constructors

        private readonly IVideoDevice _videoDevice;
        private readonly VideoSourceDirectShow _videoSource;

        public CameraConfigSettingsDirectshowVideoDecoderVM(IVideoDevice videoDevice, VideoSourceDirectShow videoSource)
        {
            _videoDevice = videoDevice;
            _videoSource = videoSource;

            // Each entry is given this object as its handler and its setting tag; the properties
            // below expose the entries through less specific types.
            TVFormat = new SettingsEntryListValueVM<string, DirectshowSettingMode>(this, DirectshowSettingMode.VideoDecoderTVFormat);
            VCRInput = new SettingsEntryBoolValueVM<DirectshowSettingInt>(this, DirectshowSettingInt.VideoDecoderVCRInput);
            OutputEnable = new SettingsEntryBoolValueVM<DirectshowSettingInt>(this, DirectshowSettingInt.VideoDecoderOutputEnable);
            SignalDetected = new SettingsEntryBoolValueVM<DirectshowSettingInt>(this, DirectshowSettingInt.VideoDecoderSignalDetected);
            LinesDetected = new SettingsEntryMinMaxValueVM<int, DirectshowSettingInt>(this, DirectshowSettingInt.VideoDecoderLinesDetected);
        }

        #endregion

        #region Public Properties

        public SettingsEntryListValueVM<string>         TVFormat       { get; }
        public SettingsEntryBoolValueVM                 VCRInput       { get; }
        public SettingsEntryBoolValueVM                 OutputEnable   { get; }
        public SettingsEntryBoolValueVM                 SignalDetected { get; }
        public SettingsEntryMinMaxValueVM<int>          LinesDetected  { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the TV format has a local copy; any other mode tag is ignored rather than rejected.
        /// </summary>
        private void UpdateSettings(DirectshowSettingMode key, string value)
        {
            switch (key)
            {
                case DirectshowSettingMode.VideoDecoderTVFormat:
                    _videoSource.SettingsDirectShow.VideoDecoderTVFormat = value;
                    break;
            }
        }

        /// <summary>
        /// Only output enable and VCR input have local copies; other tags, such as signal detected,
        /// leave the settings unchanged.
        /// </summary>
        private void UpdateSettings(DirectshowSettingInt key, bool value)
        {
            switch (key)
            {
                case DirectshowSettingInt.VideoDecoderOutputEnable:
                    _videoSource.SettingsDirectShow.VideoDecoderOutputEnable = value;
                    break;

                case DirectshowSettingInt.VideoDecoderVCRInput:
                    _videoSource.SettingsDirectShow.VideoDecoderVCRInput = value;
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Entries refresh one after another in a fixed order; a VideoException from any of them
        /// stops the rest and is logged.
        /// </summary>
        public async void Update()
        {
            try
            {
                var configuratorX = _videoDevice.GetConfig();

                var configurator = configuratorX as IDirectshowConfigurator;
                if (configurator == null)
                    return;

                await UpdateSettingAsync(TVFormat, configurator);
                await UpdateSettingAsync(VCRInput, configurator);
                await UpdateSettingAsync(OutputEnable, configurator);
                await UpdateSettingAsync(SignalDetected, configurator);
                await UpdateSettingAsync(LinesDetected, configurator);
            }
            catch (VideoException x)
            {
                Log.VM.Error(x);
            }
        }

        /// <summary>
        /// The cast back to the tagged entry type supplies the setting to query, and an entry of
        /// another type throws. When the device reports a range, the increment, the limits and the
        /// value passed through Clamp with those limits are set together. With no range, only the
        /// value is set.
        /// </summary>
        private async Task UpdateSettingAsync(SettingsEntryMinMaxValueVM<int> vmX, IDirectshowConfigurator configurator)
        {
            var vm = vmX as SettingsEntryMinMaxValueVM<int, DirectshowSettingInt>;
            if (vm == null)
                throw new ArgumentNullException(nameof(vm));

            // Updating makes a second refresh of the same entry return while one is running. It is
            // cleared in finally, so a failed read does not leave the entry skipping every later
            // refresh.
            if (vmX.Updating)
                return;

            vmX.Updating = true;
            try
            {
                var val = await configurator.GetIntSettingValueAsync(vm.Setting);
                var range = await configurator.GetIntSettingRangeAsync(vm.Setting);

                if (range != null)
                {
                    vmX.Increment   = range.Inc;
                    vmX.Min         = range.Min;
                    vmX.Max         = range.Max;
                    vmX.Value       = val.Clamp(range.Min, range.Max);
                }
                else
                {
                    vmX.Value       = val;
                }
            }
            finally
            {
                vmX.Updating = false;
            }
        }

        private async Task UpdateSettingAsync(SettingsEntryBoolValueVM vmX, IDirectshowConfigurator configurator)
        {
            var vm = vmX as SettingsEntryBoolValueVM<DirectshowSettingInt>;
            if (vm == null)
                throw new ArgumentNullException(nameof(vm));

            if (vmX.Updating)
                return;

            vmX.Updating = true;
            try
            {
                // Flags come back as integers: 1 becomes true, and 0 or any other number becomes
                // false.
                var val = await configurator.GetIntSettingValueAsync(vm.Setting);
                vmX.Value = val == 1;
            }
            finally
            {
                vmX.Updating = false;
            }
        }

        private async Task UpdateSettingAsync(SettingsEntryListValueVM<string> vmX, IDirectshowConfigurator configurator)
        {
            var vm = vmX as SettingsEntryListValueVM<string, DirectshowSettingMode>;
            if (vm == null)
                throw new ArgumentNullException(nameof(vm));

            if (vmX.Updating)
                return;

            vmX.Updating = true;
            try
            {
                // The choices are loaded before the current value, so the value is assigned once
                // the list it is picked from is in place.
                vmX.AvailableValues = await configurator.GetModeSettingRangeAsync(vm.Setting);
                vmX.Value           = await configurator.GetModeSettingValueAsync(vm.Setting);
            }
            finally
            {
                vmX.Updating = false;
            }
        }

        /// <summary>
        /// Example: choosing a new TV format stores it in VideoDecoderTVFormat, sends it to the
        /// device as a mode value, then refreshes every entry from the device.
        /// </summary>
        public async void ValueChanged(string value, DirectshowSettingMode tag, bool updating)
        {
            UpdateSettings(tag, value);

            if (updating)
                return;

            try
            {
                await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetModeSettingValueAsync(tag, value);
            }
            catch (Exception x)
            {
                Log.VM.Error(x);
            }

            Update();
        }

        public async void ValueChanged(bool value, DirectshowSettingInt tag, bool updating)
        {
            UpdateSettings(tag, value);

            if (updating)
                return;

            try
            {
                // true is sent as 1 and false as 0, matching how UpdateSettingAsync reads flags
                // back.
                await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetIntSettingValueAsync(tag, value ? 1 : 0);
            }
            catch (Exception x)
            {
                Log.VM.Error(x);
            }

            Update();
        }

        public async void ValueChanged(int value, DirectshowSettingInt tag, bool updating)
        {
            // A LinesDetected tag matches no case in UpdateSettings, so nothing is stored locally
            // for it; only the device write and the refresh take effect.
            UpdateSettings(tag, value == 1);    // Only for Output Enable and VCR Input

            if (updating)
                return;

            try
            {
                await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetIntSettingValueAsync(tag, value);
            }
            catch (Exception x)
            {
                Log.VM.Error(x);
            }

            Update();
        }

        #endregion
    }
}
