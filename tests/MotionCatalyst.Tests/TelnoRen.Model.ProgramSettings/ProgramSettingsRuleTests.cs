/*
 * Checks rules of the older settings objects in memory. These are when MailSettings count as
 * valid, and how HardwareSettings keeps force-plate entries unique by identifier. They also cover
 * how DeviceLayoutSettings adds, replaces and finds the active layout, the values DebugSettings
 * gives for the custom pressure filter, and how a layout plate's device type follows its
 * identifier.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using Xunit;

namespace MotionCatalyst.Tests.ProgramSettings
{
    /// <summary>
    /// Rules held by the older settings classes: when mail settings may send, one settings entry per
    /// device, the active device layout, and the custom pressure filter values.
    /// </summary>
    public sealed class ProgramSettingsRuleTests
    {
        public ProgramSettingsRuleTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, new DirectoryInfo(Path.GetTempPath()), new DirectoryInfo(Path.GetTempPath())));
        }

        [Theory]
        [InlineData(MailProvider.AnyService, null, null, true)]
        [InlineData(MailProvider.Gmail, null, null, false)]
        [InlineData(MailProvider.Gmail, "coach@example.org", null, false)]
        [InlineData(MailProvider.Gmail, "coach@example.org", "s3cret", true)]
        [InlineData(MailProvider.Manual, null, "s3cret", false)]
        public void Mail_settings_are_valid_for_any_service_or_with_an_email_and_a_password(MailProvider provider, string email, string password, bool valid)
        {
            // AnyService is valid with no email or password, Gmail needs both, and Manual with a
            // password but no email is not valid.
            var settings = new MailSettings { MailProvider = provider, Email = email };
            if (password != null)
            {
                // The password enters only through ChangeAndEncryptPassword, so IsValid sees the
                // encrypted form.
                settings.ChangeAndEncryptPassword(password);
            }

            Assert.Equal(valid, settings.IsValid);
        }

        [Fact]
        public void A_password_that_does_not_decrypt_reads_as_empty_and_leaves_the_mail_settings_invalid()
        {
            // Setting Password directly stores text that is not a valid encrypted value.
            var settings = new MailSettings { MailProvider = MailProvider.Gmail, Email = "coach@example.org", Password = "not an encrypted text" };

            // A failed decryption yields an empty string instead of throwing, which leaves the
            // Gmail settings without a usable password.
            Assert.Equal(string.Empty, settings.GetDecryptedPassword());
            Assert.False(settings.IsValid);
        }

        [Fact]
        public void Hardware_settings_hold_one_entry_per_force_plate_and_a_missing_or_doubled_one_throws()
        {
            var settings = new HardwareSettings();
            var plateId = new ForcePlateIdentifier("FP-1", ForcePlateDeviceType.NI9237);

            // Asking for an unknown plate throws; only GetOrCreateForcePlateSettings adds one.
            Assert.Throws<ArgumentException>(() => settings.GetForcePlateSettings(plateId));
            var created = settings.GetOrCreateForcePlateSettings(plateId);
            // A second GetOrCreate call returns the same instance instead of adding another entry.
            Assert.Same(created, settings.GetOrCreateForcePlateSettings(plateId));
            Assert.Same(created, settings.GetForcePlateSettings(plateId));
            Assert.Single(settings.ForcePlates);

            // Adding a second entry with the same identifier straight into the list makes the
            // lookup throw instead of picking one of them.
            settings.ForcePlates.Add(new ForcePlateDeviceSettings(plateId));
            Assert.Throws<ArgumentException>(() => settings.GetOrCreateForcePlateSettings(plateId));

            // Remove clears every entry with that identifier, here both of them.
            settings.Remove(plateId);
            Assert.Empty(settings.ForcePlates);
        }

        [Fact]
        public void The_active_layout_is_the_one_with_the_active_id_and_a_missing_one_throws_only_on_get()
        {
            var settings = new DeviceLayoutSettings();
            var first = new DeviceLayoutSetting { DeviceLayoutId = Guid.NewGuid(), Name = "First" };
            var second = new DeviceLayoutSetting { DeviceLayoutId = Guid.NewGuid(), Name = "Second" };
            settings.AddIfNotExists(first);
            settings.AddIfNotExists(second);
            // AddIfNotExists keeps the layout already stored for an ID and drops this one.
            settings.AddIfNotExists(new DeviceLayoutSetting { DeviceLayoutId = first.DeviceLayoutId, Name = "Ignored" });

            settings.ActiveLayoutId = second.DeviceLayoutId;
            Assert.Same(second, settings.GetActiveLayout());

            // AddOrReplace swaps the stored layout for the same ID, so the count stays 2 and the
            // active lookup sees the new name.
            settings.AddOrReplace(new DeviceLayoutSetting { DeviceLayoutId = first.DeviceLayoutId, Name = "Replaced" });
            settings.ActiveLayoutId = first.DeviceLayoutId;
            Assert.Equal("Replaced", settings.GetActiveLayout().Name);
            Assert.Equal(2, settings.Layouts.Count);

            // For an ID that no layout has, TryGetActiveLayout returns null while GetActiveLayout
            // throws DeviceLayoutNotFoundException.
            settings.ActiveLayoutId = Guid.NewGuid();
            Assert.Null(settings.TryGetActiveLayout());
            Assert.Throws<DeviceLayoutNotFoundException>(() => settings.GetActiveLayout());
        }

        [Fact]
        public void The_custom_pressure_filter_gives_its_four_values_in_index_order_and_none_for_no_filter()
        {
            var settings = new DebugSettings();
            // The four parameters go in as one array, in index order.
            settings.AreaNoiseFilter2D = new AreaNoiseFilter2DParameters(new[] { 150.0, 1200.0, 2.0, 0.04 });

            Assert.Null(settings.GetCustomFilterSettings(PressureDataFilterType.None));
            var values = settings.GetCustomFilterSettings(PressureDataFilterType.AreaNoiseFilter2D);
            Assert.Equal(new[] { 150.0, 1200.0, 2.0, 0.04 }, values);
            // IndexT2 selects the second value, 1200.
            Assert.Equal(1200.0, values[AreaNoiseFilter2DParameters.IndexT2]);
        }

        [Fact]
        public void Clearing_a_layout_plate_identifier_resets_its_device_type_to_none()
        {
            var plate = new TelnoRen.Model.ProgramSettings.Program.ForcePlateSettings("Left")
            {
                Identifier = new ForcePlateIdentifier("FP-7", ForcePlateDeviceType.NI9237),
            };

            // Clearing the identifier also resets the stored device type.
            plate.Identifier = null;

            Assert.Equal(ForcePlateDeviceType.None, plate.DeviceType);
            Assert.Null(plate.IdentifierInternal);
        }
    }
}
