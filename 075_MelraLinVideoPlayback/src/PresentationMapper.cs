/*
 * Converts between playback times and source frame indices at a fixed frame rate, optionally with
 * frame doubling, where each source frame becomes two output frames told apart by a field parity
 * of 0 or 1. Durations are fixed at construction. For indices inside the clip,
 * MapToPresentationTime and MapToSourceFrame invert each other at output-frame boundaries.
 */
namespace MelraLin.Video.Playback;

using MelraLin.Utils.Types;
using System;

public sealed class PresentationMapper
{
	private readonly TimeSpan _sourceFrameDuration;
	private readonly TimeSpan _outputFrameDuration;
	private readonly bool _isFrameDoubling;
	private readonly int _frameCount;

	public TimeSpan SourceFrameDuration => _sourceFrameDuration;
	public TimeSpan OutputFrameDuration => _outputFrameDuration;
	public bool IsFrameDoubling => _isFrameDoubling;
	public int FrameCount => _frameCount;

	/// <summary>
	/// The frame rate gives the source frame duration, rounded to whole ticks (25/1 gives 400,000
	/// ticks); with frame doubling each source frame is shown as two output frames of half that
	/// duration. A rate without a positive numerator and denominator gives zero durations.
	/// </summary>
	public PresentationMapper(Rational frameRate, int frameCount, bool isFrameDoubling)
	{
		_sourceFrameDuration = frameRate.Numerator > 0 && frameRate.Denominator > 0
			? TimeSpan.FromTicks((TimeSpan.TicksPerSecond * frameRate.Denominator + frameRate.Numerator / 2) / frameRate.Numerator)
			: TimeSpan.Zero;
		// Odd tick counts lose one tick when halved.
		_outputFrameDuration = isFrameDoubling ? TimeSpan.FromTicks(_sourceFrameDuration.Ticks / 2) : _sourceFrameDuration;
		_isFrameDoubling = isFrameDoubling;
		_frameCount = frameCount;
	}

	public void MapToSourceFrame(TimeSpan presentationTime, out int sourceFrameIndex, out int fieldParity)
	{
		if (_outputFrameDuration.Ticks <= 0)
		{
			sourceFrameIndex = 0;
			fieldParity = 0;
			return;
		}

		if (_isFrameDoubling)
		{
			// Example: at 25/1 doubled, output frames last 200,000 ticks, so 0.5 s (5,000,000
			// ticks) gives output index 25, source frame 12, parity 1.
			var outputIndex = presentationTime.Ticks / _outputFrameDuration.Ticks;
			sourceFrameIndex = (int)(outputIndex / 2);
			fieldParity = (int)(outputIndex % 2);
		}
		else
		{
			sourceFrameIndex = (int)(presentationTime.Ticks / _sourceFrameDuration.Ticks);
			fieldParity = 0;
		}

		// Times past the end hold on the last frame; a frame count of zero or less always yields
		// frame 0.
		sourceFrameIndex = Math.Clamp(sourceFrameIndex, 0, Math.Max(0, _frameCount - 1));
	}

	public TimeSpan MapToPresentationTime(int sourceFrameIndex, int fieldParity)
	{
		if (_isFrameDoubling)
		{
			// Indices past the clip are not clamped here.
			return TimeSpan.FromTicks((sourceFrameIndex * 2 + fieldParity) * _outputFrameDuration.Ticks);
		}

		return TimeSpan.FromTicks(sourceFrameIndex * _sourceFrameDuration.Ticks);
	}

	public Rational GetOutputFrameRate()
	{
		if (_outputFrameDuration.Ticks <= 0) return Rational.Zero;
		// Truncates the rate to thousandths, e.g. 50 fps becomes 50000/1000.
		return new Rational((int)(TimeSpan.TicksPerSecond / (double)_outputFrameDuration.Ticks * 1000), 1000);
	}
}
