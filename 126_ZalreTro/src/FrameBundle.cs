/*
 * A plain holder that pairs a primary and a secondary Measurement with an index and a DoublePair
 * of settings. Each field has a getter and a setter.
 */
using System;

internal sealed class FrameBundle
{
    /// <summary>
    /// Primary frame
    /// </summary>
	private Measurement primaryFrame;

    /// <summary>
    /// Secondary frame
    /// </summary>
	private Measurement secondaryFrame;

    /// <summary>
    /// Index
    /// </summary>
	private int index;

    /// <summary>
    /// Settings
    /// </summary>
	private DoublePair settings;


	/// <summary>
	/// Sets nothing. Every field keeps its default value until its setter is called.
	/// </summary>
	public FrameBundle() {
	}

	public Measurement GetPrimaryFrame()
	{
        return primaryFrame;
	}

	public void SetPrimaryFrame(Measurement frame)
	{
        primaryFrame = frame;
	}

	public Measurement GetSecondaryFrame()
	{
        return secondaryFrame;
	}

	public void SetSecondaryFrame(Measurement frame)
	{
        secondaryFrame = frame;
	}

	public int GetIndex()
	{
        return index;
	}

	public void SetIndex(int value)
	{
        index = value;
	}

	public DoublePair GetSettings()
	{
        return settings;
	}

	public void SetSettings(DoublePair value)
	{
        settings = value;
	}
}
