using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Assessment;

/// <summary>
/// Represents one activity occurrence in an assessment protocol. The same activity may
/// appear multiple times (e.g., two consecutive bands of the same exercise); each
/// occurrence has its own entry with its own position in the protocol.
/// </summary>
public sealed record ActivityAssessmentEntry : IActivityAssessmentEntry
{
    /// <summary>
    /// Creates an assessment entry for an activity and an optional movement variation.
    /// </summary>
    /// <param name="activity">The activity enum represented by this entry.</param>
    /// <param name="order">The occurrence order for this entry. Use 0 for unordered entries and 1 or greater for repeated occurrences.</param>
    /// <param name="movementVariation">Optional movement variation for the activity.</param>
    public ActivityAssessmentEntry(ActivityEnum activity, int order, ICaptureParameters captureParameters, MovementVariationEnum movementVariation = MovementVariationEnum.None)
    {
        this.Activity = activity;
        this.Order = order;
        CaptureParameters = captureParameters;
        Variation = movementVariation;
        // Throws if the activity has no entry in ActivityDescription.Activities.
        Name = ActivityDescription.Activities[activity].Description;
        // Order 0 leaves the name bare; a repeat occurrence like order 2 becomes "Name (2)",
        // keeping identical activities distinguishable.
        if (Order > 0)
        {
            Name = $"{Name} ({Order})";
        }

        // The variation suffix is appended after the order, giving "Name (2): Variation".
        if (movementVariation != MovementVariationEnum.None)
        {
            Name = Name + ": " + movementVariation.GetDescription();
        }
    }

    /// <summary>
    /// As a record, two entries with the same activity, order, variation, name and
    /// captureParameters compare equal.
    /// </summary>
    public ActivityEnum Activity { get; }

    public MovementVariationEnum Variation { get; }

    public string Name { get; }

    public int Order { get; }

    public ICaptureParameters CaptureParameters { get; }
}
