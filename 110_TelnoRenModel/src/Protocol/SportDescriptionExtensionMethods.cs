/*
 * Converts a sport, given either as a SportDescription or as a SportEnum value, into the matching
 * Protocols value through a fixed one-to-one table. The SportDescription overload reads its Sport
 * property and hands it to the enum overload. Sports with no table entry raise
 * ProtocolNotSupportedException instead of falling back to a default protocol.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Protocol;

namespace TelnoRen.Model.Protocol
{
    public static class SportDescriptionExtensionMethods
    {
        /// <summary>
        /// Because this is an extension method, it can be called on a null reference. Reading
        /// sport.Sport then throws NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public static Protocols ToProtocols(this SportDescription sport)
        {
            return sport.Sport.ToProtocols();

        }
        /// <summary>
        /// Each named sport maps to exactly one protocol. NotSet maps to Protocols.NotSet instead
        /// of throwing, and Other maps to BowlingFreeVE2.
        /// </summary>
        public static Protocols ToProtocols(this SportEnum sport)
        {
            // A value outside the listed arms, such as an integer cast to SportEnum, reaches the
            // discard arm. The exception message includes that value.
            return sport switch
            {
                SportEnum.Bowling => Protocols.BowlingFreeComboGeneral,
                SportEnum.Golf => Protocols.GolfDriver,
                SportEnum.Skiing => Protocols.SkiingJump,
                SportEnum.Snowboarding => Protocols.SnowboardingJump,
                SportEnum.NotSet => Protocols.NotSet,
                SportEnum.Other => Protocols.BowlingFreeVE2,
                SportEnum.Tennis => Protocols.TennisForehand,
                SportEnum.Golfing => Protocols.GolfingBriteTix,
                SportEnum.Football => Protocols.FootballPass,
                SportEnum.Basebal => Protocols.BaseballPitch,
                SportEnum.PoleVand => Protocols.PoleVaultFreeCombo,
                SportEnum.TableTennis => Protocols.TableTennisExample,
                SportEnum.CrossCountry => Protocols.CrossCountrySkiing,
                SportEnum.PoleVault_Backup => Protocols.PoleVaultBackup,
                SportEnum.ShortTrack => Protocols.ShorttrackStarts,
                SportEnum.GolfPutting => Protocols.GolfPutting,
                SportEnum.GolfChipping => Protocols.GolfChipping,
                SportEnum.Hurdles => Protocols.HurdlesRunning,
                SportEnum.Throw => Protocols.ThrowAnalysis,
                SportEnum.Speed_Skating => Protocols.SpeedSkatingArms,
                SportEnum.Long_Track => Protocols.LongTrackStart,
                SportEnum.Vertical_Jump => Protocols.VerticalJump,
                SportEnum.Kayak_Canoe => Protocols.KayakStart,
                SportEnum.Cycling => Protocols.CyclingBacksideVIA,
                SportEnum.Rowing_Erg => Protocols.RowingErgomenter,
                SportEnum.Swimming => Protocols.SwimmingStarts,
                SportEnum.Foil => Protocols.FoilFencing,
                SportEnum.Epee => Protocols.EpeeFencing,
                SportEnum.Sabre => Protocols.SabreFencing,
                SportEnum.Boxing => Protocols.BoxingPunch,
                SportEnum.Volleyball => Protocols.VolleyballSpike,
                SportEnum.Basketball => Protocols.BasketballShot,
                SportEnum.Cricket => Protocols.CricketBowling,
                SportEnum.Javelin => Protocols.JavelinThrow,
                SportEnum.Sprint => Protocols.SprintStart,
                SportEnum.LongJump => Protocols.LongJumpTakeoff,
                SportEnum.HighJump => Protocols.HighJumpTakeoff,
                SportEnum.Weightlifting => Protocols.WeightliftingSnatch,
                SportEnum.Gymnastics => Protocols.GymnasticsLanding,
                SportEnum.Running => Protocols.RunningGait,
                SportEnum.Badminton => Protocols.BadmintonSmash,
                _ => throw new ProtocolNotSupportedException($"The sport {sport} does not have a corresponding protocol")
            };
        }
    }
}
