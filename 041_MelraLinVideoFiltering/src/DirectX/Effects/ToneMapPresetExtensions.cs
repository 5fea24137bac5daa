/*
 * Turns a stored tone-map preset choice into a newly built, configured filter by dispatching to
 * the matching factory method in ToneMapPresets.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX.Effects
{
    public static class ToneMapPresetExtensions
    {
        public static VideoToneMapFilter ToFilter(this VideoToneMapFilter.ToneMapPreset preset)
        {
            switch (preset)
            {
                case VideoToneMapFilter.ToneMapPreset.BalancedIndoor: return ToneMapPresets.BalancedIndoor();
                case VideoToneMapFilter.ToneMapPreset.PunchyHDR: return ToneMapPresets.PunchyHDR();
                case VideoToneMapFilter.ToneMapPreset.VividPop: return ToneMapPresets.VividPop();
                case VideoToneMapFilter.ToneMapPreset.StudioGolf: return ToneMapPresets.StudioGolf();
                case VideoToneMapFilter.ToneMapPreset.GarageMixed: return ToneMapPresets.GarageMixed();
                case VideoToneMapFilter.ToneMapPreset.SoftDaylight: return ToneMapPresets.SoftDaylight();
                case VideoToneMapFilter.ToneMapPreset.CinematicMatte: return ToneMapPresets.CinematicMatte();
                // Any value without its own case, including an undefined cast of the enum, falls
                // back to the BalancedIndoor settings instead of throwing.
                default: return ToneMapPresets.BalancedIndoor();
            }
        }
    }
}
