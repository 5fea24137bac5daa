/*
 * Chooses a person-selection strategy from the activity, creating a new instance on every call.
 */
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.PersonPose.PersonSelectionStrategies;
using MelraLin.DomainModel.Core;

namespace MelraLin.Video.ML.Helpers;

public static class ActivityToPersonSelectionStrategyHelper
{
    public static IPersonSelectionStrategy ToSelectionStrategy(this ActivityEnum activity)
    {
        // The golf, basketball, hockey, F1, baseball and similar activities listed first get
        // CenteredPersonSelectionStrategy. Baseline, the two RapidPitchSpin variants and
        // SoftballPitching get ConfidencePersonSelectionStrategy. Any activity not listed throws
        // ArgumentOutOfRangeException, so each new activity needs a branch here.
        return activity switch
        {
            ActivityEnum.BasketballShoot or
                ActivityEnum.BasketballDribble or
                ActivityEnum.CorkscrewPitch or
                ActivityEnum.CricketBowl or
                ActivityEnum.GolfDriving_FO or
                ActivityEnum.GolfDriving_DTL or
                ActivityEnum.GolfChunk or
                ActivityEnum.GolfPowerSwing or
                ActivityEnum.GolfPutting or
                ActivityEnum.GolfPitching or
                ActivityEnum.GolfChipping or
                ActivityEnum.GolfSwinging or
                ActivityEnum.LawnMower or
                ActivityEnum.Baseball or
                ActivityEnum.BaseballPitching or
                ActivityEnum.Decathlon or
                ActivityEnum.F1RearThrottle or
                ActivityEnum.F1SideThrottle or
                ActivityEnum.F1RacingDriving or
                ActivityEnum.F1RacingDrivingWheel or
                ActivityEnum.HockeyShoot or
                ActivityEnum.HockeyDribble or
                ActivityEnum.HockeyPass or
                ActivityEnum.JunkBallPitch or
                ActivityEnum.NCAACatching =>
                new CenteredPersonSelectionStrategy(),
            ActivityEnum.Baseline or
                ActivityEnum.RapidPitchSpin or
                ActivityEnum.RapidPitchSpinFromSet or
                ActivityEnum.SoftballPitching =>
                new ConfidencePersonSelectionStrategy(),
            _ => throw new ArgumentOutOfRangeException(nameof(activity), activity, null)
        };
    }
}
