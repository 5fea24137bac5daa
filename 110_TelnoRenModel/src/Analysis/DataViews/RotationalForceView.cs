/*
 * Turns a stream of force samples into time-stamped rotational force frames that keep only the Mz
 * moment, with the sign flipped for left-handed subjects. Create indexes list inputs directly and
 * enumerates any other sequence. Any exception during conversion is logged and yields an empty
 * view. Frames are exposed read-only, and Clone copies the frame list into a new list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.DataViews;

public sealed class RotationalForceView : IRotationalForceView
{
    /// <summary>
    /// Each entry keeps its source sample's time, in the order the input supplied them.
    /// </summary>
    private readonly List<TimeSample<RotationalForceViewFrame>> _frames;

    private RotationalForceView(List<TimeSample<RotationalForceViewFrame>> frames)
    {
        _frames = frames;
    }

    public string Name => "RotationalForce view";

    public ReadOnlyCollection<TimeSample<RotationalForceViewFrame>> Frames => _frames.AsReadOnly();

    /// <summary>
    /// Fallback used when conversion fails, so callers always receive a view.
    /// </summary>
    public static RotationalForceView CreateEmpty() => new([]);

    /// <summary>
    /// Converts the Mz moment column of a full sample stream to the display force.
    /// </summary>
    public static RotationalForceView Create(IEnumerable<ForceSample> frames, bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(frames);

        try
        {
            // Left-handed takes negate the moment; for example Mz 12.5 becomes -12.5, while
            // right-handed keeps 12.5.
            var mult = isLeftHanded ? -1 : 1;
            List<TimeSample<RotationalForceViewFrame>> resultFrames;

            // Seek to list, instead of IEnumerable
            if (frames is IReadOnlyList<ForceSample> list)
            {
                // Count is known up front, so the list is allocated once at its final size.
                resultFrames = new List<TimeSample<RotationalForceViewFrame>>(list.Count);
                for (var i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    resultFrames.Add(new TimeSample<RotationalForceViewFrame>(item.Time,
                        new RotationalForceViewFrame(mult * item.Mz)));
                }
            }
            else
            {
                // A plain sequence has no known length, so the list grows as items arrive.
                resultFrames = [];
                foreach (var enumFrame in frames)
                {
                    resultFrames.Add(new TimeSample<RotationalForceViewFrame>(enumFrame.Time,
                        new RotationalForceViewFrame(mult * enumFrame.Mz)));
                }
            }

            return new RotationalForceView(resultFrames);
        }
        catch (Exception error)
        {
            // Frames converted before the failure are discarded; the caller gets an empty view
            // instead.
            Log.Model.Error(error, @"Error creating RotationalForceView.");
            return CreateEmpty();
        }
    }

    public RotationalForceView Clone()
    {
        // The new list holds the same elements as the original, but adding to or removing from one
        // list does not affect the other.
        return new RotationalForceView(new List<TimeSample<RotationalForceViewFrame>>(_frames));
    }
}
