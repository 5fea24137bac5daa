/*
 * Maps an activity value to an icon resource in the application's resources by choosing a key
 * string per activity, appending an optional suffix from the binding parameter, and looking that
 * key up with FindResource. Activities with no arm of their own use the activity-select icon key.
 * The left and right baseball variants share their batting and pitching keys.
 */
using MelraLin.DomainModel.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelraLin.WpfFramework.Converters
{
    public sealed class ActivityToIconResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-activity value becomes default(ActivityEnum), the enum's zero value,
            // which then matches whichever arm holds that value or else the fallback.
            var activityValue = value as ActivityEnum? ?? default;

            var key = activityValue switch
            {
                ActivityEnum.ActivitySelect => "2021ActivitySelectIcon",

                ActivityEnum.Golf_BriteTix => "2022GolfSwing",
                ActivityEnum.Golf_Puttings => "2025GolfPutt",
                ActivityEnum.Golf_Drills => "2025GolfDrill",

                ActivityEnum.Baseball_BriteTix_L => "2022BaseballBatting",
                ActivityEnum.Baseball_Throw_L => "2024BaseballPitching",
                ActivityEnum.Baseball_BriteTix_R => "2022BaseballBatting",
                ActivityEnum.Baseball_Throw_R => "2024BaseballPitching",

                ActivityEnum.CounterMovementJump => "2021CounterMovementJump",
                ActivityEnum.SquatJumpTest => "2021SquatJump",
                ActivityEnum.IsometricMidThighPull => "2021IsometricMidThighPull",
                ActivityEnum.RepeatedHops => "2021RepeatedHops",

                ActivityEnum.StaticBalance => "2021StaticBalance",
                ActivityEnum.DynamicBalance => "2021DynamicBalance",

                ActivityEnum.UpperBodyPlank => "2021UpperBodyPlank",
                ActivityEnum.PushUp => "2021PushUp",
                ActivityEnum.PlyoPushUp => "2021PlyoPushUp",

                ActivityEnum.FreeMovement => "2022FreeMovement",
                ActivityEnum.SkiJump => "2022SkiJump",

                ActivityEnum.Squats => "2022Squat",
                ActivityEnum.DeadLift => "2022Deadlift",
                ActivityEnum.Cleans => "2022Clean",
                ActivityEnum.Snatches => "2022Snatch",

                ActivityEnum.SideStep => "2022LoadedJumps",
                ActivityEnum.DropLanding => "2022DropLanding",
                ActivityEnum.DropJump => "2022DropJump",

                ActivityEnum.LateralBoundOnOff => "2022LateralBoundOnOff",
                ActivityEnum.LateralBoundOffOnOff => "2022LateralBoundOffOnOff",
                ActivityEnum.LateralBoundOnOffOn => "2022LateralBoundOnOffOn",

                _ => "2021ActivitySelectIcon"
            };


            // The parameter acts as a key suffix: Golf_Drills with parameter "Small" looks up
            // "2025GolfDrillSmall". A null parameter appends nothing. FindResource throws if no
            // resource has the built key.
            return Application.Current.FindResource(key + (parameter?.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The incoming value is ignored, so a two-way binding always writes ActivitySelect
            // back.
            return ActivityEnum.ActivitySelect;
        }
    }
}
