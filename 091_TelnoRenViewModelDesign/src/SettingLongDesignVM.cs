/*
 * Adds a long Value that the constructor draws once, using int.MinValue and int.MaxValue as the
 * bounds.
 */
using System;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public class SettingLongDesignVM : SettingDesignVM, ISettingExValueLongVM
    {

        public SettingLongDesignVM()
        {
            Value = DesignRandom.Random.Next(int.MinValue, int.MaxValue);
        }
        public long Value { get; set; }
    }
}
