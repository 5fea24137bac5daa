// Implementation part of the [Reactive] partial properties of BookmarksVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Model.Analysis;
using ObservableExtensions = TelnoRen.Utilities.ObservableExtensions;

namespace TelnoRen.ViewModel.Analysis;

partial class BookmarksVM
{
    public partial IBookmarkMarkerVM MarkerA1 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA2 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA3 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA4 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA5 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerA6 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB1 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB2 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB3 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB4 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB5 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial IBookmarkMarkerVM MarkerB6 { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
