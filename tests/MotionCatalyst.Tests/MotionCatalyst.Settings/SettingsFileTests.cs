/*
 * Tests for the settings layer, which keeps one XML file per category in a folder. A SettingsModel
 * writes any missing files when it is built, and a second model built over the same folder reads
 * back what Save wrote. Single categories such as GeneralSettings and HardwareSettings can be
 * loaded on their own, with defaults when a file is missing or unreadable unless throwOnFailure is
 * set. Other tests pin down change-only saving, auto-save of nested values, culture-independent
 * number writing and the clamping of window scaling.
 */
using System.Globalization;
using System.Xml.Serialization;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Gui;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Video;
using Xunit;

namespace MotionCatalyst.Tests.Settings
{
    /// <summary>
    /// Settings files: each category is one XML file in the settings folder, loaded with defaults
    /// where a file is missing or broken, and written back on Save.
    /// </summary>
    public sealed class SettingsFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own empty
        /// temporary folder.
        /// </summary>
        private readonly SettingsTestDirectory _dir = new();

        /// <summary>
        /// Deletes the folder and everything the test wrote into it.
        /// </summary>
        public void Dispose() => _dir.Dispose();

        [Fact]
        public void A_new_folder_gets_one_file_per_category_and_saved_changes_load_back()
        {
            // throwOnFailure makes any load error surface as an exception, so a silent fallback to
            // defaults cannot hide a broken round trip.
            var model = new SettingsModel(_dir.Directory, throwOnFailure: true);

            // An empty folder ends up holding 15 XML files here, so building the model writes
            // every category file at once.
            Assert.Equal(15, _dir.Directory.GetFiles("*.xml").Length);

            var stationId = Guid.NewGuid();
            model.General.UseAxioForce = false;
            model.General.LastAppliedSettingsMigrationVersion = 7;
            model.Gui.ViewModePlayback = ViewMode.Compare;
            // Stores an ordering under the true key: the first list is FaceOn then DownTheLine,
            // and the second holds DownTheLine only.
            model.Gui.SaveSpecificOrdering(true, new[] { CameraAngleEnum.FaceOn, CameraAngleEnum.DownTheLine }, new[] { CameraAngleEnum.DownTheLine });
            model.Hardware.SensorPlateVersion = 1;
            model.Station.ActiveStationId = stationId;
            model.Station.Stations.Add(new StationSetting
            {
                Id = stationId,
                Name = "Bay 2",
                ForcePlateSlots =
                {
                    new PlateSlotAssignmentSetting { DeviceIdentifier = "4.A1", LayoutPositionId = null, Confidence = null },
                    new PlateSlotAssignmentSetting { DeviceIdentifier = "4.B2", LayoutPositionId = stationId, Confidence = PlateSlotAssignmentConfidence.StationOnly },
                },
            });
            // A calibration is keyed by the camera name and the station id together.
            model.StationCalibration.SetCalibration("cam-1", stationId, new ViewCalibration { IsCalibrated = true, VideoRotation = 90 });
            model.Save();

            var loaded = new SettingsModel(_dir.Directory, throwOnFailure: true);

            Assert.False(loaded.General.UseAxioForce);
            Assert.Equal(7, loaded.General.LastAppliedSettingsMigrationVersion);
            Assert.Equal(ViewMode.Compare, loaded.Gui.ViewModePlayback);
            // The ordering is asked for with the angles listed in the opposite order, and
            // DownTheLine comes back first.
            Assert.Equal(new[] { CameraAngleEnum.DownTheLine, CameraAngleEnum.FaceOn },
                loaded.Gui.GetSpecificOrdering(true, new[] { CameraAngleEnum.DownTheLine, CameraAngleEnum.FaceOn }));
            Assert.Equal(1, loaded.Hardware.SensorPlateVersion);
            var station = Assert.Single(loaded.Station.Stations);
            Assert.Equal(stationId, loaded.Station.ActiveStationId);
            Assert.Equal("Bay 2", station.Name);
            // Unset nullable values are left out of the file, so they come back as null, not as
            // Guid.Empty or Unknown.
            Assert.Null(station.ForcePlateSlots[0].LayoutPositionId);
            Assert.Null(station.ForcePlateSlots[0].Confidence);
            // The second slot had both nullable values set, so both are read back as they were
            // written.
            Assert.Equal(stationId, station.ForcePlateSlots[1].LayoutPositionId);
            Assert.Equal(PlateSlotAssignmentConfidence.StationOnly, station.ForcePlateSlots[1].Confidence);
            var calibration = loaded.StationCalibration.GetCalibration("cam-1", stationId);
            Assert.True(calibration.IsCalibrated);
            Assert.Equal(90, calibration.VideoRotation);
            // A station id that was never stored gives null, not an empty calibration.
            Assert.Null(loaded.StationCalibration.GetCalibration("cam-1", Guid.NewGuid()));
        }

