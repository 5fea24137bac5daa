/*
 * Factory methods that each build a new tone-map filter from a fixed mix of curve mode, exposure,
 * white point, highlight, shadow and contrast settings. Every call constructs a fresh object, so a
 * caller can change the returned filter without affecting later calls.
 * ToneMapPresetExtensions.ToFilter dispatches here and falls back to BalancedIndoor. K is 1.0 in
 * every preset.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX.Effects
{
    public static class ToneMapPresets
    {
        /// <summary>
        /// Also the fallback in ToFilter. Uses the Reinhard luma mode with exposure 1.00 and a mild
        /// contrast of 1.05 around pivot 0.45.
        /// </summary>
        public static VideoToneMapFilter BalancedIndoor()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.ReinhardLwhiteLuma,
                Exposure = 1.00f,
                WhitePoint = 4.0f,
                K = 1.0f,
                HighlightDesatStrength = 0.35f,
                HighlightCompress = 0.25f,
                ShadowBoost = 0.15f,
                GlobalContrast = 1.05f,
                GlobalPivot = 0.45f
            };
        }

        /// <summary>
        /// Shares the ACES mode with CinematicMatte but has higher exposure (1.20 vs 1.00),
        /// contrast and shadow boost, and lighter highlight compression (0.35 vs 0.40).
        /// </summary>
        public static VideoToneMapFilter PunchyHDR()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.AcesFitted,
                Exposure = 1.20f,
                WhitePoint = 5.0f,
                K = 1.0f,
                HighlightDesatStrength = 0.40f,
                HighlightCompress = 0.35f,
                ShadowBoost = 0.25f,
                GlobalContrast = 1.15f,
                GlobalPivot = 0.50f
            };
        }

        /// <summary>
        /// Highest global contrast of the set (1.20), with the lowest highlight desaturation among
        /// the Reinhard presets (0.25).
        /// </summary>
        public static VideoToneMapFilter VividPop()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.ReinhardLwhiteLuma,
                Exposure = 1.10f,
                WhitePoint = 4.5f,
                K = 1.0f,
                HighlightDesatStrength = 0.25f,
                HighlightCompress = 0.30f,
                ShadowBoost = 0.20f,
                GlobalContrast = 1.20f,
                GlobalPivot = 0.48f
            };
        }

        /// <summary>
        /// The only preset using NeutWallClip, with exposure just under 1 (0.95) and contrast 1.00.
        /// </summary>
        public static VideoToneMapFilter StudioGolf()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.NeutWallClip,
                Exposure = 0.95f,
                WhitePoint = 4.0f,
                K = 1.0f,
                HighlightDesatStrength = 0.30f,
                HighlightCompress = 0.20f,
                ShadowBoost = 0.10f,
                GlobalContrast = 1.00f,
                GlobalPivot = 0.45f
            };
        }

        /// <summary>
        /// Largest shadow boost of the set (0.35), combined with exposure 1.15 and white point 5.0.
        /// </summary>
        public static VideoToneMapFilter GarageMixed()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.ReinhardLwhiteLuma,
                Exposure = 1.15f,
                WhitePoint = 5.0f,
                K = 1.0f,
                HighlightDesatStrength = 0.35f,
                HighlightCompress = 0.30f,
                ShadowBoost = 0.35f,
                GlobalContrast = 1.10f,
                GlobalPivot = 0.50f
            };
        }

        /// <summary>
        /// The only BakingLab preset. It has the lowest exposure (0.90), shadow boost (0.05) and
        /// contrast (0.95) of the set, and the highest white point (6.0).
        /// </summary>
        public static VideoToneMapFilter SoftDaylight()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.BakingLab,
                Exposure = 0.90f,
                WhitePoint = 6.0f,
                K = 1.0f,
                HighlightDesatStrength = 0.20f,
                HighlightCompress = 0.15f,
                ShadowBoost = 0.05f,
                GlobalContrast = 0.95f,
                GlobalPivot = 0.45f
            };
        }

        /// <summary>
        /// Highest highlight desaturation (0.45) and compression (0.40) of the set, with the lowest
        /// pivot (0.42).
        /// </summary>
        public static VideoToneMapFilter CinematicMatte()
        {
            return new VideoToneMapFilter
            {
                Mode = VideoToneMapFilter.ToneMapMode.AcesFitted,
                Exposure = 1.00f,
                WhitePoint = 4.5f,
                K = 1.0f,
                HighlightDesatStrength = 0.45f,
                HighlightCompress = 0.40f,
                ShadowBoost = 0.15f,
                GlobalContrast = 1.08f,
                GlobalPivot = 0.42f
            };
        }
    }
}
