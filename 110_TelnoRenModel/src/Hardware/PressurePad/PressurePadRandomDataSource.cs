/*
 * Produces a DataSource of randomly filled raw pressure frames, one every samplePeriodMs for
 * durationPeriodMs, sized to the pad's full physical column count. Frames come from
 * RawPressureSamplePool and are filled row by row with readings from 0 to 999. Each frame is
 * stamped with its time offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Utils.Types.Extensions;
using MathNet.Numerics.Random;
using UnitsNet.Units;

namespace TelnoRen.Model.Hardware.PressurePad
{
    public static class PressurePadRandomDataSource
    {
        public static DataSource<RawPressureSample> CreateRandomDataSource(
            IPressurePadLayout pressurePadLayout,
            PressurePadVersion pressurePadVersion,
            Random? rand = null,
            int samplePeriodMs = 10,
            int durationPeriodMs = 5000)
        {
            rand = rand ?? new Random();
            var versionWithInsensitiveArea = pressurePadVersion as IPressurePadVersionWithInsensitiveArea;
            var looksLikeASplitPad = pressurePadLayout is IDualPressurePadLayout;
            // Pad versions with an insensitive area use TotalColumns, doubled for a dual layout:
            // 32 total columns on a split pad give 64-column frames. Other versions use the
            // layout's column count.
            var numCols = versionWithInsensitiveArea != null
                ? versionWithInsensitiveArea.TotalColumns * (looksLikeASplitPad ? 2 : 1)
                : pressurePadLayout.Columns;
            var rows = pressurePadLayout.Rows;
            var samples =
                Enumerable.Range(0, durationPeriodMs / samplePeriodMs).Select(i =>
                {
                    var data = rand.NextInt32Sequence(0, 1000).Take(rows * numCols);
                    var time = TimeSpan.FromMilliseconds(i * samplePeriodMs);
                    var sample = RawPressureSamplePool.Get(rows, numCols, PressureUnit.Pascal, 1.0, time);
                    var dataArray = sample.Data;
                    int idx = 0;
                    foreach (var val in data)
                    {
                        int r = idx / numCols;
                        int c = idx % numCols;
                        dataArray[r, c] = val;
                        idx++;
                    }
                    return sample;
                }).ToList().AsReadOnly();
            var dataSource = new DataSource<RawPressureSample>("Random data", samples, samplePeriodMs.ms());
            return dataSource;
        }
    }
}
