// Implementation part of the [Reactive] partial properties of SensorPlateLayoutSettingsBaseVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Settings.Hardware;

partial class SensorPlateLayoutSettingsBaseVM
{
    public partial string UnitMetricLabel { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
