/*
 * Design-time sample for the warnings stack: one fixed warning, shown and dismissable, with no
 * dismiss command assigned.
 */
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
    public sealed class DataBoxWarningsStackDesignVM : IDataBoxWarningsStackVM
    {
        public DataBoxWarningsStackDesignVM()
        {
            // The list is wrapped read-only, so Warnings cannot be used to add entries.
            Warnings = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(["Test warning"]));
            ShowWarnings = true;
            CanDismiss = true;
        }

        public ReadOnlyObservableCollection<string> Warnings { get; }

        public bool CanDismiss { get; set; }

        /// <summary>
        /// Never assigned here, so it stays null unless a caller sets it.
        /// </summary>
        public ICommand DismissCommand { get; set; }

        public bool ShowWarnings { get; set; }

        public void Dispose()
        {
        }
    }
}
