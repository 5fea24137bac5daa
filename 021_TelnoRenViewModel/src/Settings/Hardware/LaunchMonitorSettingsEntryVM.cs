/*
 * Wraps one launch monitor device as a settings list entry. Error and HasError follow the device's
 * Error through WhenAnyValue, IsChecked reads and writes the device's IsEnabled directly, and each
 * function pushed by the allow observable is applied to the device type to set both IsSelectable
 * and IsVisible. Dispose releases the two derived properties and that subscription.
 */
using System.Reactive.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed partial class LaunchMonitorSettingsEntryVM
    : ReactiveObject, ILaunchMonitorSettingsEntryVM
{
    private readonly ILaunchMonitorDevice _device;
    private readonly IDisposable _sub;
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<string> _errorProp;
    private readonly ObservableAsPropertyHelper<bool> _hasErrorProp;

    public LaunchMonitorSettingsEntryVM(
        ILaunchMonitorDevice device,
        IObservable<Func<LaunchMonitorTypeEnum, bool>> isLaunchMonitorTypeAllowedFuncObs)
    {
        this._device = device ?? throw new ArgumentNullException(nameof(device));

        // Visible until the allow observable first emits; IsSelectable stays false until then.
        this.IsVisible = true;

        this.Name = $"{device.Receiver.Metadata} - {device.Identifier.Identifier}";

        // Error is null when the device has no error; HasError is true only when the error's
        // message is non-null.
        this._errorProp = device.WhenAnyValue(v => v.Error)
                                .Select(v => v?.Message)
                                .ToProperty(this, vm => vm.Error);

        this._hasErrorProp = device.WhenAnyValue(v => v.Error)
                                   .Select(v => v?.Message != null)
                                   .ToProperty(this, vm => vm.HasError);

        this._sub = isLaunchMonitorTypeAllowedFuncObs.Subscribe(
            v =>
            {
                // One result sets both flags, so a disallowed type is hidden and unselectable at
                // once; each new function pushed re-evaluates it.
                var result = v(device.Identifier.Type);
                this.IsSelectable = result;
                this.IsVisible = result;
            });
    }

    public bool HasError => this._hasErrorProp.Value;
    public string Error => this._errorProp.Value;
    public LaunchMonitorIdentifier Identifier => this._device.Identifier;

    public bool IsChecked
    {
        get => this._device.IsEnabled;
        set
        {
            // The device is written and the change raised only when the value differs, so setting
            // the current value again does not notify.
            if (this._device.IsEnabled != value)
            {
                this._device.IsEnabled = value;
                this.RaisePropertyChanged();
            }
        }
    }

    [Reactive]
    public partial bool IsSelectable { get; private set; }

    [Reactive]
    public partial bool IsVisible { get; private set; }
    public string Name { get; }
    public LaunchMonitorTypeEnum Type => this._device.Identifier.Type;

    public void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            this._hasErrorProp.Dispose();
            this._errorProp.Dispose();
            this._sub.Dispose();
        }
        finally
        {
            this._isDisposed = true;
        }
    }
}
