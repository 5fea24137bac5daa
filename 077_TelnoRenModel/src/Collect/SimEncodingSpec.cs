using System;
using MelraLin.Collect.Core.PressurePad.BrisaVo;

namespace TelnoRen.Model.Collect;

/// <summary>Per-family encoding constants for the simulated device serial string:
/// <list type="bullet">
/// <item><description>Torbetro: <c>[id]•[prefix]•[sizes]</c>.</description></item>
/// <item><description>AxioForce: <c>[typeByte:2 hex].[8 hex]</c>.</description></item>
/// <item><description>BrisaVo: single id or combined pair of ids.</description></item>
/// <item><description>BodiTrak: per-model template with a 6-hex substitution.</description></item>
/// </list>
/// </summary>
internal static class SimEncodingSpec
{
    // ---- Torbetro helpers ----

    /// <summary>Return the Torbetro prefix part of a Torbetro ModelTag (everything before the final size segment).
    /// E.g. "FP9850D-06-PT-2000-980x500" → "FP9850D-06-PT-2000".</summary>
    public static string TorbetroModelPrefix(SimDeviceKind kind)
    {
        // Assumes a normal Torbetro tag; a tag with no 'x' makes LastIndexOf start at -1 and throw,
        // unlike SimSerialBuilder's split.
        return SplitTorbetroNormalTag(kind.ModelTag).prefix;
    }

    /// <summary>Normal Torbetro tag: split into the part before the last '-' preceding the size segment and the size segment.</summary>
    private static (string prefix, string sizes) SplitTorbetroNormalTag(string modelTag)
    {
        // Find '-' that precedes the size segment: last '-' before the last 'x', e.g.
        // "FP9850D-06-PT-2000-980x500".
        var x = modelTag.LastIndexOf('x');
        var dash = modelTag.LastIndexOf('-', x);
        return (modelTag[..dash], modelTag[(dash + 1)..]);
    }

    // ---- AxioForce helpers ----

    /// <summary>Map AxioForce variant name to the 2-hex device type byte: Lite=6, Standard=7, XL=8.</summary>
    public static byte AxioForceTypeByte(string variant) => variant switch
    {
        "Lite"     => 6,
        "Standard" => 7,
        "XL"       => 8,
        _ => throw new ArgumentOutOfRangeException(nameof(variant), $"Unknown AxioForce variant: '{variant}'"),
    };

    // ---- BrisaVo helpers ----

    /// <summary>Return true when this BrisaVo version (14, 15 or 17) uses the combined firmware identifier.
    /// Discrimination uses the version-number segment of the ModelTag.</summary>
    public static bool IsBrisaVoCombined(string modelTag)
    {
        var versionNumber = ExtractBrisaVoVersionNumber(modelTag);
        // Only these versions use the combined pair of ids; every other version has to appear in
        // BrisaVoSingleIdSuffix or it throws.
        return versionNumber is 14 or 15 or 17;
    }

    /// <summary>Return the BrisaVo productId for the given <see cref="SimDeviceKind.ModelTag"/> of a combined-identifier version.</summary>
    public static int BrisaVoModelTagToProductId(string modelTag)
    {
        var versionNumber = ExtractBrisaVoVersionNumber(modelTag);
        // The cases must match those in IsBrisaVoCombined, because every version accepted there
        // is looked up here.
        return versionNumber switch
        {
            14 => 6,  // v14 — BalancePlateDual4951
            15 => 12, // v15 — BalancePlateDual5060
            17 => 19, // v17 — DualPressurePlate
            _  => throw new ArgumentOutOfRangeException(nameof(modelTag), $"No combined productId mapping for BrisaVo version {versionNumber} (tag: '{modelTag}')"),
        };
    }

    /// <summary>Return the single-id suffix (without the random prefix) for this BrisaVo ModelTag.</summary>
    public static string BrisaVoSingleIdSuffix(string modelTag)
    {
        var versionNumber = ExtractBrisaVoVersionNumber(modelTag);
        // The suffixes must stay short enough that BoundedSerialPrefix can still leave room for a
        // prefix under Int32.MaxValue.
        return versionNumber switch
        {
            6  => "23123-5-0",
            10 => "64547-7-0",
            11 => "64547-7-1",
            12 => "64547-7-2",
            _  => throw new ArgumentOutOfRangeException(nameof(modelTag), $"No single-id suffix mapping for BrisaVo version {versionNumber} (tag: '{modelTag}')"),
        };
    }

    /// <summary>Parse the leading integer from a BrisaVo ModelTag of the form <c>'v&lt;int&gt;-...'</c>.</summary>
    private static int ExtractBrisaVoVersionNumber(string modelTag)
    {
        // ModelTag examples: "v06-BalancePlate2_980By500", "v10-BalancePlate3_986By505", etc.
        // Extract the segment between 'v' and the first '-' and parse it as int.
        if (!modelTag.StartsWith('v'))
        {
            // Case matters: the tag must start with lowercase 'v'.
            throw new FormatException($"BrisaVo ModelTag must start with 'v': '{modelTag}'");
        }

        var dashIndex = modelTag.IndexOf('-');
        if (dashIndex < 0)
        {
            throw new FormatException($"BrisaVo ModelTag must contain '-': '{modelTag}'");
        }

        // Leading zeros are allowed, so "v06-…" parses as 6.
        var versionStr = modelTag[1..dashIndex]; // skip 'v', stop at first '-'
        // int.TryParse without a culture uses the current culture; the digits in the shown tags
        // parse the same in any culture.
        if (!int.TryParse(versionStr, out var versionNumber))
        {
            throw new FormatException($"Cannot parse version number from BrisaVo ModelTag: '{modelTag}'");
        }

        return versionNumber;
    }

    // ---- BodiTrak helpers ----

    /// <summary>Expand the BodiTrak template for this kind with the given 6-hex string. Templates include the {H6} placeholder for substitution.</summary>
    public static string BodiTrakExpandTemplate(string modelTag, string hex6)
    {
        // Keys must match the tags made by KindForPressurePadSlot; "BT2-1625-500-710-455" is
        // matched whole, so it does not collide with "BT2-1625-500".
        var template = modelTag switch
        {
            "BT2-1632-500"     => "BT2-1632-500-{H6}-V#32#16#470#940",
            "BT2-1625-500"     => "BT2-1625-500-{H6}-V#25#16#470#730",
            "BT2-1625-500-710-455" => "BT2-1625-500-{H6}-V#25#16#455#710",
            "BT1627"           => "BT1627-1000-{H6}-V-27#16#448#756",
            "BT7510"           => "BT7510-{H6}#25#16#445#710",
            _ => throw new ArgumentOutOfRangeException(nameof(modelTag), $"Unknown BodiTrak model tag: '{modelTag}'"),
        };

        // Ordinal replacement swaps every "{H6}"; each template holds exactly one.
        return template.Replace("{H6}", hex6, StringComparison.Ordinal);
    }
}
