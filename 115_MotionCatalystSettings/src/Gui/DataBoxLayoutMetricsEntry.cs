using System;
using System.Collections.Generic;
using TelnoRen.Utilities;

namespace MotionCatalyst.Settings.Gui;

/// <summary>
/// Metrics starts as an empty list. If it is set to null, Equals will depend on NullRespectingSequenceEqual's null
/// handling.
/// </summary>
public sealed class DataBoxLayoutMetricsEntry : IEquatable<DataBoxLayoutMetricsEntry>
{
    public List<string> Metrics { get; set; } = [];

    public DataBoxLayoutMetricsEntry()
    {
    }

    public string Activity { get; set; }

    public bool Equals(DataBoxLayoutMetricsEntry other)
    {
        if (other == null)
        {
            return false;
        }

        return Activity == other.Activity && Metrics.NullRespectingSequenceEqual(other.Metrics);
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((DataBoxLayoutMetricsEntry)obj);
    }

    public override int GetHashCode()
    {
        // Hashes the list contents without regard to order, so entries that are equal by content
        // hash the same.
        int metricsHash = 0;
        if (Metrics != null)
        {
            foreach (var metric in Metrics)
            {
                metricsHash += metric?.GetHashCode() ?? 0;
            }
        }

        return HashCode.Combine(Activity, metricsHash);
    }
}
