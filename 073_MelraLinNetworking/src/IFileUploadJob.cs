/*
 * An upload job reporting send progress that exposes its source file and target URL.
 */
using System;
using MelraLin.FileSystem;
using MelraLin.Job;

namespace MelraLin.Networking
{
    public interface IFileUploadJob : IProgressJob<IDataSendProgress>
    {
        IFile SourceFile { get; }
        Uri UploadUrl { get; }
    }
}
