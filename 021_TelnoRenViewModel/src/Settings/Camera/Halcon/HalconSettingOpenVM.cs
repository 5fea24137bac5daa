/*
 * Base for settings the user may override. It keeps a category and exposes an Override flag that
 * reads from the setting's DoOverride stream and writes back to its Value. The static Create picks
 * a concrete subclass by the setting's value type, passes the device and category through, and
 * returns null for any type it does not recognise.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon.Settings;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Reactive.Linq;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public abstract class HalconSettingOpenVM : HalconSettingDefVM, ISettingVM, ISettingOverrideVM
    {
        private readonly ObservableAsPropertyHelper<bool> _override;
        private readonly HSettingOpenBase _hSetting;
        protected HalconSettingOpenVM(HSettingOpenBase hSetting, string category)
            : base(hSetting.Def)
        {
            _hSetting = hSetting ?? throw new ArgumentNullException(nameof(hSetting));
            Category = category;
            _override = _hSetting.DoOverride
               .Catch((Exception e) =>
               {
                   Log.VM.Error(e, "Error when retrieving the Override value");
                   // On error the flag stops updating and keeps its last value, which is false if
                   // nothing was emitted yet.
                   return Observable.Empty<bool>();
               })
                .ToProperty(this, x => x.Override);
        }

        public bool Override {
            get { return _override.Value; }
            // Writing does not update the cached flag directly; the getter changes only when
            // DoOverride's stream emits.
            set { _hSetting.DoOverride.Value = value; }
        }

        public string Category { get; private set; }

        public static HalconSettingOpenVM Create(IVideoDevice videoDevice, HSettingOpenBase hSetting, string category)
        {
            if (hSetting is HSettingOpen<long> hSettingOpenLong)
            {
                return new HalconSettingOpenLongVM(videoDevice, hSettingOpenLong, category);
            }
            if (hSetting is HSettingOpen<double> hSettingOpenDouble)
            {
                return new HalconSettingOpenDoubleVM(videoDevice, hSettingOpenDouble, category);
            }
            if (hSetting is HSettingOpen<bool> hSettingOpenBool)
            {
                return new HalconSettingOpenBoolVM(videoDevice, hSettingOpenBool, category);
            }
            if (hSetting is HSettingOpen<string> hSettingOpenString)
            {
                return new HalconSettingOpenStringVM(videoDevice, hSettingOpenString, category);
            }
            // Callers get null for value types other than long, double, bool and string, and must
            // check for it.
            return null;
        }
    }
}
