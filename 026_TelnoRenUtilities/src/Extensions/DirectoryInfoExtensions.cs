using System.IO;

namespace TelnoRen.Utilities.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Returns an instance of a FileInfo class representing the target filename
        /// in this directory info object.
        /// </summary>
        /// <param name="filename">The name of the file within the directory represented by this class to access</param>
        /// <returns></returns>
        public static FileInfo GetFileInfo(this DirectoryInfo di, string filename)
        {
            // Path.Combine drops the directory when filename is rooted. The FileInfo is built
            // whether or not the file exists.
            return new FileInfo(Path.Combine(di.FullName, filename));
        }

        /// <summary>
        /// Returns an instance of a directory info class representing a subdirectory of
        /// this directory info object.
        /// </summary>
        /// <param name="subdirectoryName">The name of the subdirectory within the directory represented by this class to access</param>
        /// <returns></returns>
        public static DirectoryInfo GetSubdirectoryInfo(this DirectoryInfo di, string subdirectoryName)
        {
            // A rooted subdirectoryName likewise replaces this directory's path. Nothing is
            // created on disk.
            return new DirectoryInfo(Path.Combine(di.FullName, subdirectoryName));
        }
    }
}
