using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Database worker that imports take files, producing one saved take per imported file.
    /// </summary>
    public interface IDatabaseImportWorker : IDatabaseWorker<Take>
    {
    }
}
