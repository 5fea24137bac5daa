using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Database worker that exports takes, producing one exported take per item.
    /// </summary>
    public interface IDatabaseExportWorker : IDatabaseWorker<Take>
    {
    }
}
