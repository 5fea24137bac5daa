using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MelraLin.FileSystem
{
  /// <summary>
  /// An IFolder over a directory on the local disk, addressed by its full path.
  /// </summary>
  public sealed class DiskFolder : IFolder
  {
    public DiskFolder(string path)
    {
      if (string.IsNullOrEmpty(path)) throw new ArgumentException("A folder path is required.", nameof(path));
      Path = System.IO.Path.GetFullPath(path);
      Name = new DirectoryInfo(Path).Name;
    }

    /// <summary>
    /// Null for a root folder.
    /// </summary>
    public IFolder Parent
    {
      get
      {
        var parent = System.IO.Path.GetDirectoryName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
        return string.IsNullOrEmpty(parent) ? null : new DiskFolder(parent);
      }
    }

    public string Name { get; }
    public string Path { get; }

    public async Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option = CreationCollisionOption.None)
    {
      var file = new DiskFile(System.IO.Path.Combine(Path, desiredName));
      await file.CreateAsync(option).ConfigureAwait(false);
      return file;
    }

    public async Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option = CreationCollisionOption.None)
    {
      ArgumentNullException.ThrowIfNull(desiredName);
      var folder = new DiskFolder(System.IO.Path.Combine(Path, desiredName));
      await folder.CreateAsync(option).ConfigureAwait(false);
      return folder;
    }

    /// <summary>
    /// Throws an IOException when a file holds the path, and for FailIfExists when the folder
    /// exists; ReplaceExisting empties an existing folder.
    /// </summary>
    public Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None)
    {
      if (File.Exists(Path)) throw new IOException($"'{Path}' already exists as a file.");
      if (Directory.Exists(Path))
      {
        if (option == CreationCollisionOption.FailIfExists) throw new IOException($"The folder '{Path}' already exists.");
        if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(Path, recursive: true);
      }
      Directory.CreateDirectory(Path);
      return Task.CompletedTask;
    }

    public Task DeleteAsync()
    {
      Directory.Delete(Path, recursive: true);
      return Task.CompletedTask;
    }

    /// <summary>
    /// The file need not exist yet.
    /// </summary>
    public Task<IFile> GetFile(string name) => Task.FromResult<IFile>(new DiskFile(System.IO.Path.Combine(Path, name)));

    public Task<IList<IFile>> GetFiles() =>
      Task.FromResult<IList<IFile>>(Directory.EnumerateFiles(Path).Select(f => (IFile)new DiskFile(f)).ToList());

    public Task<IFolder> GetFolder(string name) => Task.FromResult<IFolder>(new DiskFolder(System.IO.Path.Combine(Path, name)));

    public Task<IList<IFolder>> GetFolders() =>
      Task.FromResult<IList<IFolder>>(Directory.EnumerateDirectories(Path).Select(d => (IFolder)new DiskFolder(d)).ToList());

    public bool Exists() => Directory.Exists(Path);

    public override string ToString() => Path;
  }
}
