/*
 * Extends the long setting with nullable Max, Min and Step, each drawn separately in the
 * constructor with int.MinValue and int.MaxValue as bounds. Default has a private setter that
 * nothing calls, so it stays null, and ResetToDefaultValueCommand returns null on each read.
 */
using System;
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SettingLongRangeDesignVM : SettingLongDesignVM, ISettingExValueLongRangeVM
    {

        /// <summary>
        /// Runs after the base constructors, which have already set Value, Name and CanEdit.
        /// </summary>
        public SettingLongRangeDesignVM()
        {
            Max = DesignRandom.Random.Next(int.MinValue, int.MaxValue);
            Min = DesignRandom.Random.Next(int.MinValue, int.MaxValue);
            Step = DesignRandom.Random.Next(int.MinValue, int.MaxValue);
        }


        public long? Default { private set; get; }
        public long? Max { get; }
        public long? Min { get; }
        public ICommand ResetToDefaultValueCommand => null;

        public long? Step { get; }
    }
}
