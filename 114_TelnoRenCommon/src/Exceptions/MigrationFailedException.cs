/*
 * Exception carrying the version number of the migration step that failed, plus an optional
 * message and inner exception.
 */
using System;
using System.Diagnostics;

namespace TelnoRen.Common.Exceptions
{
    public class MigrationFailedException : Exception
    {
        #region Data Members

        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public int MigrationStepVersion { get; }
        #endregion

        [DebuggerStepThrough]
        public MigrationFailedException(int migrationStepVersion, string message = "", Exception innerException = null) : base(message, innerException)
        {
            MigrationStepVersion = migrationStepVersion;
        }
    }
}
