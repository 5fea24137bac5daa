/*
 * A comparable value-type settings entry with nullable increment, minimum and maximum, a settable
 * format string, and spinner and slider flags; only the slider flag is settable.
 */
using ReactiveUI;
using System;
using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingsEntryMinMaxValueVM<T> : ISettingsEntryVM
            where T : struct, IComparable<T>
    {
        string Description { get; }
        bool Enabled { get;  }
        string FormatString { get; set; }
        T? Increment { get;  }
        T? Max { get; }
        T? Min { get; }
        bool ShowButtonSpinner { get;  }
        bool ShowSlider { get; set; }
        T Value { get; set; }
    }
}
