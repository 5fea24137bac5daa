/*
 * Adds a string Value to the override setting, filled once by NextString(10, true) after the base
 * constructors run. Later sets raise no notification.
 */
using System;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SettingOpenStringDesignVM : SettingOpenDesignVM, ISettingOverrideValueStringVM
    {
        public SettingOpenStringDesignVM()
        {
            Value = DesignRandom.Random.NextString(10, true);
        }
        public string Value { get; set; }


    }
}
