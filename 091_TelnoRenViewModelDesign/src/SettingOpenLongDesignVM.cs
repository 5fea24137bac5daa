/*
 * Gives a long override setting a random value from Next(int.MinValue, int.MaxValue), which
 * excludes int.MaxValue, so the value stays within int range.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingOpenLongDesignVM : SettingOpenDesignVM, ISettingOverrideValueLongVM
{
   public SettingOpenLongDesignVM()
   {
      Value = DesignRandom.Random.Next(int.MinValue, int.MaxValue);
   }

   public long Value { get; set; }
}
