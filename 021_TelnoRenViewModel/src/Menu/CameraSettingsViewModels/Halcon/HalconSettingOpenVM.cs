/*
 * Builds view models for Halcon settings that are applied when the device opens, each with an
 * Override flag and a category. The non-generic base mirrors the setting's DoOverride stream into
 * Override and writes changes back to it. The generic class mirrors the typed value in the same
 * way. Create chooses the typed subclass from the setting's runtime type. Changing a value first
 * closes the video device, then stores the value and has the device configurator serialize its
 * open settings.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Settings;
using ReactiveUI;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public abstract class HalconSettingOpenVM : HalconSettingDefVM, ISettingOverrideVM
    {
        private readonly ObservableAsPropertyHelper<bool> _override;
        private readonly HSettingOpenBase _hSetting;

        protected HalconSettingOpenVM(HSettingOpenBase hSetting, string category)
            : base(hSetting.Def)
        {
            _hSetting = hSetting ?? throw new ArgumentNullException(nameof(hSetting));
            Category = category;

            // A faulted DoOverride stream is logged and replaced by an empty one, so Override
            // keeps its last value.
            _override = _hSetting.DoOverride
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, $"Error when retrieving the {nameof(Override)} value");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, x => x.Override);
        }

        public bool Override
        {
            get => _override.Value;
            set => _hSetting.DoOverride.Value = value;
        }

        public string Category { get; }

        /// <summary>
        /// Checks for long, double, bool and string in that order and returns null for any other
        /// value type, so callers must handle a null result.
        /// </summary>
        public static HalconSettingOpenVM Create(IVideoDevice videoDevice, HSettingOpenBase hSetting, string category)
        {
            if (hSetting is HSettingOpen<long> @long)
            {
                return new HalconSettingOpenLongVM(videoDevice, @long, category);
            }
            
            if (hSetting is HSettingOpen<double> dbl)
            {
                return new HalconSettingOpenDoubleVM(videoDevice, dbl, category);
            }

            if (hSetting is HSettingOpen<bool> @bool)
            {
                return new HalconSettingOpenBoolVM(videoDevice, @bool, category);
            }

            if (hSetting is HSettingOpen<string> @string)
            {
                return new HalconSettingOpenStringVM(videoDevice, @string, category);
            }

            return null;
        }
    }

    public class HalconSettingOpenVM<T> : HalconSettingOpenVM, ISettingValueVM<T>
    {
        private readonly ObservableAsPropertyHelper<T> _value;
        private readonly HSettingOpen<T> _hSetting;
        private readonly IVideoDevice _videoDevice;

        protected HalconSettingOpenVM(IVideoDevice videoDevice, HSettingOpen<T> hSetting, string category)
            : base(hSetting, category)
        {
            _videoDevice = videoDevice;
            _hSetting = hSetting;

            // Null emissions are filtered out, so Value keeps its previous value instead of being
            // cleared.
            _value = _hSetting.Value
                .Where(v => v != null)
                .ToProperty(this, x => x.Value);            
        }

        public T Value
        {
            get => _value.Value;
            // The setter returns before any of this runs. The new value is stored and serialized
            // only after CloseAsync completes successfully; a cancelled or faulted close skips
            // both steps. The cast needs GetConfig to return a HalconConfigurator.
            set => _videoDevice.CloseAsync()
                .ContinueWith(v =>
                              {
                                  _hSetting.Value.Value = value;
                                  ((HalconConfigurator) _videoDevice.GetConfig()).SerializeOpenSettings();
                              }, TaskContinuationOptions.OnlyOnRanToCompletion)
                .ForgetAsync();
        }
    }
}
