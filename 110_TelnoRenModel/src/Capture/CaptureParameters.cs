using System;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Timing for one capture. The time before the trigger plus the time after it always adds up to the
/// capture duration.
/// </summary>
public sealed record CaptureParameters : ICaptureParameters
{
    public CaptureParameters(
        TimeSpan captureDuration,
        TimeSpan beforeTriggerDuration,
        bool customizableCaptureDuration = false, 
        TriggerTypesEnum availableTriggerTypes = TriggerTypesEnum.All,
        MovementVariationEnum movementVariations = MovementVariationEnum.None,
        int? targetTakeCount = null)
    {
        // Equal values are allowed and leave zero time after the trigger. A negative
        // before-trigger value is not rejected here.
        if (beforeTriggerDuration > captureDuration)
            throw new ArgumentException("Before trigger duration cannot be longer than total capture duration");
            
        // A time trigger is always offered, whatever trigger types the caller passes.
        AvailableTriggerTypes = availableTriggerTypes | TriggerTypesEnum.Time;
        CaptureDuration = captureDuration;
        BeforeTriggerDuration = beforeTriggerDuration;
        // Derived once in the constructor. For example, a 3 s capture with 1 s before the trigger
        // leaves 2 s after it. Setting the init properties with a `with` expression does not
        // recompute this value or check the rule again.
        AfterTriggerDuration = (CaptureDuration - beforeTriggerDuration);
        CustomizableCaptureDuration = customizableCaptureDuration;
        MovementVariations = movementVariations;
        TargetTakeCount = targetTakeCount;
    }

    /// <summary>
    /// Available options for triggering a capture
    /// </summary>
    public TriggerTypesEnum AvailableTriggerTypes { get; init; }
    
    /// <summary>
    /// Capture duration
    /// </summary>
    public TimeSpan CaptureDuration { get; init; }
    
    /// <summary>
    /// How long each capture saves before the trigger point
    /// </summary>
    public TimeSpan BeforeTriggerDuration { get; init; }
    public TimeSpan AfterTriggerDuration { get; init; }
    
    /// <summary>
    /// Whether this settings allow the user to change capture duration
    /// </summary>
    public bool CustomizableCaptureDuration { get; init; }
    
    /// <summary>
    /// If there is special need to prepare for different taking variations 
    /// </summary>
    public MovementVariationEnum MovementVariations { get; init; }
    
    /// <summary>
    /// The number of takes this capture is targeting, when that is known.
    /// </summary>
    public int? TargetTakeCount { get; init; }
}
