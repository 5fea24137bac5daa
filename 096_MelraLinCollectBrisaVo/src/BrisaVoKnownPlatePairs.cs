namespace MelraLin.Collect.BrisaVo;

/// <summary>
/// The plate pairings a crate's calibration names. The names are
/// cross-checks for pair validation: an installation with no
/// calibration describes itself with <see cref="None"/>.
/// </summary>
public sealed class BrisaVoKnownPlatePairs
{
    /// <summary>A complete reading that found no pairing.</summary>
    public static readonly BrisaVoKnownPlatePairs None =
        new(Array.Empty<(int Left, int Right)>());

    /// <summary>
    /// No reading happened, so nothing can be concluded. Carries no pairings:
    /// <see cref="NamesPartnerFor"/> answers false.
    /// </summary>
    public static readonly BrisaVoKnownPlatePairs Unknown =
        new(Array.Empty<(int Left, int Right)>(), isComplete: false);

    /// <summary>
    /// A null pairs collection throws. An empty one is valid and means no pairings.
    /// </summary>
    public BrisaVoKnownPlatePairs(
        IReadOnlyCollection<(int Left, int Right)> pairs,
        bool isComplete = true
    )
    {
        Pairs = pairs ?? throw new ArgumentNullException(nameof(pairs));
        IsComplete = isComplete;
    }

    public IReadOnlyCollection<(int Left, int Right)> Pairs { get; }

    /// <summary>True when the reading is complete.</summary>
    public bool IsComplete { get; }

    /// <summary>
    /// Matches the serial on either side of a pair, so pair order does not matter.
    /// </summary>
    public bool NamesPartnerFor(
        int serial
    ) => Pairs.Any(p => p.Left == serial || p.Right == serial);
}
