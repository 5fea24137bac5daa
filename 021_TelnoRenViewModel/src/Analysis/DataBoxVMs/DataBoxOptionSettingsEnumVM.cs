/*
 * An enum data box option whose value mirrors one enum setting in a settings file, seeded from the
 * selector at construction and updated by the subscription until Dispose.
 */
using System.Reactive.Linq;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxOptionSettingsEnumVM<T, TEnum> : DataBoxOptionEnumVM<TEnum>, IDisposable
    where T : SettingsFile<T>, new()
    where TEnum : struct, Enum
{
    private bool _isDisposed;
    private readonly IDisposable _settingsSub;

    public DataBoxOptionSettingsEnumVM(
        Action<TEnum> valueChanged,
        T settingsFile,
        Func<T, TEnum> selector,
        string name)
        : base(
            valueChanged,
            name,
            selector(settingsFile))
    {
        // Select is used for its side effect: each emitted setting value is written to EnumValue,
        // and the empty Subscribe only keeps the chain running.
        _settingsSub = settingsFile.GetReactiveProperty(selector)
            .Select(v => EnumValue = v)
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
            _isDisposed = true;
        }
    }
}
