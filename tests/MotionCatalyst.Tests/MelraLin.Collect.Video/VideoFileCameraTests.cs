/*
 * Tests of the video-file camera code against files made in a temporary folder. They cover the
 * config-file and folder loaders that choose which recorded files count, the connectivity service
 * that lists those files as cameras and makes file video sources, and the client's camera list.
 * Each test creates its own files through MakeFile, and the folder is removed on dispose.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video.VideoFileCam;
using MelraLin.DomainModel.Video;
using Xunit;

namespace MotionCatalyst.Tests.CollectVideo
{
    /// <summary>
    /// The video-file cameras (debug capture without a camera): which recorded files become cameras (the config file
    /// and folder scan), and how a listed file becomes a camera of the connectivity service and a file video source.
    /// (Playing the file into the buffer needs the native FFmpeg 7 / FFMS2 libraries, which this machine does not have.)
    /// </summary>
    public sealed class VideoFileCameraTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("filecam-");

        public void Dispose() => _dir.Delete(true);

        /// <summary>
        /// Creates any subfolder named in the relative path first, so names such as sub/d.nut work.
        /// </summary>
        private string MakeFile(string name)
        {
            var path = Path.Combine(_dir.FullName, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, [0x6E, 0x75, 0x74]);
            return path;
        }

        [Fact]
        public void Config_file_keeps_existing_paths_and_skips_comments_blanks_and_missing_files()
        {
            var swing = MakeFile("swing01.nut");
            var config = Path.Combine(_dir.FullName, "file_cameras.txt");
            // The lines cover a full-line comment, an indented comment, a blank line, a real path
            // padded with spaces, and a path to a file that does not exist.
            File.WriteAllLines(config,
            [
                "# recorded cameras",
                "   # indented comment",
                "",
                "  " + swing + "  ",
                Path.Combine(_dir.FullName, "gone.nut"),
            ]);

            // Only the real file survives, with its padding trimmed. A missing config file throws
            // rather than giving an empty list.
            Assert.Equal([swing], VideoFileCamConfigHelper.LoadNutFilesFromConfigFile(config));
            Assert.Throws<FileNotFoundException>(() => VideoFileCamConfigHelper.LoadNutFilesFromConfigFile(Path.Combine(_dir.FullName, "none.txt")));
        }

        [Fact]
        public void Folder_scan_takes_the_top_level_nut_files_in_name_order()
        {
            // b.nut is made before a.nut, so the expected order a, b comes from the names, not
            // from creation. c.mp4 is left out by its extension, and sub/d.nut is left out because
            // it is not at the top level.
            var b = MakeFile("b.nut");
            var a = MakeFile("a.nut");
            MakeFile("c.mp4");
            MakeFile(Path.Combine("sub", "d.nut"));

            Assert.Equal([a, b], VideoFileCamConfigHelper.LoadNutFilesFromDirectory(_dir.FullName));
            Assert.Throws<DirectoryNotFoundException>(() => VideoFileCamConfigHelper.LoadNutFilesFromDirectory(Path.Combine(_dir.FullName, "nope")));
        }

        [Fact]
        public void A_listed_file_is_a_camera_that_becomes_a_file_source()
        {
            var swing = MakeFile("swing01.nut");
            // The second path does not exist, so the service lists one camera.
            var client = new FileCamClient([swing, Path.Combine(_dir.FullName, "missing.nut")]);
            using var service = new HardwareSystemConnectivityServiceVideoFileCam(client);

            var id = Assert.Single(service.Devices.Items);
            Assert.Equal(swing, id.Identifier);
            Assert.Equal(VideoSourceTypeEnum.VIDEO_CAM, id.Type);

            // The identifier is matched trimmed and without case.
            var source = Assert.IsType<VideoSourceFile>(
                service.CreateVideoSource(new VideoSourceIdentifier("  " + swing.ToUpperInvariant() + " ", VideoSourceTypeEnum.VIDEO_CAM)));
            Assert.Equal(swing, source.Identifier);
            // The source's Name keeps the extension, while the client's camera names in the last
            // test do not.
            Assert.Equal("swing01.nut", source.Name);

            // A file that is not listed throws ArgumentException.
            Assert.Throws<ArgumentException>(() => service.CreateVideoSource(new VideoSourceIdentifier("other.nut", VideoSourceTypeEnum.VIDEO_CAM)));
        }

        [Fact]
        public void A_camera_whose_file_was_deleted_drops_out_of_the_list()
        {
            var one = MakeFile("one.nut");
            var two = MakeFile("two.nut");
            var client = new FileCamClient([one, two]);

            // Existence is checked again on each Get, so deleting a file drops it from the next
            // result.
            Assert.Equal(["one", "two"], client.Cameras.Get().Select(c => c.Name));
            File.Delete(one);
            Assert.Equal(["two"], client.Cameras.Get().Select(c => c.Name));
        }
    }
}
