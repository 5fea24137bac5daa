// Stand-in for CliFx: the process console (standard input, output and error).
using System;
using System.IO;

namespace CliFx.Infrastructure
{
    public sealed class SystemConsole : IConsole
    {
        public TextReader Input => Console.In;

        public TextWriter Output => Console.Out;

        public TextWriter Error => Console.Error;
    }
}
