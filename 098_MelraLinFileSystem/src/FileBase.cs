/*
 * Abstract base for IFile implementations that gives them value equality by Path: Equals, the ==
 * and != operators and GetHashCode all rest on the Path string, and ToString returns it.
 * Subclasses supply the file operations and properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace MelraLin.FileSystem
{
  /// <summary>
  /// Convenience base for custom implementations of IFile.
  /// </summary>
  public abstract class FileBase : IFile, IEquatable<IFile>
  {
    public abstract IFolder Directory { get; }
    public abstract string  Extension { get; }
    public abstract long    Length    { get; }
    public abstract string  Name      { get; protected set; }
    public abstract string  Path      { get; protected set; }

    public abstract Task CopyAsync(IFile dstFile);
    public abstract Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None);
    public abstract Task DeleteAsync();
    public abstract bool Exists();
    public abstract Task MoveAsync(IFile dstFile, MoveCollisionOption collisionOption = MoveCollisionOption.ReplaceExisting);
    public abstract Task<Stream> OpenAsync(FileAccess fileAccess);
    public abstract void Move(IFile destFile, MoveCollisionOption collisionOption = MoveCollisionOption.ReplaceExisting);

    bool IEquatable<IFile>.Equals(IFile other) => Equals(other);

    public override int GetHashCode() => Path.GetHashCode();

    public override string ToString() => Path;

    /// <summary>
    /// The cast to IFile selects the FileBase/IFile overload below instead of calling this operator
    /// again.
    /// </summary>
    public static bool operator ==(FileBase a, FileBase b) => a == (IFile) b;
    public static bool operator !=(FileBase a, FileBase b) => !(a == b);

    public static bool operator ==(FileBase a, IFile  b)
    {
      // Also covers both sides null, which counts as equal.
      if (ReferenceEquals(a, b)) return true;

      if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

      // Resolves to the private Equals(IFile), not Equals(object).
      return a.Equals(b);
    }

    public static bool operator !=(FileBase a, IFile b) => !(a == b);

    /// <summary>
    /// Ordinal, case-sensitive comparison, so "a.txt" and "A.txt" differ; any IFile with the same
    /// Path matches, whatever its type.
    /// </summary>
    private bool Equals(IFile other) => other != null && EqualityComparer<string>.Default.Equals(Path, other.Path);

    public override bool Equals(object obj)
    {
      switch (obj)
      {
        // Both branches go to Equals(IFile); other types give false.
        case FileBase controller:  return Equals(controller);
        case IFile    controller1: return Equals(controller1);
        default:
          return false;
      }
    }
  }
}
