/*
 * A generic slider model for design use; its range, value, step and enabled state are plain
 * properties. The parameterless constructor leaves every value at default(TValue) and Enabled at
 * false, while the other constructor sets all five.
 */
using System;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class SliderDesignVM<TValue> : ISliderVM<TValue> where TValue : struct, IComparable, IComparable<TValue>
{
    public SliderDesignVM()
    {
    }

    public SliderDesignVM(TValue min, TValue max, TValue value, TValue increment, bool enabled)
    {
        Min = min;
        Max = max;
        Value = value;
        Increment = increment;
        Enabled = enabled;
    }

    #region ISliderVM<TValue> Members

    /// <summary>
    /// Declared for the interface but never raised, even when Value changes.
    /// </summary>
    public event SliderValueChangedEventHandler<TValue>? ValueChanged;

    public TValue Min { get; set; }

    public TValue Max { get; set; }

    public TValue Value { get; set; }

    public TValue Increment { get; set; }

    public bool Enabled { get; set; }

    #endregion
}
