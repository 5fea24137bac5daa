/*
 * Gives a double override setting a random value: NextDouble in [0, 1) times Next(0, 1000) in 0 to
 * 999 lands in [0, 999); for example, 0.5 times 400 gives 200.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingOpenDoubleDesignVM : SettingOpenDesignVM, ISettingOverrideValueDoubleVM
{
   public SettingOpenDoubleDesignVM()
   {
      Value = DesignRandom.Random.NextDouble() * DesignRandom.Random.Next(0, 1000);
   }

   public double Value { get; set; }
}
