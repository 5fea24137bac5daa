using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// One entry of the camera layout selector (1 to 4 angles). It is always visible; IsEnabled is
    /// switched by the multi view as the number of available angles changes.
    /// </summary>
    public sealed class ScreenLayoutItemVM : ReactiveObject, IScreenLayoutItemVM
    {
        private bool _isEnabled;

        public ScreenLayoutItemVM(ViewAnglesEnum viewMode, string title)
        {
            ViewMode = viewMode;
            Title = title;
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public string Title { get; }

        public bool Visibility => true;

        public ViewAnglesEnum ViewMode { get; }
    }
}
