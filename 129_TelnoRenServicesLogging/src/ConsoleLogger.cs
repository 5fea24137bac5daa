/*
 * Writes every message it is given to standard output through Console.WriteLine, with the
 * arguments filled into the format.
 */
using System;

namespace TelnoRen.Services.Logging
{
    public class ConsoleLogger : SimpleLogger
    {
        protected override void Log(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
