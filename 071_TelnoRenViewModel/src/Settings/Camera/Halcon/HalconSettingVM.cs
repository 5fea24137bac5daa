/*
 * Base for view models of device settings. It turns the setting's reactive streams (write
 * permission, access, visibility, enabled state) into bindable properties and picks the text for
 * labels and help. A failing stream is logged and ends that property's updates rather than
 * breaking the view model. The static Create inspects the setting's runtime type and returns the
 * matching specialized view model, falling back to the unknown view model.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public abstract class HalconSettingVM : HalconSettingDefVM, ISettingExVM
{
    #region Member Variables (Private) --------------------------------------------------------------
    private readonly ObservableAsPropertyHelper<bool> _canEdit;
    private readonly HSetting _hSetting;
    private readonly ObservableAsPropertyHelper<bool> _notCanEdit;
    private ICommand? _invalidateCommand;
    private readonly ObservableAsPropertyHelper<HSettingAccess> _access;
    private readonly ObservableAsPropertyHelper<HSettingVisibility> _visibility;
    private readonly ObservableAsPropertyHelper<bool> _isEnabled;

    #endregion

    #region Constructors ----------------------------------------------------------------------------

    protected HalconSettingVM(HSetting hSetting) : base(hSetting.Def)
    {
        _hSetting = hSetting;

        _canEdit = _hSetting.CanWrite
            .Catch((Exception e) =>
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                Log.VM.Error(e, "Error when determining whether the value can be edited or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, x => x.CanEdit);

        // CanWrite is subscribed a second time and negated. Before its first emission both CanEdit
        // and NotCanEdit read false, because ToProperty starts at the default.
        _notCanEdit = _hSetting.CanWrite
            .Select(v => !v)
            .Catch((Exception e) =>
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                Log.VM.Error(e, "Error when determining whether the value can not be edited or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, x => x.NotCanEdit);


        // On failure Access and Visibility stay at their last value, or at the enum default if
        // nothing was emitted yet.
        _access = _hSetting.Access
            .Catch((Exception e) =>
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                Log.VM.Error(e, "Error when determining whether the value can be edited or not");
                return Observable.Empty<HSettingAccess>();
            })
            .ToProperty(this, x => x.Access);

        _visibility = _hSetting.Visibility
            .Catch((Exception e) =>
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                Log.VM.Error(e, "Error when determining the visibility");
                return Observable.Empty<HSettingVisibility>();
            })
            .ToProperty(this, x => x.Visibility);

        _isEnabled = _hSetting.IsEnabled
            .Catch((Exception e) =>
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                Log.VM.Error(e, "Error when determining whether the setting is enabled or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, x => x.IsEnabled);
    }

    #endregion


    #region Properties implementing 'ISettingVM' ----------------------------------------------------
    public HSettingAccess Access => _access.Value;
    public HSettingVisibility Visibility => _visibility.Value;

    public bool CanEdit => _canEdit.Value;

    public bool NotCanEdit => _notCanEdit.Value;

    /// <summary>
    /// Created on first access and cached in the field, so every binding shares one command
    /// instance.
    /// </summary>
    public ICommand InvalidateCommand => _invalidateCommand ??= ReactiveCommand.Create(Invalidate);

    public string Description
    {
        get
        {
            var longDescription = _hSetting.LongDescription;
            // A null, empty or whitespace long description, for example "  ", falls back to the
            // short Description.
            if (!string.IsNullOrWhiteSpace(longDescription))
                return longDescription;

            return _hSetting.Description;
        }
    }

    public string DisplayName
    {
        get
        {
            var name = _hSetting.Displayname;
            // The label follows the same fallback rule: without a usable display name, the
            // definition key is shown.
            if (!string.IsNullOrWhiteSpace(name))
                return name;

            return _hSetting.Def.Key;
        }
    }

    /// <summary>
    /// Unlike HalconSettingOpenVM, the category comes from the setting itself and may be null.
    /// </summary>
    public string? Category => _hSetting.Category;

    #endregion

    #region Methods (Private)

    private void Invalidate()
    {
        _hSetting.Invalidate(true);
    }
    #endregion

    #region Methods (Public) ------------------------------------------------------------------------

    /// <summary>
    /// Cases are tested top to bottom, and the first matching type wins.
    /// </summary>
    public static HalconSettingVM Create(HSetting hSetting)
    {
        switch (hSetting)
        {
            case HSettingNumeric<long> typedSetting:
                // A numeric setting with a NumericRange gets the range variant; without one it
                // gets the plain numeric view model.
                if (typedSetting.NumericRange != null)
                    return new HalconSettingLongRangeVM(typedSetting);
                else
                    return new HalconSettingLongVM(typedSetting);

            case HSettingNumeric<double> typedSetting:
                if (typedSetting.NumericRange != null)
                    return new HalconSettingDoubleRangeVM(typedSetting);
                else
                    return new HalconSettingDoubleVM(typedSetting);

            case HSettingArray<string> typedSetting:
                return new HalconSettingArrayStringVM(typedSetting);

            case HSettingArray<double> typedSetting:
                return new HalconSettingArrayDoubleVM(typedSetting);

            case HSettingArray<long> typedSetting:
                return new HalconSettingArrayLongVM(typedSetting);

            case HSetting<string> typedSetting:
                // Values is read only once, at creation. A non-empty list at that moment selects
                // the choice-list view model, and a list that arrives later does not switch it.
                if (typedSetting.Values.Value != null && typedSetting.Values.Value.Length > 0)
                    return new HalconSettingStringValuesVM(typedSetting);
                else
                    return new HalconSettingStringVM(typedSetting);

            case HSetting<bool> typedSetting:
                return new HalconSettingBoolVM(typedSetting);

            case HSettingAction typedSetting:
                return new HalconSettingActionVM(typedSetting);
        }

        // A setting that matches no case falls back to the raw-value view model rather than to
        // null.
        return new HalconSettingUnknownVM(hSetting);
    }

    /// <summary>
    /// The setter writes the setting's IsEnabled source, and the getter follows once the stream
    /// emits. HalconSettingValueVM sets this to true before every value write.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled.Value;
        set => _hSetting.IsEnabled.Value = value;
    }

    #endregion
}
