/*
 * A read-only device name and take file path, both strings.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer;
public interface ITakeDrivenDeviceVM
{
    string Name { get; }
    string TakeFilepath { get; }
}
