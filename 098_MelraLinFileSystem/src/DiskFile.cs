/*
 * Wraps one file on the local disk as an IFile. Its only state is the normalized full path and the
 * name taken from it. Every operation calls System.IO synchronously and returns a completed task,
 * except copying, which streams asynchronously. Move rewrites Path and Name, so later calls
 * address the new location. Copying writes through the target's own OpenAsync, so any IFile can be
 * the destination.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace MelraLin.FileSystem
{
  /// <summary>
  /// An IFile over a file on the local disk, addressed by its full path.
  /// </summary>
  public sealed class DiskFile : FileBase
  {
    public DiskFile(string path)
    {
      // Null and empty paths are rejected here. A relative path is then resolved against the
      // current directory, so "data\a.txt" becomes an absolute path.
      if (string.IsNullOrEmpty(path)) throw new ArgumentException("A file path is required.", nameof(path));
      Path = System.IO.Path.GetFullPath(path);
      Name = System.IO.Path.GetFileName(Path);
    }

    public DiskFile(FileInfo fileInfo) : this((fileInfo ?? throw new ArgumentNullException(nameof(fileInfo))).FullName)
    {
    }

    public override IFolder Directory => new DiskFolder(System.IO.Path.GetDirectoryName(Path));

    public override string Extension => System.IO.Path.GetExtension(Path);

    /// <summary>
    /// Size in bytes, read from the disk on each call.
    /// </summary>
    public override long Length => new FileInfo(Path).Length;

    public override string Name { get; protected set; }
    public override string Path { get; protected set; }

    public override Task CopyAsync(IFile dstFile) => CopyToAsync(dstFile);

    private async Task CopyToAsync(IFile dstFile)
    {
      ArgumentNullException.ThrowIfNull(dstFile);
      // The source is shared for reading, so other readers may keep it open during the copy.
      using var src = new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read, 81920, useAsync: true);
      using var dst = await dstFile.OpenAsync(FileAccess.Write).ConfigureAwait(false);
      // The destination may be opened without truncation, as DiskFile.OpenAsync does. Resetting
      // its length stops a longer old file from keeping its tail: copying 40 bytes over 100 would
      // otherwise leave the last 60.
      dst.SetLength(0);
      await src.CopyToAsync(dst).ConfigureAwait(false);
    }

    /// <summary>
    /// None and FailIfExists throw an IOException for an existing file, ReplaceExisting empties it,
    /// OpenIfExists leaves it as it is.
    /// </summary>
    public override Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None)
    {
      if (File.Exists(Path))
      {
        switch (option)
        {
          case CreationCollisionOption.OpenIfExists:
            return Task.CompletedTask;
          case CreationCollisionOption.ReplaceExisting:
            break;
          default:
            throw new IOException($"The file '{Path}' already exists.");
        }
      }

      // The parent folder is created first, so a file can be created in a folder that does not
      // exist yet. For ReplaceExisting, File.Create truncates the file, and disposing the handle
      // at once leaves it unlocked.
      System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
      using (File.Create(Path))
      {
      }
      return Task.CompletedTask;
    }

    public override Task DeleteAsync()
    {
      File.Delete(Path);
      return Task.CompletedTask;
    }

    public override bool Exists() => File.Exists(Path);

    public override void Move(IFile destFile, MoveCollisionOption collisionOption = MoveCollisionOption.ReplaceExisting)
    {
      ArgumentNullException.ThrowIfNull(destFile);
      File.Move(Path, destFile.Path, overwrite: collisionOption == MoveCollisionOption.ReplaceExisting);
      // Path and Name change only after File.Move succeeds, so a failed move leaves this object
      // pointing at the old file.
      Path = System.IO.Path.GetFullPath(destFile.Path);
      Name = System.IO.Path.GetFileName(Path);
    }

    public override Task MoveAsync(IFile dstFile, MoveCollisionOption collisionOption = MoveCollisionOption.ReplaceExisting)
    {
      Move(dstFile, collisionOption);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Read opens an existing file shared for reading; Write and ReadWrite open or create it.
    /// </summary>
    public override Task<Stream> OpenAsync(FileAccess fileAccess)
    {
      // Write and ReadWrite use OpenOrCreate without truncating, and FileShare.None excludes other
      // openers. The caller owns and must dispose the returned stream.
      Stream stream = fileAccess == FileAccess.Read
        ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read, 81920, useAsync: true)
        : new FileStream(Path, FileMode.OpenOrCreate,
            fileAccess == FileAccess.Write ? System.IO.FileAccess.Write : System.IO.FileAccess.ReadWrite,
            FileShare.None, 81920, useAsync: true);
      return Task.FromResult(stream);
    }
  }
}
