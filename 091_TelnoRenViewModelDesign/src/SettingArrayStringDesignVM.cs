/*
 * Fills a string-array setting with 0 to 9 random strings, since Next(10) never returns 10; the
 * array can be empty.
 */
using System.Linq;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingArrayStringDesignVM : SettingDesignVM, ISettingExArrayStringVM
{
   public SettingArrayStringDesignVM()
   {
      int size = DesignRandom.Random.Next(10);
      Value = Enumerable.Range(0, size).Select(_ => DesignRandom.Random.NextString(10, true)).ToArray();
   }

   public string[] Value { get; set; }
}
