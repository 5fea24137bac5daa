namespace TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

/// <summary>
/// Value type representing angular momentum measured in kg*m^2/(rad*s) (Nms). Used to keep
/// angular momentum values strongly typed throughout the pipeline.
/// </summary>
public readonly struct AngularMomentumValue
{
    /// <summary>
    /// The value is stored as given, with no range check; negative values are valid and are
    /// produced by the unary minus.
    /// </summary>
    public AngularMomentumValue(double kilogramsMeterSquaredPerSecond)
    {
        KilogramsMeterSquaredPerSecond = kilogramsMeterSquaredPerSecond;
    }

    /// <summary>
    /// Angular momentum expressed in kg*m^2/(rad*s).
    /// </summary>
    public double KilogramsMeterSquaredPerSecond { get; }

    public static AngularMomentumValue operator -(AngularMomentumValue val) =>
        new(-val.KilogramsMeterSquaredPerSecond);

    public override string ToString()
    {
        // Rounds to three decimals for display only, for example 1.23456 becomes "1.235 Ns".
        // Formatting follows the current culture.
        return Math.Round(KilogramsMeterSquaredPerSecond, 3).ToString() + " Ns";
    }
}
