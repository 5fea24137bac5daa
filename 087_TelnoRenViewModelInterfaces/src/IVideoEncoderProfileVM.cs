/*
 * Wraps an encoder profile with its name, an enabled flag and a driver warning flag.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces;

public interface IVideoEncoderProfileVM
{
    string Name { get; }
    IVideoEncoderProfile Profile { get; }
    bool IsEnabled { get; }
    bool HasNvidiaDriverWarning { get; }
}
