/*
 * Declares a view model that exposes students as an observable collection, so bound lists follow
 * additions and removals.
 */
using System.Collections.ObjectModel;
using TelnoRen.Model.Interfaces.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IStudentDragListVM
    {
        ObservableCollection<Student> Students { get; }
    }
}
