/*
 * Lets callers pick one recorded test take and play it back through the force-plate and
 * pressure-pad devices. A take can be chosen by index or by motion-plate version and swing type;
 * the second form looks up the index and delegates. The first time a take is selected, its
 * playback driver is created, loaded from the take's file and cached, so later selections of that
 * take reuse it. Both devices are pointed at the same driver before the selection changes and
 * SelectedTakeChanged fires.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Collect.Devices.ForcePlate;
using TelnoRen.Collect.Devices.PressurePad;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Collect.Devices
{
    public class MotionPlateTestDevices : IMotionPlateTestDevices
    {
        private readonly HardwareSettings _hwSettings;
        private TestTakeInfo[] _takes;
        private readonly TakeDrivenForcePlateDevice _forcePlateDevice;
        private readonly TakeDrivenPressurePlateDevice _pressurePadDevice;
        private TestTakeInfo _selectedTake;

        /// <summary>
        /// Starting with an empty handler lets the setters raise the event without a null check.
        /// </summary>
        public event EventHandler SelectedTakeChanged = (d, e) => { };

        public event EventHandler TakesChanged = (d, e) => { };

        /// <summary>
        /// Keyed by take instance; an entry is added only after LoadTake has succeeded.
        /// </summary>
        private readonly Dictionary<TestTakeInfo, TakePlaybackDriver> _takeInfoToDriver;

        public MotionPlateTestDevices(HardwareSettings hwSettings)
        {
            _hwSettings = hwSettings;
            _takeInfoToDriver = new Dictionary<TestTakeInfo, TakePlaybackDriver>();
        }

        public TestTakeInfo[] Takes
        {
            get { return _takes; }
            private set
            {
                // Assigning the same array reference does nothing and raises no event.
                if (_takes == value) return;
                _takes = value;
                TakesChanged(this, null);
            }
        }

        public TestTakeInfo SelectedTake
        {
            get { return _selectedTake; }
            private set
            {
                if (_selectedTake == value) return;
                _selectedTake = value;
                SelectedTakeChanged(this, null);
            }
        }

        public int SelectedTakeIndex { get; private set; }

        public void SetTake(int motionPlateVersion, TestTakeSwingType takeSwingType)
        {
            // A negative index means no take matched; the error is logged and the selection stays
            // as it was.
            var index = _takes.FirstIndexBy(t => t.MotionPlateVersion == motionPlateVersion && t.TakeSwingType == takeSwingType);
            if (index < 0)
            {
                Log.Collect.ErrorFormat("MotionPlateTestDevices.SetTake(): Could not find take with MP({0}) and swing type ({1}).",
                    motionPlateVersion, takeSwingType);
                return;
            }
            SetTake(index);
        }

        public void SetTake(int index)
        {
            try
            {
                // SelectedTakeIndex starts at 0, so the null check lets the first call with index
                // 0 go through.
                if (index == SelectedTakeIndex && SelectedTake != null) return;
                var take = _takes[index];
                Log.Collect.DebugFormat("MotionPlate4TestDevices.SetTake(): Setting test take ({0}) with path ({1}).", take.Name, take.TakeFilepath );
                TakePlaybackDriver takePlaybackDriver;
                if (!_takeInfoToDriver.TryGetValue(take, out takePlaybackDriver))
                {
                    takePlaybackDriver = new TakePlaybackDriver(take.TakeFilepath);
                    takePlaybackDriver.LoadTake();
                    _takeInfoToDriver[take] = takePlaybackDriver;
                }

                // Both devices get the driver before SelectedTake changes, so SelectedTakeChanged
                // handlers see them already switched; SelectedTakeIndex is still the old value
                // while that event runs.
                _forcePlateDevice.SetDriver(takePlaybackDriver);
                _pressurePadDevice.SetDriver(takePlaybackDriver);
                SelectedTake = take;
                SelectedTakeIndex = index;
            }
            catch (Exception e)
            {
                // An out-of-range index or a failed load ends up here, leaving the previous
                // selection in place.
                Log.Collect.Error("MotionPlate4TestDevices.SetTake(): " + e);
            }
        }

        public IForcePlateDevice GetForcePlateDevice()
        {
            return _forcePlateDevice;
        }

        public IPressurePadDevice GetPressurePadDevice()
        {
            return _pressurePadDevice;
        }
    }
}
