/*
 * Round-trips the older per-category XML settings through temporary files. Each test loads a
 * category from a path, changes it, saves it and loads it again. Missing, truncated and invalid
 * files are also fed in, to check that Load falls back to defaults and that a later Save writes a
 * readable file. Hardware and device-layout settings add nested force-plate entries, audio
 * devices, an auto-save mode and an active layout chosen by ID.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Win32.Audio;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.ProgramSettings.Video;
using TelnoRen.Services.Logging;
using ForcePlateSettings = TelnoRen.Model.ProgramSettings.Program.ForcePlateSettings;
using UnitsNet;
using Xunit;

namespace MotionCatalyst.Tests.ProgramSettings
{
    /// <summary>
    /// The older settings files (TelnoRen.Model.ProgramSettings): each category is one XML file, read
    /// with defaults where the file is missing or broken and written back on Save.
    /// </summary>
    public sealed class ProgramSettingsFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh, randomly named
        /// directory, which Dispose deletes recursively.
        /// </summary>
        private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("telnoren-settings-");

        public ProgramSettingsFileTests()
        {
            // Load and Save log their fallbacks; without Init the log would look for the install in the registry.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, new DirectoryInfo(Path.GetTempPath()), new DirectoryInfo(Path.GetTempPath())));
        }

        public void Dispose() => _dir.Delete(true);

        private string PathOf(string fileName) => Path.Combine(_dir.FullName, fileName);

        [Fact]
        public void A_missing_file_gives_defaults_and_the_first_save_creates_it_with_the_changes()
        {
            var path = PathOf("MailSettings.xml");

            // Loading a path that does not exist gives default values and must not create the
            // file; only Save writes it.
            var settings = MailSettings.Load(path);
            Assert.Equal(MailProvider.AnyService, settings.MailProvider);
            Assert.False(File.Exists(path));

            settings.MailProvider = MailProvider.Gmail;
            settings.Email = "coach@example.org";
            // The password goes in as plain text and is stored encrypted, so Password differs from
            // it later while GetDecryptedPassword restores it.
            settings.ChangeAndEncryptPassword("s3cret");
            settings.Save();

            // This overload takes the directory and must find MailSettings.xml in it, the same
            // file the path-based Save wrote.
            var loaded = MailSettings.Load(_dir);
            Assert.Equal(MailProvider.Gmail, loaded.MailProvider);
            Assert.Equal("coach@example.org", loaded.Email);
            Assert.NotEqual("s3cret", loaded.Password);
            Assert.Equal("s3cret", loaded.GetDecryptedPassword());
        }

        [Fact]
        public void A_broken_file_gives_defaults_and_save_overwrites_it()
        {
            var path = PathOf("MailSettings.xml");
            // A truncated document with an unclosed element cannot be parsed.
            File.WriteAllText(path, "<MailSettings><Email>");

            var settings = MailSettings.Load(path);
            Assert.Equal(MailProvider.AnyService, settings.MailProvider);
            // Email has no default, so it stays null after the fallback.
            Assert.Null(settings.Email);

            settings.Email = "front@example.org";
            settings.Save();

            Assert.Equal("front@example.org", MailSettings.Load(path).Email);
        }

        [Fact]
        public void The_dv_delay_travels_as_an_xs_duration_and_an_invalid_one_discards_the_file()
        {
            var path = PathOf("VideoCaptureSettings.xml");
            var settings = VideoCaptureSettings.Load(path);
            Assert.Equal(TimeSpan.FromMilliseconds(80), settings.DVDelay);

            settings.DVDelay = TimeSpan.FromMilliseconds(120);
            settings.PatchNvidiaSessionLimit = true;
            settings.Save();

            // The delay is stored as an XML Schema duration attribute, so 120 ms becomes PT0.12S.
            Assert.Contains("DVDelay=\"PT0.12S\"", File.ReadAllText(path));
            var loaded = VideoCaptureSettings.Load(path);
            Assert.Equal(TimeSpan.FromMilliseconds(120), loaded.DVDelay);
            Assert.True(loaded.PatchNvidiaSessionLimit);

            // Text that is not a valid duration makes the whole file unreadable. The other saved
            // value, PatchNvidiaSessionLimit, is lost with it and reverts to false.
            File.WriteAllText(path, File.ReadAllText(path).Replace("PT0.12S", "120 ms"));
            var fallback = VideoCaptureSettings.Load(path);
            Assert.Equal(TimeSpan.FromMilliseconds(80), fallback.DVDelay);
            Assert.False(fallback.PatchNvidiaSessionLimit);
        }

        [Fact]
        public void Hardware_settings_keep_devices_audio_choice_and_plate_version_across_save_and_load()
        {
            var path = PathOf("HardwareSettings.xml");
            var settings = HardwareSettings.Load(path);
            // Force-plate entries are keyed by an identifier made of a name and a device type.
            var plateId = new ForcePlateIdentifier("FP-1", ForcePlateDeviceType.NI9237);

            var plate = settings.GetOrCreateForcePlateSettings(plateId);
            plate.MaximumZeroSetWeight = 55;
            settings.AudioScreenCaptureDevice.Device = new AudioDevice("{0.0.1.00000000}.{mic}", "Microphone");
            settings.AudioTriggerDevice.DeviceID = "{0.0.1.00000000}.{mic}";
            // SensorPlateVersion is written under the element name MotionPlateVersion, as the
            // raw-file assertion shows.
            settings.SensorPlateVersion = 3;
            settings.Save();

            Assert.Contains("<MotionPlateVersion>3</MotionPlateVersion>", File.ReadAllText(path));
            var loaded = HardwareSettings.Load(path);
            Assert.Equal(3, loaded.SensorPlateVersion);
            Assert.Equal(55, loaded.GetForcePlateSettings(plateId).MaximumZeroSetWeight);
            Assert.Equal("Microphone", loaded.AudioScreenCaptureDevice.Device.Name);
            // The capture device is compared against the trigger's ID string, so both must keep
            // the same ID through the round trip.
            Assert.True(loaded.AudioScreenCaptureDevice.Device.Equals(loaded.AudioTriggerDevice.DeviceID));
        }

        [Fact]
        public void A_loaded_force_plate_saves_a_changed_ni_sample_rate_once_auto_save_is_on()
        {
            var path = PathOf("HardwareSettings.xml");
            var plateId = new ForcePlateIdentifier("FP-1", ForcePlateDeviceType.NI9237);
            var settings = HardwareSettings.Load(path);
            settings.GetOrCreateForcePlateSettings(plateId);
            settings.Save();

            var loaded = HardwareSettings.Load(path);
            // After SetAutoSave, changing a nested NI9237 value on a loaded plate writes the file
            // without an explicit Save, which the fresh Load below proves.
            loaded.SetAutoSave();
            loaded.GetForcePlateSettings(plateId).NI9237.SampleRate = 250;

            Assert.Equal(250, HardwareSettings.Load(path).GetForcePlateSettings(plateId).NI9237.SampleRate);
        }

        [Fact]
        public void A_device_layout_keeps_plate_positions_in_meters_and_the_active_layout_is_found_again()
        {
            var path = PathOf("DeviceLayoutSettings.xml");
            var settings = DeviceLayoutSettings.Load(path);
            var layoutId = Guid.NewGuid();
            // Anchor is given in centimetres and read back through AnchorX and AnchorY in metres:
            // 50 cm becomes 0.5 and -20 cm becomes -0.2.
            var plate = new ForcePlateSettings("Left plate")
            {
                Anchor = Length2d.FromCentimeters(50, -20),
                CenterPosition = Length2d.FromMeters(0.25, 1.5),
                Orientation = Angle.FromDegrees(90),
                Identifier = new ForcePlateIdentifier("FP-7", ForcePlateDeviceType.NI9237),
            };
            var layout = new DeviceLayoutSetting { DeviceLayoutId = layoutId, Name = "Bay" };
            layout.AddOrReplace(plate);
            settings.AddOrReplace(layout);
            settings.ActiveLayoutId = layoutId;

            Assert.Equal(0.5, plate.AnchorX, 9);
            Assert.Equal(-0.2, plate.AnchorY, 9);
            settings.Save();

            // The layout is found again through the saved ActiveLayoutId.
            var active = DeviceLayoutSettings.Load(path).GetActiveLayout();
            var loadedPlate = Assert.Single(active.ForcePlates);
            Assert.Equal("Bay", active.Name);
            Assert.Equal("Left plate", loadedPlate.Name);
            Assert.Equal(50, loadedPlate.Anchor.X.Centimeters, 6);
            Assert.Equal(-20, loadedPlate.Anchor.Y.Centimeters, 6);
            Assert.Equal(Length2d.FromMeters(0.25, 1.5), (Length2d)loadedPlate.CenterPosition);
            // Orientation comes back as a nullable angle, hence the Value access.
            Assert.Equal(90, loadedPlate.Orientation.Value.Degrees, 6);
            Assert.Equal("FP-7", loadedPlate.Identifier.Identifier);
        }
    }
}
