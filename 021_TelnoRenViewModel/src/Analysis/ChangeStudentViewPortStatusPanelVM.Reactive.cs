// Implementation part of the [Reactive] partial properties of ChangeStudentViewPortStatusPanelVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Analysis;

partial class ChangeStudentViewPortStatusPanelVM
{
    public partial bool ShowChangeUserSelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowChangeStudent { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowAvailableStudentsList { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
