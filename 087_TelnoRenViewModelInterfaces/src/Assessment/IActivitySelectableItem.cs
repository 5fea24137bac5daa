/*
 * An activity in a pickable list, with its description view model, enum value, group, a settable
 * order and a description that includes the order. ItemClickedEvent passes the clicked item
 * itself, so one handler can serve every item.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;

using ReactiveUI;

using Splat;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface IActivitySelectableItem : IReactiveObject, IEnableLogger
{
    IActivityDescriptionVM Item { get; }
    ActivityEnum Activity { get; }

    public int Order { get; set; }

    string Description { get; }

    public string DescriptionWithOrder {get;}
    
    public ActivityGroupEnum Group { get; }

 ICommand ItemClickedCommand { get; }
 event Action<IActivitySelectableItem> ItemClickedEvent;
}
