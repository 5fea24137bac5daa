/*
 * Holds a percentage value and an optional absolute value and renders them as one string such as
 * "A / B", depending on two visibility flags. ConcatenatedPercentageAbsolute is the bindable form
 * of ToString. Each flag setter also raises a change notification for it so the combined text
 * refreshes.
 */
using System;
using System.Text;

using ReactiveUI;
using UnitsNet;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// A unit value that may be presented as either a percentage or as the actual value
/// </summary>
public class UnitValuePercentageAbsoluteVM : ReactiveObject
{
    public IUnitValueVM Percentage { get; }

    private bool _percentageVisible;

    public IUnitValueVM Absolute { get; }

    private bool _absoluteVisible;

    public UnitValuePercentageAbsoluteVM(IUnitValueVM percentage, IUnitValueVM absolute)
    {
        this.Percentage = percentage ?? throw new ArgumentNullException(nameof(percentage));
        this.Absolute = absolute;
    }

    /// <summary>
    /// Skips null or empty parts and adds the separator only when both parts are present: ("a","b")
    /// gives "a / b", (null,"b") gives "b", and two empty inputs give an empty string.
    /// </summary>
    public static string ConcatenateWithSlash(string? str1, string? str2)
    {
        StringBuilder sb = new StringBuilder();

        if (!string.IsNullOrEmpty(str1))
            sb.Append(str1);

        if (!string.IsNullOrEmpty(str2))
        {
            if (sb.Length > 0)
                sb.Append(" / ");
            sb.Append(str2);
        }

        return sb.ToString();
    }

    private static bool IsTimeUnit(IUnitValueVM unit)
    {
        return unit is IUnitValueVM<TimeSpan>;
    }

    public override string? ToString()
    {
        string? percent = this.Percentage.Value;

        //Hide the percentage unless it is visible or a time unit
        if (this.PercentageVisible == false && IsTimeUnit(this.Percentage) == false)
            percent = null; 

        // The absolute part appears only when AbsoluteVisible is set and Absolute is not null,
        // because the constructor accepts a null absolute value.
        string? abs = this.AbsoluteVisible ? this.Absolute?.Value : null;

        return ConcatenateWithSlash(percent, abs);
    }

    public string? ConcatenatedPercentageAbsolute
    {
        get { return this.ToString(); }
    }

    public bool PercentageVisible
    {
        get { return _percentageVisible; }
        set 
        { 
            // The explicit inequality check keeps the extra ConcatenatedPercentageAbsolute
            // notification from firing when the value has not changed.
            if (value != _percentageVisible)
            {
                this.RaiseAndSetIfChanged(ref _percentageVisible, value);
                this.RaisePropertyChanged(nameof(ConcatenatedPercentageAbsolute));
            }
        }
    }

    public bool AbsoluteVisible
    {
        get { return _absoluteVisible; }
        set 
        { 
            if (value != _absoluteVisible)
            {
                this.RaiseAndSetIfChanged(ref _absoluteVisible, value);
                this.RaisePropertyChanged(nameof(ConcatenatedPercentageAbsolute));
            }
        }
    }
}