        [Fact]
        public void A_missing_file_gives_defaults_and_the_first_save_creates_it_there()
        {
            var path = _dir.PathOf("GeneralSettings.xml");

            // Loading a missing file only builds defaults: nothing is written until Save is
            // called, and Save then writes to the path given to Load.
            var settings = GeneralSettings.Load(path);
            Assert.True(settings.UseAxioForce);
            Assert.False(File.Exists(path));

            settings.UseAxioForce = false;
            settings.Save();

            Assert.False(GeneralSettings.Load(path, throwOnFailure: true).UseAxioForce);
        }

        [Fact]
        public void A_broken_file_falls_back_to_defaults_unless_failures_are_to_be_thrown()
        {
            var path = _dir.PathOf("GeneralSettings.xml");
            // Truncated XML with a value that is not a bool, so the XML serializer cannot read it.
            File.WriteAllText(path, "<GeneralSettings><UseAxioForce>not a bool");

            // Without throwOnFailure the error is swallowed and the default, true, is returned.
            Assert.True(GeneralSettings.Load(path).UseAxioForce);
            Assert.ThrowsAny<InvalidOperationException>(() => GeneralSettings.Load(path, throwOnFailure: true));
        }

        [Fact]
        public void A_document_that_deserializes_to_nothing_is_refused()
        {
            // xsi:nil on the root makes the serializer return null instead of failing, and Load
            // turns that null into its own exception.
            using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\"?><GeneralSettings xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />"));

            Assert.Throws<SettingsFileDeserializationException>(() => GeneralSettings.Load(stream));
        }

        [Fact]
        public void UpdateAndSaveIfNeeded_saves_only_a_changed_value()
        {
            var path = _dir.PathOf("GeneralSettings.xml");
            var settings = GeneralSettings.Load(path);
            var saves = 0;
            settings.Saved += _ => saves++;

            // The default is already true, so the update reports false, raises no Saved event and
            // writes no file.
            Assert.False(settings.UpdateAndSaveIfNeeded(g => g.ForceVectors.ShowForceVectorsLive, true));
            Assert.Equal(0, saves);
            Assert.False(File.Exists(path));

            // A value that differs is set and saved once, and the file then holds false.
            Assert.True(settings.UpdateAndSaveIfNeeded(g => g.ForceVectors.ShowForceVectorsLive, false));
            Assert.Equal(1, saves);
            Assert.False(GeneralSettings.Load(path, throwOnFailure: true).ForceVectors.ShowForceVectorsLive);
        }

        [Fact]
        public void A_change_to_the_NI_settings_of_a_loaded_force_plate_is_saved()
        {
            var path = _dir.PathOf("HardwareSettings.xml");
            var hardware = HardwareSettings.Load(path);
            hardware.ForcePlates.Add(new ForcePlateDeviceSettings());
            hardware.Save();

            var loaded = HardwareSettings.Load(path, throwOnFailure: true);
            // After SetAutoSave, changing a value two levels down, inside a list item's NI9237
            // settings, writes the file with no Save call.
            loaded.SetAutoSave();
            loaded.ForcePlates[0].NI9237.SampleRate = 500;

            Assert.Equal(500, HardwareSettings.Load(path, throwOnFailure: true).ForcePlates[0].NI9237.SampleRate);
        }

        [Fact]
        public void A_fractional_gap_written_under_a_comma_decimal_culture_reads_back_unchanged()
        {
            var serializer = new XmlSerializer(typeof(DeviceLayoutSetting));
            var text = new StringWriter();
            // The culture is restored in finally so that a failing serialize cannot leave de-DE
            // set for other tests.
            var previous = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as the decimal separator, so a culture-dependent writer would
                // write 0.015 as "0,015".
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                serializer.Serialize(text, new DeviceLayoutSetting { Gap = UnitsNet.Length.FromMeters(0.015) });
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }

            // The text is read back under the restored culture, so a comma in it would not give
            // 0.015.
            var loaded = (DeviceLayoutSetting)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(0.015, loaded.Gap.Value.Meters, 9);
        }

        [Fact]
        public void The_stress_capture_settings_give_a_free_movement_capture_of_ten_seconds()
        {
            // The stress-test capture settings fix the free movement capture at ten seconds.
            Assert.Equal(TimeSpan.FromSeconds(10), new MotionCatalyst.Settings.Capture.CaptureSettingsStress().FreeMovementCaptureDuration);
        }

        /// <summary>
        /// Only the finite positive value is kept; zero, negatives, NaN and infinity are all stored
        /// as 1.0.
        /// </summary>
        [Theory]
        [InlineData(1.25, 1.25)]
        [InlineData(0, 1.0)]
        [InlineData(-1.5, 1.0)]
        [InlineData(double.NaN, 1.0)]
        [InlineData(double.PositiveInfinity, 1.0)]
        public void Window_scaling_that_would_collapse_the_window_is_stored_as_unscaled(double value, double stored)
        {
            var windows = new WindowSettings { WindowUserScaling = value };

            Assert.Equal(stored, windows.WindowUserScaling);
        }
    }
}
