/*
 * Writes pressure pad recordings through TakeDataFilesService into a temporary folder and reads
 * them back. It checks the file name, the samples and the settings that survive the round trip. A
 * second test writes files by hand with protobuf-net in the layout that OldPressureFile describes,
 * using a chosen serialization version. It then checks how reading corrects unit, scale and
 * orientation for the pad type and handedness given at read time. Each test instance owns its own
 * TestFolder and deletes it on Dispose, so tests share no files.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using ProtoBuf;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet.Units;
using Xunit;

namespace MotionCatalyst.Tests.Services.Files
{
    /// <summary>
    /// Pressure pad data files: saved under the take name and read back, and the corrections
    /// applied to files written by older serialization versions.
    /// </summary>
    public class PressureDataFileTests : IDisposable
    {
        /// <summary>
        /// The session date goes to both the save and the path lookup, which must agree on it; only
        /// the take time, 13:47:10 as 134710, shows in the file name asserted below.
        /// </summary>
        private static readonly DateTime SessionDate = new DateTime(2024, 5, 1, 13, 45, 2);
        private static readonly DateTime TakeDate = new DateTime(2024, 5, 1, 13, 47, 10);
        private readonly TestFolder _folder = new TestFolder();
        private readonly TakeDataFilesService _service;

        public PressureDataFileTests()
        {
            // Storage folders come from the temporary layout of _folder.
            _service = new TakeDataFilesService(new FileStorageService(_folder.Paths), FileDeleteHelper.CreateWithoutRetry());
        }

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void Pressure_data_is_saved_under_the_take_name_and_read_back()
        {
            var student = TestFolder.Student("Jane", "Doe", "1990");
            var id = new PressurePadIdentifier("PAD1", PressurePadDeviceType.BrisaVo);
            // Cells are 0.01 m apart along X and 0.02 m along Y; the round trip checks Y to six
            // decimal places.
            var spacing = Length2d.FromMeters(0.01, 0.02);
            var samples = new List<PressureSample>
            {
                new PressureSample(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, spacing, PressureUnit.Kilopascal, 2.5, TimeSpan.FromMilliseconds(10)),
                new PressureSample(new[,] { { 7, 8, 9 }, { 10, 11, 12 } }, spacing, PressureUnit.Kilopascal, 2.5, TimeSpan.FromMilliseconds(20)),
            };
            // Only the threshold filter carries values (kilogram-force, 3); baseline and noise
            // filter are None, and only the threshold filter is compared after reading.
            var filters = new PressureFilterConfig(BaselineConfig.None, PressureNoiseFilterConfig.None,
                new PressureThresholdFilterConfig(PressureThresholdFilterTypeEnum.KilogramsForce, 3));
            var data = new PressureData(samples, filters, flip: true, mirror: false);

            var file = _service.SavePressureDataToFile(id, data, student, SessionDate, TakeDate);
            // The third argument is passed as null and the layout id "layout-1" is expected back
            // on the result; with a right-handed read nothing is turned, so the arrays must match
            // exactly.
            var read = _service.TryGetPressureData(file.FullName, id, null!, "layout-1", dataIsLeftHanded: false);

            Assert.Equal(_service.GetPressureDataFilePath(id, SessionDate, student, TakeDate).FullName, file.FullName);
            // The name joins first and last name, the take time as yyyy-MM-dd HHmmss, the kind
            // "pressure" and the pad id, with the .pbuf extension.
            Assert.Equal("Jane Doe - 2024-05-01 134710-pressure-PAD1.pbuf", file.Name);
            // Compares each sample's cells in order, sample by sample.
            Assert.Equal(samples.Select(s => s.Data), read.Data.Samples.Select(s => s.Data));
            Assert.Equal(samples.Select(s => s.Time), read.Data.Samples.Select(s => s.Time));
            Assert.All(read.Data.Samples, s =>
            {
                Assert.Equal(PressureUnit.Kilopascal, s.Unit);
                Assert.Equal(2.5, s.Scale);
                Assert.Equal(0.02, s.CellSpacing.Y.Meters, 6);
            });
            Assert.True(read.Data.Flip);
            Assert.False(read.Data.Mirror);
            Assert.Equal(filters.ThresholdFilter, read.Data.FilterConfig.ThresholdFilter);
            Assert.Equal("layout-1", read.LayoutId);
        }

        /// <summary>
        /// Arguments: file version, pad type and handedness at read time, then the expected unit,
        /// scale and whether the grid comes back turned.
        /// </summary>
        [Theory]
        // The current version is read as stored.
        [InlineData(4, PressurePadDeviceType.BrisaVo, false, PressureUnit.Kilopascal, 2.0, false)]
        // Versions 0 and 1 of BrisaVo pads held psi readings at a fixed scale of 200.
        [InlineData(1, PressurePadDeviceType.BrisaVo, false, PressureUnit.PoundForcePerSquareInch, 200.0, false)]
        [InlineData(1, PressurePadDeviceType.Tactilus, false, PressureUnit.Kilopascal, 2.0, false)]
        // Version 2 stored psi readings under a wrong unit.
        [InlineData(2, PressurePadDeviceType.Tactilus, false, PressureUnit.PoundForcePerSquareInch, 2.0, false)]
        // Version 0 stored left-handed recordings turned by 180 degrees.
        [InlineData(0, PressurePadDeviceType.Tactilus, true, PressureUnit.Kilopascal, 2.0, true)]
        [InlineData(1, PressurePadDeviceType.Tactilus, true, PressureUnit.Kilopascal, 2.0, false)]
        // Both corrections apply: the BrisaVo unit and scale, and the turn.
        [InlineData(0, PressurePadDeviceType.BrisaVo, true, PressureUnit.PoundForcePerSquareInch, 200.0, true)]
        public void Files_of_older_versions_are_corrected_when_read(int version, PressurePadDeviceType padType, bool leftHanded,
            PressureUnit expectedUnit, double expectedScale, bool expectedRotated)
        {
            var path = Path.Combine(_folder.Root.FullName, "old.pbuf");
            using (var stream = File.Create(path))
            {
                // Serializes OldPressureFile straight to disk, so the service meets the old field
                // layout rather than its own writer's output.
                Serializer.Serialize(stream, new OldPressureFile
                {
                    Rows = 2,
                    Columns = 3,
                    CellSpacingMetersX = 0.01,
                    CellSpacingMetersY = 0.01,
                    SerializationVersion = version,
                    Unit = 20, // Kilopascal
                    Scale = 2.0,
                    Samples = [new OldPressureSample { Data = [1, 2, 3, 4, 5, 6], TimeStamp = TimeSpan.FromMilliseconds(10) }],
                });
            }

            var read = _service.TryGetPressureData(path, new PressurePadIdentifier("PAD1", padType), null!, "layout-1", leftHanded);

            var sample = Assert.Single(read.Data.Samples);
            Assert.Equal(expectedUnit, sample.Unit);
            Assert.Equal(expectedScale, sample.Scale);
            // Turning by 180 degrees reverses the flat order: cell (0,0) takes the last value 6
            // and cell (1,2) takes 1, giving {{6,5,4},{3,2,1}}.
            Assert.Equal(expectedRotated ? new[,] { { 6, 5, 4 }, { 3, 2, 1 } } : new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, sample.Data);
        }

        /// <summary>The fields of a pressure data file that older versions wrote.</summary>
        [ProtoContract]
        public sealed class OldPressureFile
        {
            /// <summary>
            /// Tag numbers, not field order, fix the wire layout; tags 6, 7, 9 and 10 are not
            /// written at all.
            /// </summary>
            [ProtoMember(1)] public List<OldPressureSample> Samples = [];
            [ProtoMember(2)] public int Rows;
            [ProtoMember(3)] public int Columns;
            [ProtoMember(4)] public double CellSpacingMetersX;
            [ProtoMember(5)] public double CellSpacingMetersY;
            /// <summary>
            /// The version the reader branches on, set per test case.
            /// </summary>
            [ProtoMember(8)] public int SerializationVersion;
            /// <summary>
            /// Unit and Scale are written the same in every case, so any difference in the expected
            /// values comes from the reader replacing them.
            /// </summary>
            [ProtoMember(11)] public int Unit;
            [ProtoMember(12)] public double Scale;
        }

        /// <summary>
        /// One recorded frame: the cell values flattened into Data, plus the frame's time stamp.
        /// </summary>
        [ProtoContract]
        public sealed class OldPressureSample
        {
            [ProtoMember(1)] public double[] Data = [];
            [ProtoMember(2)] public TimeSpan TimeStamp;
        }
    }
}
