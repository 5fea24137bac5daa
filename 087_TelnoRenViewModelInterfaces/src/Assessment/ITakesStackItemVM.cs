/*
 * One take in a takes stack: the read-only Take entity with a settable activity, description and
 * selection flag.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ITakesStackItemVM
{
    ActivityEnum Activity { get; set; }
    string Description { get; set; }
    Take Take { get; }
    bool IsSelected { get; set; }
}
