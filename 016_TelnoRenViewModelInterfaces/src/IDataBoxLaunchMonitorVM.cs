/*
 * Contract for the launch monitor data box. Almost every measurement is an IUnitValueVM typed by a
 * UnitsNet quantity, so angles, speeds, lengths and spin rates carry their units instead of bare
 * numbers. Alongside them sit the raw trajectory point lists, the LaunchMonitorData model, the
 * device type enums and TimeSpan timings. Has flags tell the view which groups hold values.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using UnitsNet;
using UnitsNet.Units;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using TelnoRen.ViewModel.Interfaces.DataBoxes;


namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxLaunchMonitorVM: IDataBoxVM
    {
        /// <summary>
        /// Measurements are settable, so an implementation can replace a whole IUnitValueVM.
        /// Bindings must follow the property rather than keep the old instance.
        /// </summary>
        IUnitValueVM<Angle> AttackAngle { get; set; }
        IUnitValueVM<RotationalSpeed> BackSpin { get; set; }
        IUnitValueVM<Angle> BallHorizontalAngle { get; set; }
        IUnitValueVM<Speed> BallSpeed { get; set; }
        IUnitValueVM<Angle> BallVerticalAngle { get; set; }
        IUnitValueVM<Length> Carry { get; set; }
        IUnitValueVM<Angle> ClubPath { get; set; }
        IUnitValueVM<Speed> ClubSpeed { get; set; }
        LaunchMonitorTypeEnum DeviceType { get; set; }
        IUnitValueVM<Angle> DynamicLoft { get; set; }
        IUnitValueVM<Angle> FaceAngle { get; set; }
        IUnitValueVM<Angle> FaceToPath { get; set; }
        string FlightTime { get; set; }
        /// <summary>
        /// HasBallTrajectoryData, HasClubData and HasTotalDistance are read-only to callers, while
        /// HasSpinData can be set from outside.
        /// </summary>
        bool HasBallTrajectoryData { get; }
        bool HasClubData { get; }
        bool HasSpinData { get; set; }
        bool HasTotalDistance { get; }
        /// <summary>
        /// Impact and TotalDuration are TimeSpans, whereas FlightTime is exposed only as a string.
        /// </summary>
        TimeSpan Impact { get; set; }
        IUnitValueVM<Angle> LandingHorizontalAngle { get; set; }
        IUnitValueVM<Speed> LandingSpeed { get; set; }
        IUnitValueVM<Length> LandingTotal { get; set; }
        IUnitValueVM<Angle> LandingVerticalAngle { get; set; }
        LaunchMonitorTypeEnum LaunchMonitorType { get; set; }
        IUnitValueVM<Length> MaxHeight { get; set; }
        LaunchMonitorData Model { get; set; }
        IUnitValueVM<Length> Roll { get; set; }
        IUnitValueVM<Length> Side { get; set; }
        IUnitValueVM<RotationalSpeed> SideSpin { get; set; }
        /// <summary>
        /// SmashFactor is the only measurement here that uses the non-generic IUnitValueVM rather
        /// than one typed by a UnitsNet quantity.
        /// </summary>
        IUnitValueVM SmashFactor { get; set; }
        IUnitValueVM<Angle> SpinAngle { get; set; }
        Transform SpinAxisTransform { get; set; }
        IUnitValueVM<RotationalSpeed> SpinRate { get; set; }
        IUnitValueVM<Angle> SwingPlaneHorizontal { get; set; }
        IUnitValueVM<Angle> SwingPlaneVertical { get; set; }
        TimeSpan TotalDuration { get; }
        string TrajectoryCurveClassification { get; set; }
        MelraLin.MotionCatalyst.DomainModel.UnitSystemType UnitSystem { get; }

        /// <summary>
        /// Both trajectory lists are nullable, so consumers must handle null as well as an empty
        /// list.
        /// </summary>
        IReadOnlyList<BallTrajectoryPoint>? BallTrajectoryPoints { get; set; }
        IReadOnlyList<ClubTrajectoryPoint>? ClubTrajectoryPoints { get; set; }
        /// <summary>
        /// Read-only graph data, the default value when there is no trajectory to plot.
        /// </summary>
        BallTrajectoryGraphData BallTrajectoryGraphData { get; }
        /// <summary>
        /// Mid and end labels for the trajectory graph, held as Length values like Carry and Roll.
        /// </summary>
        IUnitValueVM<Length> TrajectoryGraphEndLabel { get; set; }
        IUnitValueVM<Length> TrajectoryGraphMidLabel { get; set; }
        IClubPathVM ClubPathTab { get; }
    }
}
