// Implementation part of the [Reactive] partial properties of SensorPlateLayoutSettingsLiveVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;
using UnitsNet.Units;
using MelraLin.Utils.Rx;
using Unit = System.Reactive.Unit;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    partial class SensorPlateLayoutSettingsLiveVM
    {
        public partial IDeviceLayoutSelectorVM[] DeviceLayouts { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial bool ShowLayoutSelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial bool ShowGapLabel { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial IDeviceLayoutSelectorVM SelectedDeviceLayout { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
