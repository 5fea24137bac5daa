/*
 * Defines the ManyConsole "StartApp" command, whose options fill Product, HiveDir and TakeIds. Run
 * does nothing and returns 0, so the command only collects settings, which
 * ProgramConfiguration.Configure reads later.
 */
using System;
using System.Linq;
using ManyConsole;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core;
using TelnoRen.Utilities;

namespace MotionCatalyst
{
    internal sealed class StartAppCommand : ConsoleCommand
    {
        internal MotionCatalystLicense.LicenseProducts Product { get; private set; } = MotionCatalystLicense.LicenseProducts.MotionCatalyst;


        public StartAppCommand()
        {
            IsCommand("StartApp", "Start the application");
            HasLongDescription("Override default options when running the application.");
            
            HasOption("p|product=", "Select product to run as.",
                x =>
                {
                    // A value that fails to parse is ignored, and Product keeps its default of
                    // MotionCatalyst.
                    if (Enum.TryParse(x, out MotionCatalystLicense.LicenseProducts product))
                        Product = product;
                });

            HasOption("d|hiveDir=", "Isolate all data access to a hive directory, useful for developers.",
                hiveDir => { HiveDir = hiveDir; });

            HasOption("t|takes=", "Define DB IDs of takes to play (used for testing)",
                (takeIds) =>
                {
                    var textTakeIds = takeIds.Split(',');
                    // For example, "3,7,12" becomes [3, 7, 12]. int.Parse throws on any
                    // non-numeric piece, including the empty piece left by a trailing comma.
                    TakeIds = textTakeIds.Select(int.Parse).ToArray();
            });
        }

        public string HiveDir { get; private set; }

        public int[] TakeIds { get; private set; }

        public override int Run(string[] remainingArguments)
        {
            return 0;
        }
    }
}
