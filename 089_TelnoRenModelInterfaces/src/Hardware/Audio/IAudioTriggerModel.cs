/*
 * Starts and stops an audio trigger on a settable device, raising events for audio values and for
 * triggers that carry a value and a time span.
 */
using MelraLin.Collect.Core.Audio;

namespace TelnoRen.Model.Interfaces.Hardware.Audio;

public interface IAudioTriggerModel : IDisposable
{
	void Start();
	void Stop();

	event Action<double> AudioValueChanged;
	event Action<double, TimeSpan> AudioTriggered;

	double AudioTriggerPercent { get; set; }
	bool IsEnabled { get; set; }
	bool IsVisible { get; set; }

	IAudioDevice AudioDevice { get; set; }
}
