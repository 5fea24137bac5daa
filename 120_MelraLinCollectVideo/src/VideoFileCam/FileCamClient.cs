namespace MelraLin.Collect.Video.VideoFileCam;

/// <summary>
/// An <see cref="ICamerasClient"/> variant that uses file-based video sources.
/// </summary>
public sealed class FileCamClient : IDisposable
{
    /// <summary>
    /// Creates the file-backed camera client with N number of cameras.
    /// </summary>
    /// <param name="numCameras">Number of Cameras</param>
    public FileCamClient(int numCameras)
    {
        // With this constructor, Get returns generic placeholder cameras rather than cameras for
        // real files.
        Cameras = new CamerasClient(numCameras);
    }

    /// <summary>
    /// Creates the file-backed camera client with user-defined file paths.
    /// </summary>
    /// <param name="filePaths">Any user-defined file paths</param>
    public FileCamClient(IEnumerable<string> filePaths)
    {
        Cameras = new CamerasClient(filePaths);
    }

    public CamerasClient Cameras { get; }

    public void Dispose()
    {
        // Nothing to dispose in file-based implementation
    }

    /// <summary>
    /// File-based <see cref="ICamerasClient"/> implementation.
    /// </summary>
    public sealed class CamerasClient
    {
        private readonly int _numCameras;
        private readonly List<string>? _filePaths;

        public CamerasClient(int numCameras)
        {
            // The count is used as-is; zero or a negative value makes Get return an empty list.
            _numCameras = numCameras;
            _filePaths = null;
        }

        public CamerasClient(IEnumerable<string> filePaths)
        {
            // The paths are copied once here, so later changes to the caller's sequence are not
            // seen.
            var filePathsList = filePaths?.ToList();
            if (filePathsList == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }
            _filePaths = filePathsList;
            _numCameras = 0;
        }

        /// <summary>
        /// Returns all <see cref="CameraDto"/>s configured from
        /// file-based sources or generic FileCam instances.
        /// </summary>
        public List<CameraDto> Get()
        {
            // If we have user-defined file paths, use those
            if (_filePaths != null)
            {
                // Existence is checked again on each call, so a file deleted after construction
                // drops out of the list.
                return _filePaths
                    .Where(File.Exists)
                    .Select((path, index) => 
                    {
                        // The camera name is the bare file name, e.g. "C:\clips\swing01.nut" gives
                        // "swing01"; two folders holding the same file name give two cameras with
                        // one name.
                        var fileName = Path.GetFileNameWithoutExtension(new FileInfo(path).Name);
                        return new CameraDto(fileName, path);
                    })
                    .ToList();
            }
            
            // Otherwise, create generic FileCam instances
            return Enumerable.Range(1, _numCameras)
                .Select(i => new CameraDto($"Cam #{i}", $"FileCam{i}"))
                .ToList();
        }
    }
}
