/*
 * Lists every stored test set for selection and drives the commands that create, edit, delete or
 * move past a test set. Stored test sets are loaded into a source list. A DynamicData pipeline
 * wraps each one in a TestSetVM, sorts them by name and binds them on the UI scheduler, and
 * whenever nothing is selected it selects the first entry. New, edit and next only raise events
 * for a host to handle. Delete first asks for confirmation through a messenger dialog. After a
 * Yes, it removes the test set from storage and then from the source list.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using ReactiveUI;
using TelnoRen.Model.Entities.TestSets;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.Utilities.Threads;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.TestSets;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Assessment;

public class SelectTestSetVM : ReactiveObject, IDisposable, ISelectTestSetVM
{
    public event Action NewTestSetRequested = () => { };
    public event Action<ITestSetVM> EditTestSetRequested = (a) => { };
    public event Action NextViewRequested = () => { };


    readonly IUnitOfWork _unitOfWork;
    private ITestSetVM? _selectedTestSet;
    private readonly DisposableGroup _cds;
    private readonly SourceList<TestSet> _testSetSourceList;
    private ReadOnlyObservableCollection<ITestSetVM>? _testSetsVMObservable;
    private ICommand? _newTestSetCommand;
    private ICommand? _editTestSetCommand;
    private ICommand? _deleteTestSetCommand;
    private ICommand? _nextViewCommand;


    public SelectTestSetVM(IUnitOfWork unitOfWork)
    {
        _unitOfWork = unitOfWork;
        _testSetSourceList = new SourceList<TestSet>();
        _cds = new DisposableGroup();
        LoadTestSets();
    }

    public void LoadTestSets()
    {
        // The selection is cleared first, so once the list is rebuilt the pipeline picks a default
        // again.
        SelectedTestSet = null;
        var testSets = _unitOfWork.DoReadOnly(db => { return db.GetAllTestSets(); });
        _testSetSourceList.Clear();
        _testSetSourceList.AddRange(testSets);

        // Each change to the source list flows through this chain. The Transform wraps the entity,
        // the Sort orders by Name ascending, and the Bind then updates _testSetsVMObservable on
        // the UI scheduler. Only after that does the Subscribe check the default selection, so it
        // sees the updated, sorted collection.
        _testSetSourceList.Connect()
           .Transform(ConvertTestSetToVM)
           .Sort(SortExpressionComparer<ITestSetVM>.Ascending(s => s.Name))
           .ObserveOn(ThreadingDiscipline.UiScheduler)
           .Bind(out _testSetsVMObservable)
           .Subscribe(_ => SetDefaultSelectedTestSetIfNotAssigned())
           .AddTo(_cds);
    }

    private void SetDefaultSelectedTestSetIfNotAssigned()
    {
        if (SelectedTestSet is null)
        {
            // Because the bound collection is sorted, this is the set whose name comes first
            // alphabetically; an empty list leaves the selection null.
            var testSet = _testSetsVMObservable?.FirstOrDefault();
            SelectedTestSet = testSet;
        }
    }

    private ITestSetVM ConvertTestSetToVM(TestSet entity)
    {
        return new TestSetVM(entity);
    }

    public ReadOnlyObservableCollection<ITestSetVM>? TestSets
    {
        get => _testSetsVMObservable;
    }

    public ITestSetVM? SelectedTestSet
    {
        get => _selectedTestSet;
        set => this.RaiseAndSetIfChanged(ref _selectedTestSet, value);
    }

    private bool TestSetSelected()
    {
        return SelectedTestSet is not null;
    }

    public ICommand NewTestSetCommand
    {
        // Each command is created on first access and cached, so bindings always receive the same
        // instance.
        get { return _newTestSetCommand ?? (_newTestSetCommand = ReactiveCommand.Create(() => { NewTestSetRequested(); })); }
    }

    public ICommand EditTestSetCommand
    {
        get
        {
            // Passes whatever test set is selected at the moment the command runs.
            return _editTestSetCommand ?? (_editTestSetCommand = ReactiveCommand.Create(() => { EditTestSetRequested(SelectedTestSet!); }));
        }
    }

    public ICommand DeleteTestSetCommand
    {
        get { return _deleteTestSetCommand ?? (_deleteTestSetCommand = ReactiveCommand.Create(DeleteTestSet)); }
    }

    private void DeleteTestSet()
    {
        // The callback reads SelectedTestSet when the dialog answer arrives, not when the dialog
        // is opened.
        var notificationAction = new NotificationMessageAction<MessageBoxResult>("",
           (result) => { DeleteTestSetCallback(result, SelectedTestSet!); });
        var notificationMessage = new TelnoRenQuestionDialogMessage("Delete Test Set", "Are you sure you want to delete the test set?", MessageBoxButton.YesNo, notificationAction);
        Messenger.Default.Send(notificationMessage);
    }

    private void DeleteTestSetCallback(MessageBoxResult result, ITestSetVM testSetVM)
    {
        // Any answer other than Yes leaves storage and the list untouched. After a Yes, the
        // cleared selection lets the pipeline choose the first remaining set as the new default.
        if (result != MessageBoxResult.Yes) return;
        SelectedTestSet = null;

        _testSetSourceList.Edit(items =>
        {
            // Matches by Id. If nothing matches, nothing is deleted. Otherwise the stored copy is
            // deleted before the item leaves the list, and both happen inside one Edit batch.
            var itemToRemove = items.FirstOrDefault(f => f.Id == testSetVM.Id);
            if (itemToRemove is null) return;
            _unitOfWork.Do(db => { db.DeleteTestSet(itemToRemove.Id); });
            items.Remove(itemToRemove);
        });
    }

    public ICommand NextViewCommand
    {
        get { return _nextViewCommand ??= CreateNextViewCommand(); }
    }

    private ReactiveCommand<Unit, Unit> CreateNextViewCommand()
    {
        // The command can run only while a test set is selected, because CanExecute follows each
        // change of SelectedTestSet.
        var command = ReactiveCommand.Create(() => { NextViewRequested(); }, this.WhenAnyValue(vm => vm.SelectedTestSet).Select(_ => TestSetSelected()));
        command.AddTo(_cds);
        // Exceptions thrown by the command are logged here rather than left to surface elsewhere.
        command.ThrownExceptions
           .Subscribe(e => Log.VM.Error(e, "Failed to leave the test set selection"))
           .AddTo(_cds);
        return command;
    }

    /// <summary>
    /// Uses the same rule as the next-view command's CanExecute.
    /// </summary>
    public bool CanNavigate()
    {
        return SelectedTestSet is not null;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The subscriptions are ended before the source list that feeds them is disposed.
        _cds?.Dispose();
        _testSetSourceList?.Dispose();
    }
}
