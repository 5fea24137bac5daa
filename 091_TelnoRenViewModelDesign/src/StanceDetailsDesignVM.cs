/*
 * Gives the designer random stance figures, all drawn from one Random shared by every instance.
 */
using System;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Design;

public sealed class StanceDetailsDesignVM : ReactiveObject, IStanceDetailsVM
{
    private static readonly Random R = new();
    public bool ShowForceBars { get; } = true;
    public bool ShowPercentRightLeft { get; } = true;
    public string StanceWidthText { get; } = "Stance Width";

    public StanceDetailsDesignVM()
    {
        // The two fractions are independent draws in [0, 1), so they rarely add up to 1; for
        // example, 0.3 and 0.9.
        WeightDistributionLeftFootFraction = R.NextDouble();
        WeightDistributionRightFootFraction = R.NextDouble();
        // The percentage properties receive the same fractions unchanged, so 0.3 stays 0.3 rather
        // than becoming 30.
        WeightPercentageLeftFoot = WeightDistributionLeftFootFraction;
        WeightPercentageRightFoot = WeightDistributionRightFootFraction;
        // R.Next(5, 50) yields a whole number from 5 to 49. Converting it to a Length and back
        // keeps that number, so a draw of 23 becomes "23 cm".
        StanceWidth = Length.FromCentimeters(R.Next(5, 50)).Centimeters + " cm";
    }
    public string StanceWidth { get; }

    public double WeightDistributionLeftFootFraction { get; }

    public double WeightDistributionRightFootFraction { get; }
    public double? WeightPercentageLeftFoot { get; }
    public double? WeightPercentageRightFoot { get; }
}
