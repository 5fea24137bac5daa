/*
 * Represents one countdown duration offered in a menu, labelled by its seconds.
 */
using System;

using TelnoRen.ViewModel.Interfaces;

using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.Menu;

public sealed class CountDownOptionEntryVM : ReactiveObject, ICountdownOptionEntryVm
{
    public TimeSpan Time { get; }

    public CountDownOptionEntryVM(TimeSpan time)
    {
        Time = time;
    }

    /// <summary>
    /// The "0" format rounds to whole seconds, so 2.6 s shows as "3s".
    /// </summary>
    public string Name => $"{Time.TotalSeconds:0}s";
}
