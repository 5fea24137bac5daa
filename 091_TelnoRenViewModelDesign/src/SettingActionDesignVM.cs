/*
 * Exposes an action-kind setting; Value starts null, and DoCommand, with no setter or initializer,
 * is always null.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class SettingActionDesignVM : SettingDesignVM, ISettingExValueActionVM
{
   public SettingActionDesignVM()
   {
   }

   public Action Value { get; set; }
   public ICommand DoCommand { get; }
}
