/*
 * Groups one student's export items under a single header. The header has a recording count label
 * and an expand flag. Setting that flag cascades to every item, so the group and its items stay in
 * step.
 */
using System.Collections.Generic;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library
{
    public sealed class ExportTakeVM : ReactiveObject, IExportTakeVM
    {
        private bool _isExpanded;

        public ExportTakeVM(
            Interfaces.Library.IStudentMediaVM studentMediaVM,
            string studentName,
            List<IExportTakeItemVM> items
        )
        {
            StudentName = studentName;
            Items = items;
            // A group starts expanded only if the owner's TakesToExport list is empty at
            // construction time. Its items are set to the same state.
            _isExpanded = studentMediaVM.TakesToExport.Count == 0;
            foreach (IExportTakeItemVM item in Items)
            {
                item.IsExpanded = _isExpanded;
            }
        }

        public string StudentName { get; }

        public List<IExportTakeItemVM> Items { get; }

        public string RecordingCountLabel
        {
            get
            {
                // Only a count of exactly 1 uses the singular; zero gives "0 Recordings".
                if (Items.Count == 1)
                {
                    return "1 Recording";
                }

                return $"{Items.Count} Recordings";
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                // Items are updated before the group notifies, so bindings see consistent item
                // states.
                foreach (IExportTakeItemVM item in Items)
                {
                    item.IsExpanded = value;
                }

                this.RaisePropertyChanged(nameof(IsExpanded));
            }
        }
    }
}
