/*
 * Fills a double-array setting with random sample values at construction.
 */
using System.Linq;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingArrayDoubleDesignVM : SettingDesignVM, ISettingExArrayDoubleVM
{
   public SettingArrayDoubleDesignVM()
   {
      // Next(10) yields 0 to 9, so the array can be empty; each element lies in [0, 1).
      int size = DesignRandom.Random.Next(10);
      Value = Enumerable.Range(0, size).Select(_ => DesignRandom.Random.NextDouble()).ToArray();
   }

   public double[] Value { get; set; }
}
