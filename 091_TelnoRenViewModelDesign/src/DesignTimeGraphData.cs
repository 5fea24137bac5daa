/*
 * Turns tab-separated text into force-plate samples for design-time graphs. The static constructor
 * runs once, before the class is first used. It skips the first line and maps each remaining line
 * to one ForceSample.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Design;

public static partial class DesignTimeGraphData
{
    static DesignTimeGraphData ()
    {
        // Invariant culture makes numbers parse with a dot as the decimal separator, whatever the
        // machine's locale.
        Culture = CultureInfo.InvariantCulture;
        // Column 0 is time in seconds, columns 1 to 3 are newtons and 4 to 6 are newton-metres, so
        // each row needs at least seven fields.
        ForceFrames = TestData
            .Split ('\n')
            .Skip (1)
            .Select (r => r.Split ('\t'))
            .Select (a => new ForceSample (
                                           Force.FromNewtons (double.Parse (a[1], Culture)),
                                           Force.FromNewtons (double.Parse (a[2], Culture)),
                                           Force.FromNewtons (double.Parse (a[3], Culture)),
                                           Torque.FromNewtonMeters (double.Parse (a[4], Culture)),
                                           Torque.FromNewtonMeters (double.Parse (a[5], Culture)),
                                           Torque.FromNewtonMeters (double.Parse (a[6], Culture)),
                                           TimeSpan.FromSeconds (double.Parse (a[0], Culture))
                                          ));
    }
}
