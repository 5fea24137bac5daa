/*
 * Abstract base for Halcon setting view models. It turns the setting's observable CanWrite,
 * Access, Visibility and IsEnabled streams into bindable properties, picks display text with
 * fallbacks, and offers a command that invalidates the setting. The static Create method inspects
 * the setting's runtime type and returns the matching subclass, so callers handle only the base
 * type. Each stream logs its errors and stops, so the property keeps its last value instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System.Reactive.Linq;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.Services.Logging;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public abstract class HalconSettingVM : HalconSettingDefVM, ISettingExVM
    {
        private readonly ObservableAsPropertyHelper<bool> _canEdit;
        private readonly HSetting _hSetting;
        private readonly ObservableAsPropertyHelper<bool> _notCanEdit;
        private DelegateCommand _invalidateCommand;
        private readonly ObservableAsPropertyHelper<HSettingAccess> _access;
        private readonly ObservableAsPropertyHelper<HSettingVisibility> _visibility;
        private readonly ObservableAsPropertyHelper<bool> _isEnabled;

        protected HalconSettingVM(HSetting hSetting) : base(hSetting.Def)
        {
            _hSetting = hSetting;
            // Each stream below gets the same guard: an error is logged and replaced by an empty
            // stream. The property stops updating and keeps its last value, which is the type's
            // default if nothing arrived.
            _canEdit = _hSetting.CanWrite
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the value can be edited or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, x => x.CanEdit);

            // NotCanEdit inverts the same CanWrite stream instead of reading CanEdit. For example,
            // CanWrite emitting true gives CanEdit true and NotCanEdit false.
            _notCanEdit = _hSetting.CanWrite
                .Select((v) => (! v))
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the value can not be edited or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, x => x.NotCanEdit);

            _access = _hSetting.Access
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the value can be edited or not");
                    return Observable.Empty<HSettingAccess>();
                })
                .ToProperty(this, x => x.Access);

            _visibility = _hSetting.Visibility
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining the visibility");
                    return Observable.Empty<HSettingVisibility>();
                })
                .ToProperty(this, x => x.Visibility);

            _isEnabled = _hSetting.IsEnabled
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the setting is enabled or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, x => x.IsEnabled);
        }

        public HSettingAccess Access => _access.Value;

        public HSettingVisibility Visibility => _visibility.Value;

        public bool CanEdit => _canEdit.Value;

        public bool NotCanEdit => _notCanEdit.Value;

        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public ICommand InvalidateCommand => _invalidateCommand ?? (_invalidateCommand = new DelegateCommand(Invalidate));

        public string Description
        {
            get
            {
                // Uses the long description unless it is null, empty or whitespace, and otherwise
                // returns the short description, which may itself be empty.
                var desc = _hSetting.LongDescription;
                if (!string.IsNullOrWhiteSpace(desc))
                    return desc;

                return _hSetting.Description;
            }
        }

        public string DisplayName
        {
            get
            {
                // Falls back to the definition key when the display name is null, empty or
                // whitespace.
                var name = _hSetting.Displayname;
                if (!string.IsNullOrWhiteSpace(name))
                    return name;

                return _hSetting.Def.Key;
            }
        }

        public string Category => _hSetting.Category;
        private void Invalidate()
        {
            _hSetting.Invalidate(true);
        }


        /// <summary>
        /// The first matching type test wins, and a setting that matches none gets the unknown view
        /// model. A numeric setting gets a range view model only when NumericRange is set. For
        /// example, a long setting whose NumericRange is null yields HalconSettingLongVM.
        /// </summary>
        public static HalconSettingVM Create(HSetting hSetting)
        {
            if (hSetting is HSettingNumeric<long> sl)
            {
                if (sl.NumericRange != null) // If there is a range, we can create a slider
                    return new HalconSettingLongRangeVM(sl);

                return new HalconSettingLongVM(sl);
            }

            if (hSetting is HSettingNumeric<double> sd)
            {
                if (sd.NumericRange != null) // If there is a range, we can create a slider
                    return new HalconSettingDoubleRangeVM(sd);

                return new HalconSettingDoubleVM(sd);
            }

            if (hSetting is HSettingArray<string> ss)
                return new HalconSettingArrayStringVM(ss);

            if (hSetting is HSettingArray<double> asd)
                return new HalconSettingArrayDoubleVM(asd);

            if (hSetting is HSettingArray<long> asl)
                return new HalconSettingArrayLongVM(asl);

            if (hSetting is HSetting<string> setting)
            {
                // The value list is read only once, here. A string setting with at least one value
                // gets the list view model; a null or empty list gives the plain string view
                // model, even if values arrive later.
                if (setting.Values.Value != null && setting.Values.Value.Any())
                    return new HalconSettingStringValuesVM(setting);

                return new HalconSettingStringVM(setting);
            }

            if (hSetting is HSetting<bool> sb)
                return new HalconSettingBoolVM(sb);
            
            if (hSetting is HSettingAction sa)
                return new HalconSettingActionVM(sa);

            return new HalconSettingUnknownVM(hSetting);
        }

        public bool IsEnabled
        {
            get => _isEnabled.Value;
            // Writes straight to the setting. The getter shows the new value only after the
            // IsEnabled stream emits it.
            set
            {
                _hSetting.IsEnabled.Value = value;
            }
        }
    }
}
