/*
 * Declares a string choice setting; nothing assigns Value or Values, and Values has a private
 * setter, so the list is always null.
 */
using System.Collections.Generic;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingStringValuesDesignVM : SettingDesignVM, ISettingExValuesStringVM
{
   public SettingStringValuesDesignVM()
   {
   }

   public string Value { get; set; }
   public IReadOnlyList<string> Values { get; private set; }
}
