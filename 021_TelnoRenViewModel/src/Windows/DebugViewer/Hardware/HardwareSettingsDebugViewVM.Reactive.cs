// Implementation part of the [Reactive] partial properties of HardwareSettingsDebugViewVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware
{
    partial class HardwareSettingsDebugViewVM
    {
        public partial IForcePlateDebugSettingsVM SelectedForcePlate { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial IPressurePlateDebugSettingsVM SelectedPressurePlate { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
