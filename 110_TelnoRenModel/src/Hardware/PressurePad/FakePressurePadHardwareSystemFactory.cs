/*
 * Builds a simulated pressure-pad hardware system that replays 500 randomly filled frames, one
 * every 10 ms, about five seconds of data. Each frame is taken from RawPressureSamplePool, filled
 * row by row with random readings and stamped with its time offset. The frames are wrapped in a
 * DataSource and handed to HardwareSystemPressurePadFromData, together with the given identifier,
 * version, layout, clock factory and timer factory.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.PressurePad;
using MelraLin.Utils.Types.Extensions;
using MathNet.Numerics.Random;
using TelnoRen.Utilities.Time;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Hardware.PressurePad
{
    public static class FakePressurePadHardwareSystemFactory
    {
        public static IHardwareSystemPressurePad CreateWithRandomData(
            PressurePadVersion pressurePadVersion,
            IPressurePadLayout pressurePadLayout,
            IPrecisionClockFactory clockFactory,
            IPrecisionTimerFactory timerFactory,
            PressurePadIdentifier pressurePadId = null)
        {
            ArgumentNullException.ThrowIfNull(pressurePadVersion);
            ArgumentNullException.ThrowIfNull(clockFactory);
            var rand = new Random();
            var samplePeriod = 10.ms();
            var rows = pressurePadLayout.Rows;
            var cols = pressurePadLayout.Columns;
            var samples =
                Enumerable.Range(0, 500).Select(i =>
                {
                    // Random readings from 0 to 999, exactly one for each cell of the rows × cols
                    // grid.
                    var data = rand.NextInt32Sequence(0, 1000).Take(rows * cols);
                    // Frame i is stamped at i × 10 ms, so the last frame (i = 499) sits at 4990
                    // ms.
                    var time = TimeSpan.FromMilliseconds(i * samplePeriod.TotalMilliseconds);
                    var sample = RawPressureSamplePool.Get(rows, cols, PressureUnit.Pascal, 1.0, time);
                    var dataArray = sample.Data;
                    int idx = 0;
                    foreach (var val in data)
                    {
                        // Row-major fill: with 4 columns, index 5 lands at row 1, column 1.
                        int r = idx / cols;
                        int c = idx % cols;
                        dataArray[r, c] = val;
                        idx++;
                    }
                    return sample;
                }).ToList().AsReadOnly();
            var dataSource = new DataSource<RawPressureSample>("Random data", samples, samplePeriod);
            var fakeHardwareFactory = new HardwareSystemPressurePadFromData(pressurePadId, pressurePadVersion, pressurePadLayout, dataSource, clockFactory, timerFactory);
            return fakeHardwareFactory;
        }
    }
}
