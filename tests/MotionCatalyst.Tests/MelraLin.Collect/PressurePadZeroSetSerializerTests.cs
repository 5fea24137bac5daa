using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using Xunit;

namespace MotionCatalyst.Tests.Collect
{
    /// <summary>
    /// The pressure pad zero-set frame (baseline) written to and read back from a stream or file.
    /// </summary>
    public class PressurePadZeroSetSerializerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "h035_zeroset_" + Guid.NewGuid().ToString("N"));

        private static readonly PressurePadIdentifier Pad = new("12.5-7.00-1", PressurePadDeviceType.BrisaVo);

        public PressurePadZeroSetSerializerTests()
        {
            // The serializer logs through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>A 3 x 4 frame whose every cell differs, so any row/column mix-up shows.</summary>
        private static int[,] Frame()
        {
            var frame = new int[3, 4];
            for (var r = 0; r < 3; r++)
                for (var c = 0; c < 4; c++)
                    frame[r, c] = 100 * r + c;
            return frame;
        }

        [Fact]
        public void A_frame_written_to_a_stream_reads_back_cell_for_cell()
        {
            using var stream = new MemoryStream();
            PressurePadZeroSetSerializer.SaveBaselineToStream(stream, Pad, Frame(), BaselineCaptureMode.Manual);
            stream.Position = 0;

            var loaded = PressurePadZeroSetSerializer.LoadBaselineFromStream(stream, Pad);

            Assert.Equal(Frame(), loaded);
        }

        [Theory]
        [InlineData("12.5-7.00-1", PressurePadDeviceType.T7, false)] // another device type
        [InlineData("99-7.00-1", PressurePadDeviceType.BrisaVo, false)] // another pad
        [InlineData("12.5-7.00-1", PressurePadDeviceType.BrisaVo, true)]
        public void A_frame_is_only_given_to_the_pad_it_was_taken_from(string id, PressurePadDeviceType type, bool decoded)
        {
            using var stream = new MemoryStream();
            PressurePadZeroSetSerializer.SaveBaselineToStream(stream, Pad, Frame(), BaselineCaptureMode.Auto);
            stream.Position = 0;

            var loaded = PressurePadZeroSetSerializer.LoadBaselineFromStream(stream, new PressurePadIdentifier(id, type));

            Assert.Equal(decoded, loaded != null);
        }

        [Fact]
        public void The_pad_identifier_is_matched_without_regard_to_letter_case()
        {
            var pad = new PressurePadIdentifier("SN-ab", PressurePadDeviceType.Zebris);
            using var stream = new MemoryStream();
            PressurePadZeroSetSerializer.SaveBaselineToStream(stream, pad, Frame(), BaselineCaptureMode.Auto);
            stream.Position = 0;

            var loaded = PressurePadZeroSetSerializer.LoadBaselineFromStream(stream, new PressurePadIdentifier("sn-AB", PressurePadDeviceType.Zebris));

            Assert.Equal(Frame(), loaded);
        }

        [Fact]
        public void A_frame_whose_declared_size_does_not_match_its_cells_is_rejected()
        {
            var data = new PressureZeroSetSerializationData
            {
                SerializationVersion = 1,
                DeviceIdentifier = Pad.Identifier,
                DeviceType = (int)Pad.Type,
                Rows = 3,
                Columns = 4,
                BaselineData = new int[11],
            };
            using var stream = new MemoryStream();
            ProtoBuf.Serializer.Serialize(stream, data);
            stream.Position = 0;

            Assert.Throws<InvalidOperationException>(() => PressurePadZeroSetSerializer.LoadBaselineFromStream(stream, Pad));
        }

        [Fact]
        public void An_empty_frame_is_not_written()
        {
            using var stream = new MemoryStream();

            Assert.Throws<ArgumentException>(() =>
                PressurePadZeroSetSerializer.SaveBaselineToStream(stream, Pad, new int[0, 4], BaselineCaptureMode.Manual));
            Assert.Equal(0, stream.Length);
        }

        [Fact]
        public void A_saved_file_is_named_after_the_pad_and_reads_back_with_its_capture_details()
        {
            var path = PressurePadZeroSetSerializer.SaveBaselineToFile(Pad, Frame(), BaselineCaptureMode.Manual, _dir, "plate empty");

            // "type.identifier" with the dots replaced, so the name carries no extra extension.
            Assert.Equal(Path.Combine(_dir, "1_12_5-7_00-1.pbuf"), path);
            Assert.True(PressurePadZeroSetSerializer.BaselineFileExists(Pad, _dir));
            Assert.Equal(Frame(), PressurePadZeroSetSerializer.LoadBaselineFromFile(Pad, _dir));
            var metadata = PressurePadZeroSetSerializer.LoadBaselineMetadata(Pad, _dir);
            Assert.Equal((int)BaselineCaptureMode.Manual, metadata!.ZeroSetType);
            Assert.Equal("plate empty", metadata.CaptureMetadata);

            Assert.True(PressurePadZeroSetSerializer.DeleteBaselineFile(Pad, _dir));
            Assert.False(PressurePadZeroSetSerializer.BaselineFileExists(Pad, _dir));
            Assert.Null(PressurePadZeroSetSerializer.LoadBaselineFromFile(Pad, _dir));
        }

        [Fact]
        public void A_damaged_file_reads_as_no_frame_and_is_removed()
        {
            Directory.CreateDirectory(_dir);
            var path = Path.Combine(_dir, "1_12_5-7_00-1.pbuf");
            File.WriteAllBytes(path, [0xFF, 0xFF, 0xFF, 0xFF, 0x0F]);

            Assert.Null(PressurePadZeroSetSerializer.LoadBaselineFromFile(Pad, _dir));
            Assert.False(File.Exists(path));
        }
    }
}
