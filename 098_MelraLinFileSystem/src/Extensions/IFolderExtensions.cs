/*
 * Extension helpers over IFolder: conditional creation, existence assertion, clearing a folder's
 * immediate files and subfolders in parallel, and creating a randomly named file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;

namespace MelraLin.FileSystem.Extensions
{
  public static class IFolderExtensions
  {
    /// <summary>
    /// Create this folder if it doesn't exist.
    /// </summary>
    /// <returns>true if created, false if already exists.</returns>
    /// <throws>IOException if file already exits as a file.</throws>
    public async static Task<bool> CreateIfNotExistsAsync([NotNull] this IFolder folder)
    {
      if (!folder.Exists())
      {
        // OpenIfExists keeps creation from failing if the folder appears after the check above.
        await folder.CreateAsync(CreationCollisionOption.OpenIfExists);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Starts every delete before awaiting any, then awaits them together; the folder itself
    /// remains.
    /// </summary>
    public async static Task DeleteContents([NotNull] this IFolder folder)
    {
      var list = new List<Task>();

      var files = await folder.GetFiles();

      list.AddRange(files.Select(file => file.DeleteAsync()));

      var folders = await folder.GetFolders();

      list.AddRange(folders.Select(subDirectory => subDirectory.DeleteAsync()));

      // An empty folder gives no tasks, so nothing is awaited.
      if (list.Any())
      {
        await Task.WhenAll(list);
      }
    }

    public static void AssertExists([NotNull] this IFolder folder)
    {
      if (!folder.Exists())
      {
        throw new FileNotFoundException(folder.Path);
      }
    }

    [ItemNotNull]
    public static Task<IFile> CreateRandomFile([NotNull] this IFolder folder)
    {
      // 16 alphanumeric characters with no extension, created with the default
      // CreationCollisionOption.None.
      var randomName = ThreadSafeRandom.Random.GetRandomAlphaNumChars(16);

      return folder.CreateFileAsync(randomName);
    }
  }
}
