/*
 * Immutable result of GetSmartTime: whether the system clock looks correct, its reading, and the
 * saved verified time or null.
 */
using System;

namespace TelnoRen.Licensing;

public sealed class SmartTime
{
	public SmartTime(bool isSystemClockCorrect, DateTime systemClockTime, DateTime? savedTime)
	{
		IsSystemClockCorrect = isSystemClockCorrect;
		SystemClockTime = systemClockTime;
		SavedTime = savedTime;
	}

	public bool IsSystemClockCorrect { get; }
	public DateTime SystemClockTime { get; }
	public DateTime? SavedTime { get; }
}
