using System.Collections.Generic;

namespace MelraLin.Video.Core
{
    /// <summary>
    /// Represents a standard illuminant color temperature preset used for white balance correction.
    /// </summary>
    public sealed class KelvinPreset
    {
        /// <summary>
        /// Common white balance presets.
        /// </summary>
        public static IReadOnlyList<KelvinPreset> StandardPresets { get; } = new[]
        {
            new KelvinPreset("Incandescent (2850K)", 2850.0f, "Warm indoor tungsten bulbs"),
            new KelvinPreset("Halogen (3200K)", 3200.0f, "Warm white studio lighting"),
            new KelvinPreset("Fluorescent (4000K)", 4000.0f, "Cool white office lighting"),
            new KelvinPreset("Flash/Daylight (5500K)", 5500.0f, "Outdoor noon sun or camera flash"),
            new KelvinPreset("Overcast (6500K)", 6500.0f, "D65 standard - cloudy daylight"),
            new KelvinPreset("Shade (7500K)", 7500.0f, "Open shade, cooler blue tone"),
            new KelvinPreset("Custom...", 6500.0f, "Specify custom Kelvin value", isCustom: true)
        };

        /// <summary>Human-readable display name, e.g. "Daylight (5500K)".</summary>
        public string DisplayName { get; init; }

        /// <summary>Correlated Color Temperature in Kelvin.</summary>
        public float Kelvin { get; init; }

        /// <summary>Short description for UI tooltips.</summary>
        public string Description { get; init; }

        /// <summary>True if this entry is a custom user-driven input rather than a fixed standard preset.</summary>
        public bool IsCustom { get; init; }

        /// <summary>Initializes a new instance of the <see cref="KelvinPreset"/> class.</summary>
        public KelvinPreset(string displayName, float kelvin, string description, bool isCustom = false)
        {
            // The presets are shared through a static list, so these values are set once here and
            // only changed through init, never after construction.
            DisplayName = displayName;
            // Kelvin is stored exactly as given; the custom entry starts at 6500 so it opens at
            // the same value as the overcast preset.
            Kelvin = kelvin;
            Description = description;
            // IsCustom, rather than the Kelvin value, separates the custom entry from the fixed
            // overcast preset, since both hold 6500.
            IsCustom = isCustom;
        }

        /// <inheritdoc/>
        public override string ToString() => DisplayName;
    }
}
