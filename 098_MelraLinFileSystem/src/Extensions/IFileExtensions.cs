/*
 * Adds existence checks to IFile: throwing FileNotFoundException with the path when missing, and
 * deleting only when present.
 */
using System.IO;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace MelraLin.FileSystem.Extensions
{
  public static class IFileExtensions
  {
    public static void AssertExists([NotNull] this IFile file)
    {
      if (!file.Exists())
      {
        throw new FileNotFoundException(file.Path);
      }
    }

    /// <summary>
    /// Missing files are skipped without error.
    /// </summary>
    public async static Task DeleteIfExistsAsync([NotNull] this IFile file)
    {
      if (file.Exists())
      {
        await file.DeleteAsync();
      }
    }
  }
}
