// Implementation part of the [Reactive] partial properties of SensorPlateSettingsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Collections;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Utilities;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    partial class SensorPlateSettingsVM
    {
        public partial IReadOnlyCollection<string> SensorPlateErrorMessages { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial bool NoSensorPlatesAvailable { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
