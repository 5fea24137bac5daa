/*
 * Read-only pair of a success flag and a directory, which MigrationStepTo34 fills with the
 * directory it tried to move.
 */
using System.IO;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class DirMoveResult
    {
        public DirMoveResult(bool ok, DirectoryInfo dir)
        {
            Ok  = ok;
            Dir = dir;
        }

        public readonly DirectoryInfo Dir;
        public readonly bool          Ok;
    }
}
