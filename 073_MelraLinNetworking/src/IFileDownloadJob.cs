using MelraLin.Job;

namespace MelraLin.Networking
{
    /// <summary>
    /// Download job that reports receive progress while it writes the destination file.
    /// </summary>
    public interface IFileDownloadJob : IProgressJob<IDataReceiveProgress>
    {
    }
}
