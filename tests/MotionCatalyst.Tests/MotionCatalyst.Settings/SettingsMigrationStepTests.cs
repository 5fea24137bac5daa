/*
 * Runs each settings migration step and the two catch-ups, LegacyStationPositionsMigration and
 * SensorPlateParticipationMigration, directly on an in-memory SettingsModel by calling Migrate or
 * Apply, without the manager. Settings are arranged with two helpers: AddActiveLayout adds a
 * layout and makes it the active one, and Plate builds a Torbetro force-plate row. Some tests run
 * a step twice to show it does not duplicate its result, and the catch-ups are expected to record
 * a done flag, so a second Apply leaves later edits alone.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Migration;
using MotionCatalyst.Settings.Migration.Steps;
using MotionCatalyst.Settings.Program;
using TelnoRen.Collect.HardwareVersions;
using Xunit;
using VideoSourceDebugCam = MelraLin.Collect.Core.Video.VideoSourceDebugCam;

namespace MotionCatalyst.Tests.Settings
{
    /// <summary>
    /// Each settings migration step and the two catch-ups, on settings held in memory.
    /// </summary>
    public sealed class SettingsMigrationStepTests : IDisposable
    {
        private readonly SettingsTestDirectory _dir = new();
        /// <summary>
        /// A fresh model for every test, since xUnit makes a new instance of the class per test.
        /// </summary>
        private readonly SettingsModel _model = new();

        public void Dispose() => _dir.Dispose();

        /// <summary>
        /// Adds a layout with a new id and makes it the active one, the starting point for every
        /// test that builds a station from a layout.
        /// </summary>
        private DeviceLayoutSetting AddActiveLayout()
        {
            var layout = new DeviceLayoutSetting { DeviceLayoutId = Guid.NewGuid() };
            _model.DeviceLayout.Layouts.Add(layout);
            _model.DeviceLayout.ActiveLayoutId = layout.DeviceLayoutId;
            return layout;
        }

        /// <summary>
        /// position defaults to Guid.Empty, which the legacy-position tests treat as a row without
        /// a position.
        /// </summary>
        private static ForcePlateSettings Plate(string identifier, Guid position = default, string name = null) =>
            new() { DeviceType = ForcePlateDeviceType.Torbetro, IdentifierInternal = identifier, LayoutDeviceId = position, Name = name };

        [Fact]
        public void A_step_class_must_be_named_after_its_version()
        {
            // The version is taken from the class name, so SettingsMigrationStepTo7 reports 7 and
            // a class whose name does not follow that pattern throws on construction.
            Assert.Equal(7, new SettingsMigrationStepTo7().Version);
            Assert.Throws<InvalidOperationException>(() => new MigrateSomething());
        }

        private sealed class MigrateSomething : SettingsMigrationStep
        {
            protected override void Execute(ISettingsModel settingsModel) { }
        }

        [Fact]
        public void Step1_removes_layouts_without_an_id()
        {
            var kept = AddActiveLayout();
            _model.DeviceLayout.Layouts.Add(new DeviceLayoutSetting { DeviceLayoutId = Guid.Empty, Name = "broken" });

            // The layout whose id is Guid.Empty is removed, and the remaining one is the same
            // instance as before.
            new SettingsMigrationStepTo1().Migrate(_model);

            Assert.Same(kept, Assert.Single(_model.DeviceLayout.Layouts));
        }

        /// <summary>
        /// 1 is kept as a known plate version, 0 stays 0, and the unknown 9999 is reset to 0.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, 0)]
        [InlineData(9999, 0)]
        public void Step1_resets_an_unknown_sensor_plate_version_so_the_user_detects_the_plate_again(int stored, int migrated)
        {
            _model.Hardware.SensorPlateVersion = stored;

            new SettingsMigrationStepTo1().Migrate(_model);

            Assert.Equal(migrated, _model.Hardware.SensorPlateVersion);
        }

        [Fact]
        public void Step2_moves_the_legacy_angle_orders_into_specific_orderings()
        {
            // The unknown 99 is dropped and the known angles keep their order; the left-handed
            // list holds only 99, so it gives no ordering and a single preference is expected.
            _model.Gui.DefaultVideoAnglesOrder = new[] { CameraAngleEnum.DownTheLine, (CameraAngleEnum)99, CameraAngleEnum.FaceOn };
            _model.Gui.DefaultVideoAnglesOrderLeftHanded = new[] { (CameraAngleEnum)99 };

            new SettingsMigrationStepTo2().Migrate(_model);

            var preference = Assert.Single(_model.Gui.SpecificAngleOrderings);
            Assert.False(preference.Key.IsLeftHanded);
            Assert.Equal(new[] { CameraAngleEnum.DownTheLine, CameraAngleEnum.FaceOn }, preference.PreferredOrder);
            // Both legacy arrays end up null, the left-handed one too although it held no known
            // angle; in the next test nothing is migrated and the array is kept.
            Assert.Null(_model.Gui.DefaultVideoAnglesOrder);
            Assert.Null(_model.Gui.DefaultVideoAnglesOrderLeftHanded);
        }

        [Fact]
        public void Step2_keeps_legacy_orders_that_hold_no_known_angle()
        {
            var legacy = new[] { (CameraAngleEnum)99 };
            _model.Gui.DefaultVideoAnglesOrder = legacy;

            new SettingsMigrationStepTo2().Migrate(_model);

            Assert.Empty(_model.Gui.SpecificAngleOrderings);
            // Assert.Same: the very same array instance is kept, not a copy.
            Assert.Same(legacy, _model.Gui.DefaultVideoAnglesOrder);
        }

#pragma warning disable CS0618 // the steps read the obsolete settings they migrate from
        [Fact]
        public void Step3_splits_the_display_toggles_into_live_and_playback()
        {
            var general = _model.General;
            general.ForceVectors.ShowForceVectors = true;
            general.ForceVectors.ShowForceVectorsLive = false;
            general.ForceVectors.ShowForceVectorsPlayback = false;
            general.PressureDistribution.ShowPressureDistribution = false;
            general.PressureDistribution.ShowPressureDistributionLive = true;
            general.PressureDistribution.ShowPressureDistributionPlayback = true;

            // The obsolete combined flag decides both split flags in either direction:
            // ShowForceVectors true turns its live and playback flags on, and
            // ShowPressureDistribution false turns its two flags off.
            new SettingsMigrationStepTo3().Migrate(_model);

            Assert.True(general.ForceVectors.ShowForceVectorsLive);
            Assert.True(general.ForceVectors.ShowForceVectorsPlayback);
            Assert.False(general.PressureDistribution.ShowPressureDistributionLive);
            Assert.False(general.PressureDistribution.ShowPressureDistributionPlayback);
        }

        [Fact]
        public void Step9_moves_every_older_clock_sync_mode_to_ntp()
        {
            _model.Hardware.SensorPlate.AxioForce.ClockSyncMode = AxioForceClockSyncMode.HardwareTimestamp;

            // Any older clock sync mode, here HardwareTimestamp, is expected to become NtpSync.
            new SettingsMigrationStepTo9().Migrate(_model);

            Assert.Equal(AxioForceClockSyncMode.NtpSync, _model.Hardware.SensorPlate.AxioForce.ClockSyncMode);
        }
#pragma warning restore CS0618

        [Fact]
        public void Step4_takes_the_encoder_profile_index_as_the_profile_id()
        {
            _model.Video.DefaultVideoEncoderProfileIndex = 3;

            // The stored index value is carried over unchanged as the profile id.
            new SettingsMigrationStepTo4().Migrate(_model);

            Assert.Equal(3, _model.Video.VideoEncoderProfileId);
        }

        [Fact]
        public void Step5_turns_AxioForce_on()
        {
            _model.General.UseAxioForce = false;

            new SettingsMigrationStepTo5().Migrate(_model);

            Assert.True(_model.General.UseAxioForce);
        }

        [Fact]
        public void Step6_makes_the_single_station_from_the_hardware_the_active_layout_and_the_calibrated_cameras()
        {
            _model.Hardware.SensorPlateVersion = 1;
            var layout = AddActiveLayout();
            layout.ForcePlates.Add(Plate("A1"));
            // A plate row with a null identifier is expected to be left out of the station's
            // identifiers.
            layout.ForcePlates.Add(Plate(null));
            layout.PressurePads.Add(new PressurePadSettings { DeviceType = PressurePadDeviceType.BrisaVo, IdentifierInternal = "P9" });
            // This layout is not the active one, so its plate "other" must not reach the station.
            _model.DeviceLayout.Layouts.Add(new DeviceLayoutSetting { DeviceLayoutId = Guid.NewGuid(), ForcePlates = { Plate("other") } });
            var calibration = new ViewCalibration { IsCalibrated = true };
            _model.Video.VideoSourcesDebugCam.Add(new VideoSourceDebugCam { Identifier = "cam-1", ViewCalibration = calibration });
            _model.Video.VideoSourcesDebugCam.Add(new VideoSourceDebugCam { Identifier = "cam-2" });

            new SettingsMigrationStepTo6().Migrate(_model);
            // Running the step a second time must still leave a single station.
            new SettingsMigrationStepTo6().Migrate(_model);

            var station = Assert.Single(_model.Station.Stations);
            Assert.Equal("Station 1", station.Name);
            Assert.Equal(1, station.SensorPlateVersion);
            Assert.Equal(layout.DeviceLayoutId, station.DeviceLayoutId);
            Assert.Null(station.Handedness);
            // Identifiers are expected with a prefix: "4." before the force plate's and "1."
            // before the pressure pad's.
            Assert.Equal(new[] { "4.A1" }, station.ForcePlateIdentifiers);
            Assert.Equal(new[] { "1.P9" }, station.PressurePadIdentifiers);
            Assert.Equal(station.Id, _model.Station.ActiveStationId);
            Assert.Equal(StationSwitchMode.Manual, _model.Station.SwitchMode);
            // The calibrated source's ViewCalibration is expected to be stored for the station as
            // the same instance; cam-2, set up without one, has no calibration for the station.
            Assert.Same(calibration, _model.StationCalibration.GetCalibration("cam-1", station.Id));
            Assert.Null(_model.StationCalibration.GetCalibration("cam-2", station.Id));
        }

        [Fact]
        public void Step7_turns_plate_identifiers_into_slots_where_a_station_has_none()
        {
            // fresh has identifiers but no slots and gets one Migrated slot per identifier, in
            // order; assigned already has a slot and is left as it is.
            var fresh = new StationSetting { ForcePlateIdentifiers = { "4.A1", "4.B2" } };
            var existingSlot = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.C3", Source = PlateSlotAssignmentSource.Manual };
            var assigned = new StationSetting { ForcePlateIdentifiers = { "4.C3" }, ForcePlateSlots = { existingSlot } };
            _model.Station.Stations.AddRange(new[] { fresh, assigned });

            new SettingsMigrationStepTo7().Migrate(_model);

            Assert.Equal(new[] { "4.A1", "4.B2" }, fresh.ForcePlateSlots.Select(s => s.DeviceIdentifier));
            Assert.All(fresh.ForcePlateSlots, s =>
            {
                Assert.Equal(PlateSlotAssignmentSource.Migrated, s.Source);
                Assert.Null(s.LayoutPositionId);
                // PositionName is an empty string, not null.
                Assert.Equal("", s.PositionName);
            });
            Assert.Same(existingSlot, Assert.Single(assigned.ForcePlateSlots));
        }

        [Fact]
        public void Step8_stamps_only_slots_that_were_never_assigned()
        {
            var earlier = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            var unstamped = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.A1" };
            var stamped = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.B2", AssignedAtUtc = earlier };
            _model.Station.Stations.Add(new StationSetting { ForcePlateSlots = { unstamped, stamped } });
            // before and the later UtcNow bound the time stamped on the unstamped slot; the slot
            // that already had a time keeps it.
            var before = DateTime.UtcNow;

            new SettingsMigrationStepTo8().Migrate(_model);

            Assert.InRange(unstamped.AssignedAtUtc, before, DateTime.UtcNow);
            Assert.Equal(earlier, stamped.AssignedAtUtc);
        }

        /// <summary>
        /// Returns one fixed instant, so the time the catch-up stamps can be compared exactly.
        /// </summary>
        private sealed class FixedTime(DateTimeOffset now) : TimeProvider
        {
            public override DateTimeOffset GetUtcNow() => now;
        }

        [Fact]
        public void Legacy_positions_without_an_active_layout_only_mark_the_catch_up_done()
        {
            // With no active layout the catch-up only sets LegacyStationPositionsSeeded and
            // creates no station.
            LegacyStationPositionsMigration.Apply(_model);

            Assert.True(_model.Station.LegacyStationPositionsSeeded);
            Assert.Empty(_model.Station.Stations);
        }

        [Fact]
        public void Legacy_positions_give_a_station_without_slots_the_layout_rows_as_positioned_slots()
        {
            var now = new DateTimeOffset(2025, 3, 4, 10, 0, 0, TimeSpan.Zero);
            var left = Guid.NewGuid();
            var layout = AddActiveLayout();
            layout.ForcePlates.Add(Plate("A1", left, "Left"));
            layout.ForcePlates.Add(Plate("X0"));   // a row without a position is not taken over
            var station = new StationSetting();
            _model.Station.Stations.Add(station);

            // The station has no layout and no slots, so the catch-up is expected to give it the
            // active layout and turn each positioned row into a slot carrying that row's position
            // id and name, stamped with the fixed time.
            LegacyStationPositionsMigration.Apply(_model, new FixedTime(now));

            Assert.Equal(layout.DeviceLayoutId, station.DeviceLayoutId);
            Assert.Equal(new[] { "4.A1" }, station.ForcePlateIdentifiers);
            var slot = Assert.Single(station.ForcePlateSlots);
            Assert.Equal(left, slot.LayoutPositionId);
            Assert.Equal("Left", slot.PositionName);
            Assert.Equal(now.UtcDateTime, slot.AssignedAtUtc);
            Assert.True(_model.Station.LegacyStationPositionsSeeded);

            // Once done, the catch-up leaves later changes alone.
            slot.LayoutPositionId = null;
            // LegacyStationPositionsSeeded is now true, so the cleared LayoutPositionId is
            // expected to stay null.
            LegacyStationPositionsMigration.Apply(_model, new FixedTime(now));
            Assert.Null(slot.LayoutPositionId);
        }

        [Fact]
        public void Legacy_positions_keep_manual_positions_and_give_no_position_to_two_devices()
        {
            Guid left = Guid.NewGuid(), right = Guid.NewGuid(), manual = Guid.NewGuid();
            var layout = AddActiveLayout();
            layout.ForcePlates.Add(Plate("A1", left, "Left"));
            layout.ForcePlates.Add(Plate("B2", Guid.NewGuid(), "Front"));
            layout.ForcePlates.Add(Plate("D4", right, "Right"));
            // The four slots cover the cases: a1 differs from its row only in case, b2 already has
            // a manual position, c3 already holds the Right position, and d4 matches the Right row
            // as well.
            var a1 = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.a1" };
            var b2 = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.B2", LayoutPositionId = manual, PositionName = "Mine" };
            var c3 = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.C3", LayoutPositionId = right, PositionName = "Right" };
            var d4 = new PlateSlotAssignmentSetting { DeviceIdentifier = "4.D4" };
            // The station already points at the active layout and already has its slots, so only
            // missing positions are filled in.
            var station = new StationSetting { DeviceLayoutId = layout.DeviceLayoutId, ForcePlateSlots = { a1, b2, c3, d4 } };
            _model.Station.Stations.Add(station);

            LegacyStationPositionsMigration.Apply(_model);

            Assert.Equal(left, a1.LayoutPositionId);      // matched without regard to case
            Assert.Equal("Left", a1.PositionName);
            Assert.Equal(manual, b2.LayoutPositionId);
            Assert.Equal("Mine", b2.PositionName);
            Assert.Null(d4.LayoutPositionId);             // its position is already C3's
        }

        [Fact]
        public void Legacy_positions_run_the_station_steps_first_when_there_is_no_station()
        {
            var left = Guid.NewGuid();
            var layout = AddActiveLayout();
            layout.ForcePlates.Add(Plate("A1", left, "Left"));

            // There is no station yet; the test expects the catch-up to create one with a
            // positioned, stamped slot, as steps 6 to 8 would.
            LegacyStationPositionsMigration.Apply(_model);

            var slot = Assert.Single(Assert.Single(_model.Station.Stations).ForcePlateSlots);
            Assert.Equal("4.A1", slot.DeviceIdentifier);
            Assert.Equal(left, slot.LayoutPositionId);
            // A slot with no AssignedAtUtc would hold the default value, so a set time shows the
            // stamping ran.
            Assert.NotEqual(default, slot.AssignedAtUtc);
        }

        /// <summary>
        /// 0 and the unknown 9999 count as no known plate and give Disabled; the known version 1
        /// leaves the setting null.
        /// </summary>
        [Theory]
        [InlineData(0, SensorPlateParticipationSetting.Disabled)]
        [InlineData(9999, SensorPlateParticipationSetting.Disabled)]
        [InlineData(1, null)]
        public void Sensor_plate_participation_is_switched_off_once_when_no_known_plate_is_set(int version, SensorPlateParticipationSetting? expected)
        {
            _model.Hardware.SensorPlateVersion = version;

            SensorPlateParticipationMigration.Apply(_model);

            Assert.Equal(expected, _model.Station.SensorPlateParticipation);
            // The done flag is set in every case, also when the setting was not changed.
            Assert.True(_model.Station.SensorPlateParticipationDefaultApplied);

            _model.Station.SensorPlateParticipation = SensorPlateParticipationSetting.Enabled;
            _model.Hardware.SensorPlateVersion = 0;
            // The later Enabled choice must survive a second Apply even with the plate version
            // back at 0, because the default has already been applied once.
            SensorPlateParticipationMigration.Apply(_model);
            Assert.Equal(SensorPlateParticipationSetting.Enabled, _model.Station.SensorPlateParticipation);
        }
    }
}
