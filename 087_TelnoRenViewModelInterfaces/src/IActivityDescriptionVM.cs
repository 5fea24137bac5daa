/*
 * Read-only description of one activity: its group, enum value, description and three flags. It is
 * reactive for binding, and IEquatable, so each implementation defines when two descriptions are
 * equal.
 */
using System;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces;
public interface IActivityDescriptionVM : IReactiveObject, IEquatable<IActivityDescriptionVM>, IDescriptionVM
{
    public ActivityGroupEnum              Group               { get;   }
    public ActivityEnum                   Activity            { get;   }
    public ActivityDescription            ActivityDescription { get;   }
    public bool                           SportRelatedActivity{ get;   }
    public bool                           IsListable          { get;   }
    public bool                           IsCore              { get;   }
}
