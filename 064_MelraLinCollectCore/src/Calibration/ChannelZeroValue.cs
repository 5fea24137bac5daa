/*
 * Pairs a channel number with a double value; as a record struct it compares by value.
 */
namespace MelraLin.Collect.Core.Calibration;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public record struct ChannelZeroValue(int Channel, double Value);

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
