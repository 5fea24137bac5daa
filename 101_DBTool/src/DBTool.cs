using ManyConsole;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Processes;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.NetFx.Extensions;
using Microsoft.VisualBasic.FileIO;

namespace DBTool
{
    public static class DBTool
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Logging must be initialised before any command runs, since the operations log
            // through Log.General.
            Log.Init(new LoggingService(LoggingService.LogServiceType.ConsoleOnly));
            Console.WriteLine("Motion Catalyst Database Tools");
            // Returns the dispatcher's exit code, which includes the command's own Run result.
            return ConsoleCommandDispatcher.DispatchCommand(GetCommands(), args, Console.Out);
        }

        private static IEnumerable<ConsoleCommand> GetCommands()
        {
            // Tell ManyConsole to find all ConsoleCommand implementors 
            // in the specified assembly.
            return ConsoleCommandDispatcher.FindCommandsInSameAssemblyAs(typeof(DBTool));
        }
    }
}
