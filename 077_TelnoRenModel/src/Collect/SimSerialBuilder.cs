using System;
using System.Globalization;
using MelraLin.Collect.Core.PressurePad.BrisaVo;

namespace TelnoRen.Model.Collect;

/// <summary>Pure builder: constructs a simulated serial string from a <see cref="SimDeviceKind"/> using hard-coded per-family templates.</summary>
public static class SimSerialBuilder
{
    /// <summary>Build a simulated serial string for the given <paramref name="kind"/>.</summary>
    /// <param name="kind">Device family + ModelTag identity.</param>
    /// <param name="randomBytes">Provides 4 raw random bytes per call.</param>
    public static string Build(SimDeviceKind kind, Func<byte[]> randomBytes)
    {
        // Each family consumes randomBytes a different number of times: one call for Legacy,
        // Torbetro, AxioForce and BodiTrak; two for combined BrisaVo; one for single-id BrisaVo.
        return kind.Family switch
        {
            "Torbetro" => BuildTorbetroSerial(kind, randomBytes),
            "AxioForce" => BuildAxioForceSerial(kind, randomBytes),
            "BrisaVo" => BuildBrisaVoSerial(kind, randomBytes),
            "BodiTrak" => BuildBodiTrakSerial(kind, randomBytes),
            "Legacy" => BuildLegacySerial(kind, randomBytes),
            _ => throw new ArgumentOutOfRangeException(nameof(kind), $"Unsupported device family: '{kind.Family}'"),
        };
    }

    // ---- per-family builders ----

    private static string BuildLegacySerial(SimDeviceKind kind, Func<byte[]> randomBytes)
    {
        // Legacy tags are class type names, so the serial is that name plus a dash and eight
        // uppercase hex digits.
        return $"{kind.ModelTag}-{Hex8(randomBytes)}";
    }

    private static string BuildTorbetroSerial(SimDeviceKind kind, Func<byte[]> randomBytes)
    {
        var hex8Upper = Hex8(randomBytes);

        // Split ModelTag on last 'x' preceded by '-': e.g.
        // "FP9850D-06-PT-2000-980x500" → prefix: "FP9850D-06-PT-2000", sizes: "980x500"
        if (kind.ModelTag.StartsWith("Baseball-", StringComparison.Ordinal))
        {
            // Baseball tags carry only the sizes after the fixed prefix, e.g. "Baseball-980x500"
            // gives "…•FP-Baseball•980x500".
            var baseballSizes = kind.ModelTag.Substring("Baseball-".Length);
            return $"{hex8Upper}•FP-Baseball•{baseballSizes}";
        }

        string prefix, sizes;
        // Multi tags are stripped of "Multi-" before splitting, so the serial keeps the generated
        // "FP…D-06-PT-2000" prefix without the marker.
        if (kind.ModelTag.StartsWith("Multi-", StringComparison.Ordinal))
        {
            (prefix, sizes) = SplitTorbetroModelTagBody(kind.ModelTag.Substring("Multi-".Length));
            return $"{hex8Upper}•{prefix}•{sizes}";
        }

        (prefix, sizes) = SplitTorbetroModelTagBody(kind.ModelTag);
        return $"{hex8Upper}•{prefix}•{sizes}";
    }

    /// <summary>Split "<prefix>-<W>x<H>" into (prefix, "<W>x<H>"). Finds the last 'x' and last '-' preceding it.</summary>
    private static (string prefix, string sizes) SplitTorbetroModelTagBody(string body)
    {
        // e.g. "FP9850D-06-PT-2000-980x500"
        var xIndex = body.LastIndexOf('x');
        // A tag with no 'x' or no '-' before it is rejected with FormatException rather than
        // yielding a serial missing its size segment.
        if (xIndex < 0)
        {
            throw new System.FormatException($"Torbetro ModelTag has no 'x' in dims: '{body}'");
        }

        // Searching backward from the 'x' means dashes inside the prefix do not matter;
        // "A-B-980x500" splits into "A-B" and "980x500".
        var dashIndex = body.LastIndexOf('-', xIndex);
        if (dashIndex < 0)
        {
            throw new System.FormatException($"Torbetro ModelTag has no '-' before dims: '{body}'");
        }

        var prefix = body.Substring(0, dashIndex);
        var sizes = body.Substring(dashIndex + 1);
        return (prefix, sizes);
    }

