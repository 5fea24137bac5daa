/*
 * Exception recording a database version as a long, alongside an optional message and inner
 * exception.
 */
using System;
using System.Diagnostics;

namespace TelnoRen.Common.Exceptions
{
    public class SCDatabaseVersionNotSupportedException : Exception
    {
        #region Data Members

        /// <summary>
        /// Has a public setter, so it can be changed after construction.
        /// </summary>
        public long DatabaseVersion { get; set; }
        #endregion

        [DebuggerStepThrough]
        public SCDatabaseVersionNotSupportedException(long databaseVersion, string message = "", Exception innerException = null) : base(message, innerException)
        {
            DatabaseVersion = databaseVersion;
        }
    }
}
