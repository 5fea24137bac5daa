/*
 * Carries a slider's old and new value to handlers; both stay settable.
 */
using System;
namespace TelnoRen.Model.Interfaces;

public sealed class SliderValueChangedEventArgs<TValue>(TValue oldValue, TValue newValue) : EventArgs
{
    public TValue OldValue { get; set; } = oldValue;
    public TValue NewValue { get; set; } = newValue;
}
