/*
 * Abstraction for starting a process by file name, with optional arguments.
 */
namespace TelnoRen.Utilities.BrowserHelper
{
    public interface IProcessRunner
    {
        void Start(string fileName);
        void Start(string fileName, string arguments);
    }
}
