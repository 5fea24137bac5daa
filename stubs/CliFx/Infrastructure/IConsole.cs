// Stand-in for CliFx: the console a command writes to and reads from.
using System.IO;

namespace CliFx.Infrastructure
{
    public interface IConsole
    {
        TextReader Input { get; }

        TextWriter Output { get; }

        TextWriter Error { get; }
    }
}