    private static string BuildAxioForceSerial(SimDeviceKind kind, Func<byte[]> randomBytes)
    {
        var hex8Upper = Hex8(randomBytes);
        var typeByte = SimEncodingSpec.AxioForceTypeByte(kind.ModelTag);
        // The type byte is formatted as two hex digits, so "Standard" gives "07." followed by
        // eight hex digits.
        return $"{typeByte:X2}.{hex8Upper}";
    }

    private static string BuildBrisaVoSerial(SimDeviceKind kind, Func<byte[]> randomBytes)
    {
        if (SimEncodingSpec.IsBrisaVoCombined(kind.ModelTag))
        {
            // Combined firmware id: two ids built from random values, joined into one identifier.
            var productId = SimEncodingSpec.BrisaVoModelTagToProductId(kind.ModelTag);
            // Each RandomInt call draws a fresh set of bytes, so the two ids differ unless the
            // source repeats.
            var val1 = RandomInt(randomBytes);
            var val2 = RandomInt(randomBytes);
            var id1 = BrisaVoFirmwareIdentifierParser.IdFromDevice(val1, 7.0, productId);
            var id2 = BrisaVoFirmwareIdentifierParser.IdFromDevice(val2, 7.0, productId);
            return BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(new[] { id1, id2 }).Identifier;
        }

        var suffix = SimEncodingSpec.BrisaVoSingleIdSuffix(kind.ModelTag);
        // The suffix is kept verbatim and a random decimal prefix is put in front, e.g. prefix 42
        // and "23123-5-0" give "4223123-5-0".
        var prefix = BoundedSerialPrefix(suffix, randomBytes);
        return $"{prefix}{suffix}";
    }

    private static string BuildBodiTrakSerial(SimDeviceKind kind, Func<byte[]> randomBytes)
    {
        var hex6Lower = Hex6(randomBytes);
        return SimEncodingSpec.BodiTrakExpandTemplate(kind.ModelTag, hex6Lower);
    }

    // ---- random byte helpers ----

    /// <summary>Produce 4 bytes as uppercase hex with zero-padding: "XXYYZZWW".</summary>
    private static string Hex8(Func<byte[]> randomBytes)
    {
        // randomBytes must return at least four bytes; a shorter array throws
        // IndexOutOfRangeException.
        var b = randomBytes();
        return $"{b[0]:X2}{b[1]:X2}{b[2]:X2}{b[3]:X2}";
    }

    /// <summary>Produce 3 bytes as uppercase hex with zero-padding: "XXYYZZ".</summary>
    private static string Hex6(Func<byte[]> randomBytes)
    {
        var b = randomBytes();
        return $"{b[0]:X2}{b[1]:X2}{b[2]:X2}";
    }

    /// <summary>Produce a non-negative int from random bytes (abs of first 4 bytes as signed int).</summary>
    private static int RandomInt(Func<byte[]> randomBytes)
    {
        var b = randomBytes();
        // Math.Abs throws OverflowException when the four bytes read as int.MinValue.
        return Math.Abs(BitConverter.ToInt32(b, 0));
    }

    /// <summary>Returns a prefix integer P such that <c>P + suffix</c> fits in signed Int32 (&lt;= 2,147,483,647).</summary>
    private static int BoundedSerialPrefix(string suffix, Func<byte[]> randomBytes)
    {
        // Only the part before the first '-' counts for the bound; "64547-7-0" gives 64547 with
        // five digits.
        var dashIdx = suffix.IndexOf('-');
        var suffixNumericStr = dashIdx < 0 ? suffix : suffix.Substring(0, dashIdx);
        var suffixValue = long.Parse(suffixNumericStr, CultureInfo.InvariantCulture);
        var bufferDigits = 1L;
        for (var i = 0; i < suffixNumericStr.Length; i++) { bufferDigits *= 10L; }

        // Prepending P multiplies it by 10^digits, so P*100000 + 64547 <= 2147483647 gives
        // maxPrefix = 21474.
        var maxPrefix = (2_147_483_647L - suffixValue) / bufferDigits;
        // A suffix too long to fit still yields prefix 1 instead of a zero modulus.
        if (maxPrefix < 1L) { maxPrefix = 1L; }

        var raw = RandomInt(randomBytes);
        // raw is non-negative, so the result always falls within 1..maxPrefix and never reaches
        // zero.
        var prefix = (raw % maxPrefix) + 1; // 1..maxPrefix
        return (int)prefix;
    }
}
