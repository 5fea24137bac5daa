/*
 * Supplies a fixed library screen for the WPF designer: the constructor builds two sample
 * sessions, points the preview control and both take drop areas at the first take of the first
 * session, and leaves every other member at its default. The menu, student media, import, search
 * filter and command members stay null, the action methods have empty bodies and none of the
 * events is raised here, so the design surface shows data but reacts to nothing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using TelnoRen.Model.Interfaces;
using TelnoRen.Common;

using System;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class LibraryDesignVM : ILibraryVM, IDisposable
    {
        public LibraryDesignVM()
        {
            Visible = true;
            // Filled before any take is selected, because SelectedTake below indexes into
            // Sessions[0].
            Sessions = new ThreadSafeObservableCollection<ISessionVM>();

            const int numSessions = 2;

            // With numSessions at 2 this adds two separate SessionDesignVM instances.
            for (int i = 0; i < numSessions; i++)
            {
                ISessionVM session = new SessionDesignVM();

                Sessions.Add(session);
            }

            ExplorerPreviewControl = new ExplorerPreviewControlDesignVM();

            StudentsList = new SelectStudentGroupDesignVM();

            // Needs the first sample session to hold at least one take, and ExplorerPreviewControl
            // must already exist because the next line writes its ActiveTake.
            SelectedTake = Sessions[0].Takes[0];
            ExplorerPreviewControl.ActiveTake = SelectedTake;

            // Both drop areas show the same take as the selection; the object initializer replaces
            // the take that the TakeDropDesignVM constructor creates.
            TakeDropA = new TakeDropDesignVM
            {
                Take = Sessions[0].Takes[0]
            };

            TakeDropB = new TakeDropDesignVM
            {
                Take = Sessions[0].Takes[0]
            };
        }

        public ObservableCollection<ISessionVM> Sessions { get; set; }
        public ILibraryMenuVM LibraryMenu { get; private set; }
        public IStudentMediaVM StudentMedia { get; private set; }
        public IImportVideoVM ImportVideo { get; private set; }
        public bool Visible { get; set; }
        public string MediaElementSource { get; set; }
        public string SearchText { get; set; }
        public ICommand OpenCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand CloseTakeACommand { get; private set; }
        public ICommand CloseTakeBCommand { get; private set; }
        public bool HasNoSessions { get; private set; }
        public string InfoText { get; set; }
        public IStudentGroupVM SelectedItem { get; set; }
        public ITakeVM SelectedTake { get; set; }
        public ISessionVM SelectedSession { get; set; }

        /// <summary>
        /// Explicit interface implementation that forwards to the public Sessions property, so both
        /// routes read and write the same collection.
        /// </summary>
        ObservableCollection<ISessionVM> ILibraryVM.Sessions { get { return this.Sessions; } set { this.Sessions = value; } }

        public event Action CloseDialog;
        public event Action<IStudentGroupVM> ScrollIntoView;
        public event Action<ITakeVM> SelectedTakeChanged;
        public event Action<bool> UpdatingLibrary;
        public event Action StopPreview;

        public void RequestCloseDialog()
        {
        }

        public void OpenTake(ViewPort viewPort, ITakeVM take)
        {
        }

        public void FireStopPreview()
        {
        }

        public IExplorerPreviewControlVM ExplorerPreviewControl { get; set; }

        /// <summary>
        /// The default view is created on the first read and then cached, so Sessions has to be
        /// assigned before SortedSessions is first read; a later Sessions assignment does not reach
        /// the cached view.
        /// </summary>
        public ICollectionView SortedSessions { get { return _sortedSessions ?? (_sortedSessions = CollectionViewSource.GetDefaultView(this.Sessions)); } }

        ICollectionView _sortedSessions;

        public ISelectStudentVM StudentsList { get; private set; }

        public ISearchFilterVM SearchFilter { get; private set; }

        public ITakeDropVM TakeDropA { get; private set; }

        public ITakeDropVM TakeDropB { get; private set; }

        public bool IsDialogOpen { get; set; }

        public void Close() {
        }

        public void Open() {
        }

        public bool ExpandAllSessions { get; set; }

        public void Dispose() {
        }
    }
}
