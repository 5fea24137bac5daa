/*
 * Declares an object-valued setting whose Value stays null until a caller sets it.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingUnknownDesignVM : SettingDesignVM, ISettingExValueObjectVM
{
   public SettingUnknownDesignVM()
   {
   }

   public object Value { get; set; }
}
