/*
 * Gives a bool setting a random value at construction through the NextBool extension from
 * MelraLin.Utils.Extensions.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingBoolDesignVM : SettingDesignVM, ISettingExValueBoolVM
{
   public SettingBoolDesignVM()
   {
      Value = DesignRandom.Random.NextBool();
   }

   public bool Value { get; set; }
}
