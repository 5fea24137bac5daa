using System;
using System.Threading.Tasks;
using System.IO;
using JetBrains.Annotations;

namespace MelraLin.FileSystem
{
  /// <summary>
  /// Represents a file on the filesystem providing basic IO operations.
  /// </summary>
  /// <remarks>
  /// Uses the asynchronous programming style introduced in .NET 4.5.
  /// Methods are named with the Async suffix and are ideally used with the
  /// await keyword. Returned Task objects can control threading, do parallel
  /// methods and deal with exceptions. For more information see
  /// http://msdn.microsoft.com/en-us/library/hh191443.aspx.
  /// </remarks>
  public interface IFile : IEquatable<IFile>
  {
    IFolder Directory { get; }
    /// <summary>
    /// The file name's extension.
    /// </summary>
    string  Extension { get; }

    Task CopyAsync(IFile dstFile);

    /// <summary>
    /// The default None is documented for folders only.
    /// </summary>
    Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None);

    Task DeleteAsync();

    bool Exists();

    /// <summary>
    /// Both move methods default to FailIfExists, so an occupied destination is not replaced unless
    /// asked.
    /// </summary>
    void Move(IFile destFile, MoveCollisionOption collisionOption = MoveCollisionOption.FailIfExists);

    Task MoveAsync(IFile dstFile, MoveCollisionOption collisionOption = MoveCollisionOption.FailIfExists);

    /// <summary>
    /// Opens a file for reading or writing.
    /// </summary>
    Task<Stream> OpenAsync(FileAccess fileAccess);

    long Length { get; }

    string Name { get; }
    string Path { get; }
  }
}
