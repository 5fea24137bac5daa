/*
 * Rearranges the cells of a BrisaVo pressure frame into pad layout, chosen by hardware version
 * number. Versions 2, 3, 4 and 6 each have a mapping; any other version returns the input frame
 * itself. Each mapping writes into a clone, so the caller's frame stays unchanged. The version 6
 * mapping is driven by a table of cell pairs, loaded once from an embedded CSV resource when the
 * class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZalreTro;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
  /// <summary>
  /// Reorders raw BrisaVo frames into pad layout according to the pad's hardware version. Each
  /// mapping returns a new frame and does not alter the input.
  /// </summary>
  internal static class BrisaVoFrameMapping2
  {
    static BrisaVoFrameMapping2()
    {
      Standalone10Transforms = new List<int[]>();
      var s = FileHelper.GetResourceFileString(Assembly.GetExecutingAssembly(), "PressurePad.BrisaVo.32x64-3.csv");
      var rows = s.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
      
      // skip first line
      for (int i = 1; i < rows.Length; i++)
      {
        var row = rows[i];
        var parts = row.Split(new[] { ','}, StringSplitOptions.RemoveEmptyEntries);
        // A malformed number in the resource makes Convert.ToInt32 throw here, which surfaces as a
        // TypeInitializationException on the first call into the class.
        var ints = parts.Select(part => Convert.ToInt32(part)).ToArray();
        Standalone10Transforms.Add(ints);
      }
    }

    internal static IDataFrame MapFrameByRevision(IDataFrame f, PressurePadVersion ppSpecs)
    {
      if (ppSpecs.Version == 2)
      {
        return MapRev11(f);
      }

      if (ppSpecs.Version == 3)
      {
        return MapRev10(f);
      }

      if (ppSpecs.Version == 4)
      {
        return MapRev12(f);
      }

      if (ppSpecs.Version == 6)
      {
        return MapStandalone10(f);
      }

      return f;
    }

    private static IDataFrame MapRev10(IDataFrame f)
    {
      var fp = f.Clone();

      for (int y = 0; y < f.Height; y++)
      {
        for (int x = 0; x < f.Width; x++)
        {
          // Rotates the rows by half the height. With a height of 32, output row 0 takes source
          // row 16 and output row 16 takes source row 0; columns stay the same.
          int py = (y + f.Height / 2) % f.Height;
          int px = x;
          ushort v = f.getData(px, py);
          fp.setData(x, y, v);
        }
      }

      return fp;
    }

    private static IDataFrame MapRev11(IDataFrame f)
    {
      var fp = f.Clone();
      return fp.transformFrame(90, false);
    }


    private static IDataFrame MapRev12(IDataFrame f)
    {
      var fp = f.Clone();

      // top half first
      for (int y = 0; y < f.Height / 2; y++)
      {
        for (int x = 0; x < f.Width; x++)
        {
          var v = f.getData(x, y);

          // Each source row splits into halves that fill a pair of output rows: right-half cells
          // go to the odd row 2y+1, left-half cells to the even row 2y. In a 64-wide frame, source
          // (40, 5) lands at (8, 11).
          if (x >= f.Width / 2)
          {
            var ty = (y * 2) + 1;
            var tx = x - (f.Width / 2);

            fp.setData(tx, ty, v);
          }
          else
          {
            var ty = (y * 2) + 0;
            var tx = x + (f.Width / 2) - (f.Width / 2);
            fp.setData(tx, ty, v);
          }

        }
      }
      // then bottom half
      for (int y = f.Height / 2; y < f.Height; y++)
      {
        for (int x = 0; x < f.Width; x++)
        {
          var v = f.getData(x, y);

          if (x >= f.Width / 2)
          {
            var ty = (y * 2) + 1 - f.Height;
            var tx = x;

            fp.setData(tx, ty, v);
          }
          else
          {
            // In the bottom half, rows fold back from the top. With height 32 and width 64, source
            // (10, 20) is in the left half, so ty = 40 - 32 = 8 and tx = 42.
            var ty = (y * 2) + 0 - f.Height;
            var tx = x + f.Width / 2;
            fp.setData(tx, ty, v);
          }

        }
      }

      ushort[,] left = new ushort[32, 32];
      ushort[,] right = new ushort[32, 32];
      // This fixed 32 by 64 pass shifts the interleaved rows by 16: output row y takes row (y+16)
      // mod 32, read as left and right 32-column halves.
      for (int y = 0; y < 32; y++)
      {
        for (int x = 0; x < 32; x++)
        {
          var y2 = (y + 16) % 32;
          var x1 = x;
          var x2 = x + 32;
          left[y, x] = fp.getData(x1, y2);
          right[y, x] = fp.getData(x2, y2);
        }
      }

      // now assemble 
      var f2 = f.Clone();
      for (int y = 0; y < 32; y++)
      {
        for (int x = 0; x < 32; x++)
        {
          int x1 = x;
          int x2 = x + 32;
          f2.setData(x1, y, left[y, x]);
          f2.setData(x2, y, right[y, x]);
        }
      }

      return f2;
    }

    private static readonly List<int[]> Standalone10Transforms;

    private static IDataFrame MapStandalone10(IDataFrame f)
    {
      var fp = f.Clone();
      foreach (var t in Standalone10Transforms)
      {
        // Each CSV row is read as destination x, destination y, source x, source y. Destination
        // cells that no row names keep the clone's original value.
        var to = t[3];
        var ro = t[2];
        var z = t[1];
        var i = t[0];
        var d =f.getData(ro,to);
        fp.setData(i,z,d);
      }
      return fp;
    }
  }
}
