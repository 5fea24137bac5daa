using System.Globalization;

namespace MelraLin.Collect.GaldaRio;

/// <summary>
/// Parses coefficient lists; a list shorter than the expected count is padded with trailing zeros.
/// </summary>
public static class PolynomialParser {
    static readonly CultureInfo DefaultCulture = CultureInfo.InvariantCulture;

    /// <summary>
    ///     Parses polynomial coefficients from a delimiter-separated string.
    /// </summary>
    /// <param name="delimiterSeparatedCoefficients">
    ///     The string containing the coefficients. '5.0; 7.0; 1.0'.
    /// </param>
    /// <param name="delimiter">The coefficient delimiter character.</param>
    /// <param name="compactCoefficientCount">Specifies the expected number of coefficients</param>
    /// <param name="culture">
    ///     The uses US-INVARIANT decimal separator.
    ///     To support a different culture value use this variable.
    /// </param>
    public static double[] ParsePoly(string delimiterSeparatedCoefficients, char delimiter = ';', int? compactCoefficientCount = null, CultureInfo? culture = null) {
        // An empty string throws; so does a string made only of delimiters, through the count
        // check or through parsing.
        if (string.IsNullOrEmpty(delimiterSeparatedCoefficients)) {
            throw new ArgumentException("Null or empty", nameof(delimiterSeparatedCoefficients));
        }

        culture ??= DefaultCulture;

        // Empty entries are dropped, so "1;;2" gives two coefficients. Entries are not trimmed
        // before parsing.
        var coefficientStrings = delimiterSeparatedCoefficients.Split([delimiter], StringSplitOptions.RemoveEmptyEntries);

        // When compactCoefficientCount is null this comparison is false, so there is no upper
        // limit.
        if (coefficientStrings.Length > compactCoefficientCount) {
            throw new ArgumentException($"The string [{delimiterSeparatedCoefficients}] had too many parts. Expected no more than {compactCoefficientCount}, but was {coefficientStrings.Length}.");
        }

        double[] values;
        try {
            values = coefficientStrings
                .Select(s => double.Parse(s, culture))
                .ToArray();
        }
        catch (FormatException e) {
            throw new ArgumentException("Could not parse string.", e);
        }

        if (compactCoefficientCount.HasValue) {
            var additionalValues = compactCoefficientCount.Value - values.Length;
            if (additionalValues > 0) {
                // e.g. "5;7" with a count of 5 gives [5, 7, 0, 0, 0].
                values = values.Concat(Enumerable.Repeat(0.0, additionalValues)).ToArray();
            }
        }

        return values;
    }
}
