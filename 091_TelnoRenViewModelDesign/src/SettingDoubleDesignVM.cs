/*
 * Adds a double Value that the constructor sets to NextDouble multiplied by Next(0, 1000). For
 * example, 0.5 and 400 give a Value of 200.
 */
using System;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public class SettingDoubleDesignVM : SettingDesignVM, ISettingExValueDoubleVM
    {

        public SettingDoubleDesignVM()
        {
            Value = DesignRandom.Random.NextDouble() * DesignRandom.Random.Next(0, 1000);
        }

        public double Value { get; set; }
    }
}
