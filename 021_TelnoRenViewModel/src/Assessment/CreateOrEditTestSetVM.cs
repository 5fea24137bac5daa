/*
 * Drives a dialog for creating or editing a test set, where the user moves activities between an
 * available list and an ordered selected list. Two DynamicData source lists feed UI-bound
 * read-only collections. StartNewMode or StartEditMode resets the form before use. Clicks on items
 * add or remove activities. SaveCommand checks new names for duplicates, then writes the test set
 * and its ordered activities through the unit of work.
 */
using System.Windows.Input;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using Nito.AsyncEx;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces.Assessment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Entities.TestSets;
using TestSet = MelraLin.MotionCatalyst.DomainModel.Entities.TestSets.TestSet;

namespace TelnoRen.ViewModel.Assessment
{
    public class CreateOrEditTestSetVM
        : ReactiveObject, IDisposable, ICreateOrEditTestSetVM
    {
        private readonly IUnitOfWork _repository;
        private bool _isDisposed;
        private readonly ReadOnlyObservableCollection<IActivitySelectableItem> _selected;
        private readonly ReadOnlyObservableCollection<IActivitySelectableItem> _notSelected;
        private IEnumerable<ActivityDescriptionVM> _activities;
        private DelegateCommand _saveCommand;
        private int? _id;
        private string _name;
        private string _description;
        private string _group;
        /// <summary>
        /// Collects the source lists and binding subscriptions so that Dispose releases them
        /// together.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        /// <summary>
        /// Serializes the database part of saves so overlapping SaveCommand executions don't write
        /// at the same time.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();

        public CreateOrEditTestSetVM(IUnitOfWork repository)
        {
            _repository = repository;
            _selectedSourceList = new SourceList<IActivitySelectableItem>();
            var notSelectedSourceList = new SourceList<IActivitySelectableItem>();
            // Activities is already limited to assessment-related entries sorted by description;
            // this further keeps listable, non-sport entries. Each wrapper's click is routed to
            // ActivitySelected.
            var initialItems = Activities.Where(
                    w => w.IsListable && !w.SportRelatedActivity).Select(
                    s =>
                    {
                        IActivitySelectableItem newItem = new ActivitySelectableItem(s);
                        newItem.ItemClickedEvent += ActivitySelected;
                        return newItem;
                    });
            notSelectedSourceList.AddRange(initialItems);
            notSelectedSourceList.AddTo(_cds);

            // Identity transform, so the bound not-selected collection holds the same wrapper
            // instances that were added above.
            var filterNotSelected = notSelectedSourceList.Connect()
                .Transform(c => c, false);

            // AutoRefresh re-emits changes when an item raises a property change. ObserveOn makes
            // the bound collection change on the UI thread. Bind assigns the read-only field here,
            // which is why this must run in the constructor.
            _selectedSourceList
                .Connect()
                .AutoRefresh()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _selected)
                .Subscribe()
                .AddTo(_cds);

            filterNotSelected
                .AutoRefresh()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _notSelected)
                .Subscribe()
                .AddTo(_cds);
        }

        /// <summary>
        /// A null _id marks new mode, which SaveAsync uses to pick insert over update and to decide
        /// whether to run the duplicate-name check.
        /// </summary>
        public void StartNewMode()
        {
            _id = null;
            Name = string.Empty;
            Description = string.Empty;
            _selectedSourceList.Clear();
        }

        /// <summary>
        /// Reuses the test set's own activity items rather than wrapping them. Their clicks are
        /// hooked to RemoveActivity so clicking a selected entry removes it.
        /// </summary>
        public void StartEditMode(ITestSetVM testSet)
        {
            _id = testSet.Id;
            Name = testSet.Name;
            Description = testSet.Description;
            _selectedSourceList.Clear();
            foreach (var activity in testSet.Activities)
            {
                activity.ItemClickedEvent += RemoveActivity;
                _selectedSourceList.Add(activity);
                // Called after each add so TestSetVM's ordering logic sees the list including the
                // item just added.
                TestSetVM.UpdateActivityOrder(_selectedSourceList.Items, activity);
            }
            _selectedSourceList.AddTo(_cds);
        }

        /// <summary>
        /// Adds a new wrapper around the clicked item's activity, so the available entry stays in
        /// its list and each click adds another selected entry.
        /// </summary>
        private void ActivitySelected(IActivitySelectableItem obj)
        {
            IActivitySelectableItem newItem = new ActivitySelectableItem(obj.Item);
            newItem.ItemClickedEvent += RemoveActivity;
            _selectedSourceList.Add(newItem);
            TestSetVM.UpdateActivityOrder(_selectedSourceList.Items, newItem);
        }

        private void RemoveActivity(IActivitySelectableItem obj)
        {
            _selectedSourceList.Remove(obj);
            TestSetVM.UpdateActivityOrder(_selectedSourceList.Items, obj);
        }

        public ReadOnlyObservableCollection<IActivitySelectableItem> Selected => _selected;
        public ReadOnlyObservableCollection<IActivitySelectableItem> NotSelected => _notSelected;

        private readonly SourceList<IActivitySelectableItem> _selectedSourceList;

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public string Group
        {
            get => _group;
            set => this.RaiseAndSetIfChanged(ref _group, value);
        }

        private IEnumerable<ActivityDescriptionVM> Activities 
            => _activities ?? (_activities = GetActivities().ToList());

        private IEnumerable<ActivityDescriptionVM> GetActivities()
        {
            var newVms = ActivityDescription.Activities
                .Select(c => new ActivityDescriptionVM(c.Value));
            var assessmentVms = newVms
                .Where(w => w.AssessmentRelated);
            return assessmentVms.OrderBy(v => v.Description);
        }
        
        public ICommand SaveCommand => _saveCommand
                                       ?? (_saveCommand = new(SaveAsync, CanSave));

        /// <summary>
        /// Trimming makes a whitespace-only name such as "   " count as empty. _selected is the
        /// UI-bound collection, so the check sees items only after the UI scheduler has applied
        /// them.
        /// </summary>
        private bool CanSave()
        {
            if (string.IsNullOrWhiteSpace(Name?.Trim()))
            {
                return false;
            }
            if (_selected.Count == 0)
            {
                return false;
            }

            return true;
        }

        public MouseButtonEventHandler GridMouseDown { get; set; }

        public event Action PosSaveTestSetRequested;

        /// <summary>
        /// Both stages catch every exception and report it through SaveException, because an
        /// exception escaping an async void method could not be observed by a caller.
        /// </summary>
        private async void SaveAsync()
        {
            try
            {

                var list =
                    _repository.DoReadOnly(db => db.GetAllTestSets());

            Name = Name.Trim();
            // Only new test sets are checked. Names compare trimmed and case-insensitively, so an
            // existing " Balance " matches a new "balance", and the dialog is shown instead of
            // saving.
            if (_id == null && 
                list.Any(group =>
                    string.Equals(group.Name.Trim(), Name,
                        StringComparison.InvariantCultureIgnoreCase)))
            {
                var messageBoxAction = new GalaSoft.MvvmLight.Messaging
                    .NotificationMessageAction<MessageBoxResult>(string.Empty, 
                    result =>
                    {
                        // result currently does not making a difference.
                    });
                var msg = new TelnoRenQuestionDialogMessage("Test set exists",
                    "Test Set '" + Name + "' already exists. "+
                    "Please change Test Set name", MessageBoxButton.OK, messageBoxAction);
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msg);
                return;
            }

            }
            catch (Exception e)
            {
                SaveException(e);
            }
            try
            {
                using (await _asyncLock.LockAsync())
                {
                    await _repository.DoAsync(db =>
                    {
                        // Pairs each activity with its position in the selected list, so the
                        // stored order follows what the user arranged.
                        var activities = _selected
                            .Select(s => (s.Activity, _selected.IndexOf(s)))
                            .ToList();
                        // New sets must be saved first because the generated Id is needed to
                        // attach activities. Edits reuse _id directly.
                        if (_id == null)
                        {
                            var saved = db.SaveTestSet(new TestSet()
                            {
                                Name = Name,
                                Description = Description
                            });
                            db.SetActivitiesIntoTestSet(saved.Id, activities);
                        }
                        else
                        {
                            db.SetActivitiesIntoTestSet(_id.Value, activities);
                            db.UpdateTestSet(_id.Value, (TestSet testSet) =>
                            {
                                testSet.Name = Name;
                                testSet.Description = Description;
                            });
                        }
                    });

                    // Raised inside the lock, and only after the database work completed without
                    // throwing.
                    PosSaveTestSetRequested?.Invoke();
                }
            }
            catch (Exception e)
            {
                SaveException(e);
            }
        }

        /// <summary>
        /// Logs the exception and shows a generic error dialog; it is shared by the lookup stage
        /// and the write stage of SaveAsync.
        /// </summary>
        private static void SaveException(Exception e)
        {
            Log.VM.Error(e, "Error saving test set.");
            MessageDialog.Current.ShowErrorDialog("Failed to save",
                "Failed to save group, please try again." +
                "\n\nIf the problem persists, please try to restart the application.");
        }

        /// <summary>
        /// Repeated calls return early, and the finally block marks the object disposed even if one
        /// of the disposals throws.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _selectedSourceList.Dispose();
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
