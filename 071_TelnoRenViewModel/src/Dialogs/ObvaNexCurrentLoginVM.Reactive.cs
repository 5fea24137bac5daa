// Implementation part of the [Reactive] partial properties of ObvaNexCurrentLoginVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

partial class ObvaNexCurrentLoginVM
{
    public partial IObvaNexUserProfileVM? UserProfileVM { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsLoggedIn { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsLoginFailed { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
