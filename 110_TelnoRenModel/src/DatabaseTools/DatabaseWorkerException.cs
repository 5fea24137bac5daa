/*
 * Signals an expected database-worker failure. When a file is given, it is attached to the
 * exception through the AddData extension; otherwise only the message is kept.
 */
using System;
using System.IO;
using MelraLin.MotionCatalyst.Contexts.Exceptions;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.DatabaseTools;

public sealed class DatabaseWorkerException : Exception, IExpectedOperationException
{
    public DatabaseWorkerException(string message, FileInfo filePath = null) : base(message)
    {
        if (filePath != null)
        {
            this.AddData(filePath);
        }
    }
}
