/*
 * Extends the double setting with Max, Min and Step, each drawn separately in the constructor the
 * same way as Value. Default stays null and ResetToDefaultValueCommand returns null.
 */
using System;
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SettingDoubleRangeDesignVM : SettingDoubleDesignVM, ISettingExValueDoubleRangeVM
    {

        /// <summary>
        /// Runs after the SettingDoubleDesignVM and SettingDesignVM constructors, so Value, Name
        /// and CanEdit are already set.
        /// </summary>
        public SettingDoubleRangeDesignVM()
        {
            Max = DesignRandom.Random.NextDouble() * DesignRandom.Random.Next(0, 1000);
            Min = DesignRandom.Random.NextDouble() * DesignRandom.Random.Next(0, 1000);
            Step = DesignRandom.Random.NextDouble() * DesignRandom.Random.Next(0, 1000);
        }


        public double? Default { private set; get; }
        public double? Max { get; }
        public double? Min { get; }
        public ICommand ResetToDefaultValueCommand => null;

        public double? Step { get; }
    }
}
