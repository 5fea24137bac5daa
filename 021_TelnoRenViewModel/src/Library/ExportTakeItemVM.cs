/*
 * View model for one take in an export list. It holds fixed display data: title, description,
 * thumbnail and take id. It has an expand flag that raises change notifications. Its remove
 * command hands the item back to the owning student media view model, which takes it off the list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library;

namespace TelnoRen.ViewModel.Library
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    public sealed class ExportTakeItemVM : ReactiveObject, IExportTakeItemVM
    {
        private readonly IStudentMediaVM _ownerVM;
        private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _removeCommand;
        private bool _isExpanded;

        public ExportTakeItemVM(IStudentMediaVM ownerVM, int takeId, string thumbnailUri, string title,
            string description)
        {
            _ownerVM = ownerVM;
            // The command runs Remove synchronously on execution and has no can-execute condition.
            _removeCommand = ReactiveCommand.Create(Remove);
            Description = description;
            TakeId = takeId;
            ThumbnailURI = thumbnailUri;
            Title = title;
        }

        public string Description { get; }

        public string ThumbnailURI { get; }

        public string Title { get; }

        public string TitleForExportList
        {
            get
            {
                // Titles under 30 characters are shown unchanged.
                if (Title.Length < 30)
                {
                    return Title;
                }

                // A longer title keeps its first 23 characters, then ".. -", then the text after
                // the last hyphen. For "Morning Practice Session Two-Take 3" (35 characters) the
                // result is "Morning Practice Sessio.. -Take 3". With no hyphen, Split returns the
                // whole title, so the whole title is appended.
                var start = Title[..23];
                var end = Title.Split('-')[^1];
                return start + ".. -" + end;
            }
        }

        public int TakeId { get; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // The notification is raised on every set, even when the value is unchanged,
                // because the parent group relies on pushing its state into each item.
                _isExpanded = value;
                this.RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public System.Windows.Input.ICommand RemoveCommand => _removeCommand;

        private void Remove()
        {
            _ownerVM.RemoveFromExportList(this);
        }
    }
}
