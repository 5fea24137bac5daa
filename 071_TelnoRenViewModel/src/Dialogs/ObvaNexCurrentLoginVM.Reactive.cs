// Implementation part of the [Reactive] partial properties of ObvaNexCurrentLoginVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Dialogs;

partial class ObvaNexCurrentLoginVM
{
    public partial IObvaNexUserProfileVM? UserProfileVM { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsLoggedIn { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsLoginFailed { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
