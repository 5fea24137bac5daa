using System;
using System.Collections.Generic;

using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;

namespace MelraLin.Video.MVS;

/// <summary>
///     Pure helpers for selecting a camera ADC bit depth that corresponds to a required pixel format.
///     Kept free of SDK state so the selection logic is unit-testable in isolation.
/// </summary>
internal static class AdcBitDepthSelection {
    /// <summary>
    /// Maps a pixel format to the minimum ADC depth it needs; any format not listed as 10 or 12
    /// bit, including unknown ones, yields 8.
    /// </summary>
    public static int RequiredBitDepth(ImagePixelFormatEnum pixelFormat) {
        if (pixelFormat is
            ImagePixelFormatEnum.Mono12 or
            ImagePixelFormatEnum.Mono12_Packed or
            ImagePixelFormatEnum.BayerRG12 or
            ImagePixelFormatEnum.BayerGR12 or
            ImagePixelFormatEnum.BayerGB12 or
            ImagePixelFormatEnum.BayerBG12 or
            ImagePixelFormatEnum.BayerRG12_Packed or
            ImagePixelFormatEnum.BayerGR12_Packed or
            ImagePixelFormatEnum.BayerGB12_Packed or
            ImagePixelFormatEnum.BayerBG12_Packed or
            ImagePixelFormatEnum.BayerRG12p or
            ImagePixelFormatEnum.BayerGR12p or
            ImagePixelFormatEnum.BayerGB12p or
            ImagePixelFormatEnum.BayerBG12p or
            ImagePixelFormatEnum.BayerRG12Packed or
            ImagePixelFormatEnum.BayerGR12Packed or
            ImagePixelFormatEnum.BayerGB12Packed or
            ImagePixelFormatEnum.BayerBG12Packed) {
            return 12;
        }

        if (pixelFormat is
            ImagePixelFormatEnum.Mono10 or
            ImagePixelFormatEnum.Mono10_Packed or
            ImagePixelFormatEnum.BayerRG10 or
            ImagePixelFormatEnum.BayerGR10 or
            ImagePixelFormatEnum.BayerGB10 or
            ImagePixelFormatEnum.BayerBG10 or
            ImagePixelFormatEnum.BayerRG10_Packed or
            ImagePixelFormatEnum.BayerGR10_Packed or
            ImagePixelFormatEnum.BayerGB10_Packed or
            ImagePixelFormatEnum.BayerBG10_Packed or
            ImagePixelFormatEnum.BayerRG10p or
            ImagePixelFormatEnum.BayerGR10p or
            ImagePixelFormatEnum.BayerGB10p or
            ImagePixelFormatEnum.BayerBG10p) {
            return 10;
        }

        return 8;
    }

    public static bool IsEightBitFormat(ImagePixelFormatEnum pixelFormat)
        => pixelFormat == ImagePixelFormatEnum.Mono8 ||
           ImagePixelFormatExtensions.Bayer8Formats.Contains(pixelFormat);

    /// <summary>
    ///     Parses the bit depth (8, 10 or 12) from a camera ADC range enum entry name such as
    ///     <c>Range0[0,255]</c>, <c>Range0[0,1023]</c> or <c>Range0[0,4095]</c>. Returns <c>0</c> when unrecognized.
    /// </summary>
    public static int ParseEntryBitDepth(string entryName) {
        // A null name is treated as empty, which matches none of the checks and yields 0.
        string name = entryName ?? "";
        // Checked from widest to narrowest because a name can contain several digits;
        // "Range0[0,1023]" holds "10" but not "12", giving 10.
        if (name.Contains("12", StringComparison.Ordinal) || name.Contains("4095", StringComparison.Ordinal)) {
            return 12;
        }

        if (name.Contains("10", StringComparison.Ordinal)) {
            return 10;
        }

        // Matches a lone '8' digit or "255" anywhere, so any such name with no "12", "4095" or "10"
        // counts as 8-bit.
        if (name.Contains('8') || name.Contains("255", StringComparison.Ordinal)) {
            return 8;
        }

        return 0;
    }

    /// <summary>
    ///     Returns the camera ADC range entries that meet or exceed the required bit depth, ordered from the lowest
    ///     adequate bit depth upward (e.g. a 10-bit output selects the 10-bit range before the 12-bit range).
    /// </summary>
    public static List<(int BitDepth, uint Value, string EntryName)> Candidates(IEnumerable<(string EntryName, string Value)> entries, int requiredBitDepth) {
        // Empty input, or no entry deep enough, yields an empty list rather than an error.
        List<(int BitDepth, uint Value, string EntryName)> candidates = [];
        foreach ((string entryName, string value) in entries) {
            int bitDepth = ParseEntryBitDepth(entryName);
            // Entries with an unparsable value or a depth of 0 are dropped; with required depth
            // 10, entries at 8 are excluded, 10 and 12 kept.
            if (bitDepth >= requiredBitDepth && uint.TryParse(value, out uint raw)) {
                candidates.Add((bitDepth, raw, entryName));
            }
        }

        // List.Sort is unstable, so the order of entries with equal depth is not guaranteed.
        candidates.Sort((a, b) => a.BitDepth.CompareTo(b.BitDepth));
        return candidates;
    }
}
