/*
 * Runs a processing step on a take already loaded with data.
 */
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakePreprocessor
{
    void Process(ITakeWithData take);
}
