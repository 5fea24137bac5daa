/*
 * Gives a string setting a random value through the NextString extension at construction.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingStringDesignVM : SettingDesignVM, ISettingExValueStringVM
{
   public SettingStringDesignVM()
   {
      Value = DesignRandom.Random.NextString(10, true);
   }

   public string Value { get; set; }
}
