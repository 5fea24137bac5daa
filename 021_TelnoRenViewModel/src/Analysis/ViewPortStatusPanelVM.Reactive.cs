// Implementation part of the [Reactive] partial properties of ViewPortStatusPanelVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis;
using DynamicData;
using MelraLin.DomainModel.Core;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using ReactiveUI.SourceGenerators;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Entities.Activities;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using ExtendedObservable = System.ObservableExtensions;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

partial class ViewPortStatusPanelVM
{
    public partial ReadOnlyObservableCollection<IActivityDescriptionVM> Activities { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowActivitySelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ActivitySelectorIsEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowRating { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool StatusVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string InfoText { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string StudentName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string ClubName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowClubSelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string SportName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsInPlaybackMode { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsTakeNullOrReadOnly { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
