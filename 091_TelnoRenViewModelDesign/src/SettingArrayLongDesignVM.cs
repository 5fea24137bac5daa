/*
 * Fills a long-array setting with random sample values at construction.
 */
using System.Linq;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingArrayLongDesignVM : SettingDesignVM, ISettingExArrayLongVM
{
   public SettingArrayLongDesignVM()
   {
      int size = DesignRandom.Random.Next(10);
      // The explicit int, long type arguments widen each non-negative int from Next() to long, so
      // elements stay below int.MaxValue; the length is 0 to 9.
      Value = Enumerable.Range(0, size).Select<int, long>(_ => DesignRandom.Random.Next()).ToArray();
   }

   public long[] Value { get; set; }
}
