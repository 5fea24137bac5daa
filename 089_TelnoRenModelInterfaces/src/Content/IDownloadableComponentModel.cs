/*
 * Downloads the components for an execution provider, returning the resulting tasks.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces.Content;

public interface IDownloadableComponentModel
{
    Task<IList<ITask>> DownloadComponentsAsync(ExecutionProviderEnum provider);
}
