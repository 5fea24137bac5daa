/*
 * Checks that BrisaVo calibration zips are read into known plate pairs, and that a combined pad's
 * ports follow the serial order in a calibration file name. Real zips are built in a temporary
 * folder. A listing function that throws stands in for folders that cannot be read. The port
 * helpers are called directly, with no files involved.
 */
using System.IO.Compression;
using MelraLin.Collect.BrisaVo;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.BrisaVo
{
    public class BrisaVoCalibrationTests
    {
        public BrisaVoCalibrationTests()
        {
            // Unreadable calibration folders are logged through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Each entry is created empty, so only the entry names can affect what the reader returns.
        /// </summary>
        private static void WriteZip(DirectoryInfo dir, string zipName, params string[] entryNames)
        {
            using var zip = ZipFile.Open(Path.Combine(dir.FullName, zipName), ZipArchiveMode.Create);
            foreach (var entryName in entryNames)
                zip.CreateEntry(entryName);
        }

        [Fact]
        public void The_plate_pairs_are_read_from_the_driver_names_inside_the_calibration_zips()
        {
            // A fresh folder for each run keeps other zips out of the listing, and the finally
            // removes it with everything inside.
            var root = Directory.CreateTempSubdirectory("brisavo-cal-");
            try
            {
                var brisaVo = root.CreateSubdirectory("BrisaVo");
                WriteZip(brisaVo, "first.zip", "sn12_sn7.A.mxd");
                WriteZip(brisaVo, "second.zip", "sn7_sn12.B.mxd");     // the same pair named the other way round
                WriteZip(brisaVo, "sn40_sn41.zip", "sn3_sn4.mxd", "sn5_sn6.mxd"); // no single driver inside: not read
                WriteZip(brisaVo, "single.zip", "sn30.A.mxd");           // one plate only
                WriteZip(brisaVo, "pair.zip", "SN21_SN22.mxd");

                var known = new BrisaVoCalibrationPlatePairs(root).GetKnownPairs();

                Assert.True(known.IsComplete);
                // first.zip and second.zip collapse to the single pair (7, 12), smaller serial
                // first, and upper-case SN still reads as (21, 22). The two-driver zip and the
                // single plate add no pair.
                Assert.Equal(new[] { (7, 12), (21, 22) }, known.Pairs.OrderBy(p => p.Left));
                Assert.True(known.NamesPartnerFor(22));
                // Serial 30 only ever appears alone, so it names no partner.
                Assert.False(known.NamesPartnerFor(30));
            }
            finally
            {
                root.Delete(true);
            }
        }

        [Theory]
        [InlineData(typeof(DirectoryNotFoundException), true)] // no calibration installed: nothing is paired
        [InlineData(typeof(UnauthorizedAccessException), false)] // folder not readable: the pairs are not known yet
        [InlineData(typeof(IOException), false)]
        public void A_calibration_folder_that_cannot_be_listed_gives_no_pairs(Type failure, bool complete)
        {
            // The second argument replaces the folder listing. Activator builds each exception
            // type through its parameterless constructor, so every case throws a bare exception of
            // that type.
            var pairs = new BrisaVoCalibrationPlatePairs(new DirectoryInfo(Path.GetTempPath()),
                _ => throw (Exception)Activator.CreateInstance(failure));

            var known = pairs.GetKnownPairs();

            Assert.Empty(known.Pairs);
            Assert.Equal(complete, known.IsComplete);
        }

        [Fact]
        public void The_ports_of_a_combined_pad_follow_the_serial_order_of_its_calibration_file()
        {
            var combined = BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(12, 1.0, 19),
                BrisaVoFirmwareIdentifierParser.IdFromDevice(34, 1.0, 19));

            // The file lists 34 before 12, the reverse of the order the identifier was built in,
            // so the two ports swap. A name with no serials leaves the ports as given.
            Assert.Equal("COM4|COM3", PressurePadStreamerBrisaVo.ReorderComPortsAccordingToCalibrationFilename(combined, "COM3|COM4", "sn34_sn12.A.mxd"));
            Assert.Equal("COM3|COM4", PressurePadStreamerBrisaVo.ReorderComPortsAccordingToCalibrationFilename(combined, "COM3|COM4", "default.mxd"));

            var other = Assert.Throws<DefinitionFileForOtherDeviceException>(() =>
                PressurePadStreamerBrisaVo.ReorderComPortsAccordingToCalibrationFilename(combined, "COM3|COM4", "sn34_sn56.A.mxd"));
            Assert.Equal(new[] { 34, 56 }, other.Mismatch.FileSerials);
            // Serials that match the pad in either order give no mismatch. A file naming 56
            // reports the file's own serials.
            Assert.Null(PressurePadStreamerBrisaVo.FindMismatch(combined, "sn12_sn34.mxd"));
            Assert.Equal(new[] { 34, 56 }, PressurePadStreamerBrisaVo.FindMismatch(combined, "sn34_sn56.mxd").FileSerials);
        }
    }
}
