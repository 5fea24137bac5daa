/*
 * A boolean data box option whose checked state follows one setting in a settings file. The base
 * class starts from the selector's current value, and the subscription keeps IsChecked in step
 * with later changes until Dispose.
 */
using System.Reactive.Linq;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxOptionSettingsBoolVM<T> : DataBoxOptionBoolVM, IDisposable
    where T : SettingsFile<T>, new()
{
    private bool _isDisposed;
    private readonly IDisposable _settingsSub;

    public DataBoxOptionSettingsBoolVM(
        Action<bool> valueChanged,
        T settingsFile,
        Func<T, bool> selector,
        string name)
        : base(
            valueChanged,
            name,
            selector(settingsFile))
    {
        _settingsSub = settingsFile.GetReactiveProperty(selector)
            .Select(v => IsChecked = v)
            .Subscribe();
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _settingsSub.Dispose();
        }
        finally
        {
            // Set in finally so a throwing unsubscribe still marks the instance disposed, and
            // later calls return at once.
            _isDisposed = true;
        }
    }
}
