/*
 * Holds a named, fixed set of data box options that can be switched on and off together; only
 * IsEnabled changes after construction, and it raises change notifications.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxOptionGroupVM : ReactiveObject, IDataBoxOptionGroupVM
{
    private bool _isEnabled = true;

    public DataBoxOptionGroupVM(string name, IEnumerable<IDataBoxOptionVM> options)
    {
        Name = name;
        Options = options;
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    public string Name { get; }
    public IEnumerable<IDataBoxOptionVM> Options { get; }
    public bool HasSeparatorAbove { get; init; }
}
