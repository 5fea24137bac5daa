/*
 * Gives a bool override setting a random starting value through NextBool, from the
 * MelraLin.Utils.Extensions import.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingOpenBoolDesignVM : SettingOpenDesignVM, ISettingOverrideValueBoolVM
{
   public SettingOpenBoolDesignVM()
   {
      Value = DesignRandom.Random.NextBool();
   }

   public bool Value { get; set; }
}
