// Stand-in for CliFx: a command the application runs; its options are bound to its properties before ExecuteAsync.
using System.Threading.Tasks;
using CliFx.Infrastructure;

namespace CliFx
{
    public interface ICommand
    {
        ValueTask ExecuteAsync(IConsole console);
    }
}
