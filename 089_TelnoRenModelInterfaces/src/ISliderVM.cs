/*
 * Declares a generic slider view model: bounds, value, step and enabled flag over a comparable
 * struct type. It raises a value-changed event whose delegate is declared here too.
 */
using System;

namespace TelnoRen.Model.Interfaces;

public interface ISliderVM<TValue>
    where TValue : struct, IComparable, IComparable<TValue>
{
    event SliderValueChangedEventHandler<TValue> ValueChanged;
    TValue Min { get; set; }
    TValue Max { get; set; }
    TValue Value { get; set; }
    TValue Increment { get; set; }
    bool Enabled { get; set; }
}

public delegate void SliderValueChangedEventHandler<TValue>(object sender,
    SliderValueChangedEventArgs<TValue> args);
