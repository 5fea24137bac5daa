/*
 * View-mode service that exposes the ViewMode stream and accepts new values through OnNext.
 */
using TelnoRen.Model.ProgramSettings.Gui;

namespace TelnoRen.Model.Interfaces
{
    public interface IViewModeService : IObservableService<ViewMode>
    {
        void OnNext(ViewMode value);
    }
}
