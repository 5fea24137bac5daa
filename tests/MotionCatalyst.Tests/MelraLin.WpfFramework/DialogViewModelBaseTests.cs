/*
 * Exercises the two dialog view-model bases through small subclasses: NameVM on
 * ViewModelDialogBase and ReactiveNameVM on ViewModelDialogReactiveBase. Each test attaches its
 * recorders or event counters before acting, so it counts only the notifications raised by the
 * action under test. Together the tests pin down when SetValue announces a change, how the close
 * command runs through the overridable RaiseCloseDialog, how HideOnClose turns a close into a
 * hide, and that the loaded/unloaded calls and the reactive observers see the base class's own
 * properties.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using Xunit;

namespace MotionCatalyst.Tests.WpfFramework
{
    public class DialogViewModelBaseTests
    {
        /// <summary>
        /// Exposes the protected helpers of ViewModelDialogBase so the tests can call SetValue with
        /// the force flag, the expression overload of RaisePropertyChanged and the HideOnClose
        /// setter.
        /// </summary>
        private sealed class NameVM : ViewModelDialogBase
        {
            private string _name;

            public string Name
            {
                get => _name;
                set => SetValue(ref _name, value);
            }

            /// <summary>
            /// The name is passed explicitly because this call does not come from the Name setter;
            /// the result is whatever SetValue reports as changed.
            /// </summary>
            public bool SetName(string value, bool force) => SetValue(ref _name, value, force, nameof(Name));

            public void RaiseNameByExpression() => RaisePropertyChanged(() => Name);

            public void Hide() => HideOnClose = true;
        }

        private sealed class ReactiveNameVM : ViewModelDialogReactiveBase
        {
            private string _name;

            public int CloseRequests { get; private set; }

            public string Name
            {
                get => _name;
                set => this.RaiseAndSetIfChanged(ref _name, value);
            }

            /// <summary>
            /// Counts each call before handing on to the base, so a test can tell that the close
            /// command went through this override.
            /// </summary>
            public override void RaiseCloseDialog()
            {
                CloseRequests++;
                base.RaiseCloseDialog();
            }
        }

        /// <summary>
        /// The handler is attached at call time, so assignments made earlier, such as in an object
        /// initializer, are not in the list; the list keeps growing for as long as the view model
        /// raises events.
        /// </summary>
        private static List<string> RecordChanges(INotifyPropertyChanged vm)
        {
            var names = new List<string>();
            vm.PropertyChanged += (_, e) => names.Add(e.PropertyName);
            return names;
        }

        [Theory]
        [InlineData("a", false, true, 1)]   // a new value is stored and announced
        [InlineData("old", false, false, 0)] // the same value is not announced
        [InlineData("old", true, false, 1)]  // forced: announced although unchanged
        public void SetValue_announces_changes(string value, bool force, bool expectChanged, int expectedEvents)
        {
            // Name is set in the initializer before the recorder is attached, so this first
            // assignment is not counted.
            var vm = new NameVM { Name = "old" };
            var names = RecordChanges(vm);

            bool changed = vm.SetName(value, force);

            Assert.Equal(expectChanged, changed);
            Assert.Equal(value, vm.Name);
            // Only Name notifications are counted, so any other property the base raises alongside
            // does not change the result; the forced case expects false but still one event.
            Assert.Equal(expectedEvents, names.Count(n => n == nameof(NameVM.Name)));
        }

        [Fact]
        public void RaisePropertyChanged_takes_the_name_from_the_expression()
        {
            var vm = new NameVM();
            var names = RecordChanges(vm);

            vm.RaiseNameByExpression();

            Assert.Equal(new[] { nameof(NameVM.Name) }, names);
        }

        [Fact]
        public void Close_command_goes_through_the_overridable_close_and_raises_CloseDialog()
        {
            var vm = new ReactiveNameVM();
            int closeDialog = 0;
            vm.CloseDialog += () => closeDialog++;

            vm.CloseDialogCommand.Execute(null);

            Assert.Equal(1, vm.CloseRequests);
            Assert.Equal(1, closeDialog);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Closing_a_dialog_that_hides_on_close_only_hides_it(bool hideOnClose)
        {
            var vm = new NameVM { IsVisible = true };
            if (hideOnClose) vm.Hide();
            var e = new CancelEventArgs();

            // OnClosing is called directly; with HideOnClose the close is expected to be cancelled
            // and IsVisible turned off, otherwise the close goes ahead and IsVisible stays true.
            vm.OnClosing(this, e);

            Assert.Equal(hideOnClose, e.Cancel);
            Assert.Equal(!hideOnClose, vm.IsVisible);
        }

        [Fact]
        public void Loading_and_unloading_set_the_flags_and_raise_each_event_once()
        {
            var vm = new ReactiveNameVM();
            var names = RecordChanges(vm);
            int loaded = 0, unloaded = 0;
            vm.DialogLoaded += () => loaded++;
            vm.DialogUnloaded += () => unloaded++;

            vm.NotifyDialogLoaded(true);
            // A repeated true must neither raise DialogLoaded again nor announce IsDialogLoaded
            // again, hence the totals of one event each and two notifications (true, then false).
            vm.NotifyDialogLoaded(true);
            Assert.True(vm.IsDialogLoaded);
            Assert.True(vm.IsVisible);

            vm.NotifyDialogLoaded(false);
            Assert.False(vm.IsDialogLoaded);
            Assert.False(vm.IsVisible);

            Assert.Equal((1, 1), (loaded, unloaded));
            Assert.Equal(2, names.Count(n => n == nameof(ReactiveNameVM.IsDialogLoaded)));
        }

        [Fact]
        public void Reactive_base_reports_its_own_properties_to_WhenAnyValue()
        {
            var vm = new ReactiveNameVM();
            var seen = new List<bool>();
            // WhenAnyValue emits the current value on subscription, which gives the leading false;
            // each toggle then adds one value.
            using var _ = vm.WhenAnyValue(v => v.IsVisible).Subscribe(seen.Add);

            vm.ToggleVisibleCommand.Execute(null);
            vm.ToggleVisibleCommand.Execute(null);

            Assert.Equal(new[] { false, true, false }, seen);
        }

        [Theory]
        [InlineData(true, new[] { "a", "b" })]
        [InlineData(false, new[] { "b" })]
        public void ObservePropertyChanged_follows_only_the_observed_property(bool beginWithCurrent, string[] expected)
        {
            var vm = new NameVM { Name = "a" };
            var seen = new List<string>();
            // With beginWithCurrent the current "a" is emitted on subscription; in both cases only
            // the change of Name to "b" follows.
            using var _ = vm.ObservePropertyChanged(v => v.Name, beginWithCurrent).Subscribe(seen.Add);

            vm.IsVisible = true; // another property: not followed
            vm.Name = "b";

            Assert.Equal(expected, seen);
        }
    }
}
