/*
 * Implements IActivityDescriptionVM with fixed values. It keeps the ActivityDescription passed in
 * and sets three flags in the constructor. Every other computed member returns its type's default.
 */
namespace TelnoRen.ViewModel.Design;

using System.ComponentModel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Capture;

public sealed class ActivityDescriptionDesignVM : ReactiveObject, IActivityDescriptionVM
{
    public ActivityDescriptionDesignVM(ActivityDescription activityDescription)
    {
        ActivityDescription = activityDescription;

        AssessmentRelated = false;
        IsListable = true;
        IsCore = true;
    }

    /// <summary>
    /// Returns null, because default for string is null. Group, Activity and SportRelatedActivity
    /// likewise return their enum or bool default.
    /// </summary>
    public string Description => default;

    public ActivityGroupEnum Group => default;

    public ActivityEnum Activity => default;

    public ActivityDescription ActivityDescription { get; }

    public bool AssessmentRelated { get; }

    public bool SportRelatedActivity => default;

    /// <summary>
    /// Favorite is a plain auto-property, so setting it raises no ReactiveObject change
    /// notification.
    /// </summary>
    public bool Favorite { get; set; }

    public bool IsListable { get; }

    public bool IsCore { get; }

    /// <summary>
    /// Equality is by reference only, so two instances wrapping the same ActivityDescription still
    /// compare unequal.
    /// </summary>
    public bool Equals(IActivityDescriptionVM other)
    {
        return ReferenceEquals(this, other);
    }
}
