using TelnoRen.Exceptions;

namespace TelnoRen.Model.Hardware.Audio;

/// <summary>
/// Raised when the audio trigger cannot start streaming, with the underlying error kept as the
/// inner exception.
/// </summary>
public class AudioTriggerDeviceException(string s, Exception exception) : TelnoRenException(s, exception);
