/*
 * Keeps reactive in-memory caches of the active instructor's students and student groups. The unit
 * of work's add, delete and save events keep them current, and they are fully reloaded each time
 * the active instructor changes. The merged and read-only-filtered views are built once in the
 * constructor from the two source caches, so they follow every later edit to those caches.
 * Subjects pass add, delete and active-student events on to subscribers. It also moves a take to
 * another student by closing the take, copying its files, updating the record, trying to revert on
 * failure, and reopening the take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.Model.Entities.Takes;
using System.Data;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using IFileDeleteHelper = MelraLin.MotionCatalyst.Services.Files.Interfaces.IFileDeleteHelper;
using MotionCatalyst.Logging;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.Model.Persistence
{
    public sealed class StudentsAndGroupsModel : ReactiveObject, IStudentsAndGroupsModel
    {
        private readonly GeneralSettings _generalSettings;
        /// <summary>
        /// Collects the subscriptions made in the constructor so Dispose can end them all at once.
        /// </summary>
        private readonly DisposableGroup _cds = new();
        private readonly SourceCache<StudentGroup, string> _groups;
        private readonly SourceCache<Student, string> _students;
        private readonly IActiveStudentService _activeStudentService;
        /// <summary>
        /// Resolved only when a take's student is changed, which is the only place its Value is
        /// read.
        /// </summary>
        private readonly Lazy<IWorkModel> _workModelLazy;
        private readonly IStackModel _stackModel;
        private readonly ILicensedProductModel _productModel;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IFileStorageService _fileStorageService;
        private readonly IFileDeleteHelper _fileDeleteHelper;
        private readonly IMessageDialogService _messageDialogService;
        /// <summary>
        /// Assigned through SelectedSorting in the constructor before any outside code can read it.
        /// </summary>
        private StudentOrGroupSortSettings _selectedSorting = null!;
        /// <summary>
        /// Set in Dispose's finally block so a second Dispose call returns at once.
        /// </summary>
        private bool _isDisposed;

        public StudentsAndGroupsModel(IActiveStudentService activeStudentService, ILicensedProductModel productModel,
            IUnitOfWork unitOfWork, GeneralSettings generalSettings,
            Lazy<IWorkModel> workModelLazy, IStackModel stackModel, 
            IFileStorageService fileStorageService, IFileDeleteHelper fileDeleteHelper, IMessageDialogService messageDialogService)
        {
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
            _unitOfWork = unitOfWork;
            _generalSettings = generalSettings;
            _workModelLazy = workModelLazy ?? throw new ArgumentNullException(nameof(workModelLazy));
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
            _fileStorageService = fileStorageService;
            _fileDeleteHelper = fileDeleteHelper;
            _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
            // Keys join the Id with the type name, e.g. Id 5 gives "5Student" here and
            // "5StudentGroup" below, so a student and a group sharing an Id stay separate entries
            // in the merged StudentsAndGroups cache.
            _students = new SourceCache<Student, string>(i => $"{i.Id}{nameof(Student)}");
            _groups = new SourceCache<StudentGroup, string>(i => $"{i.Id}{nameof(StudentGroup)}");
            // Seeded with the active student at construction, so a new subscriber gets the current
            // student at once and not only later changes.
            ActiveStudentChangedSubject = new BehaviorSubject<Student>(_activeStudentService.ActiveStudent);

            // Each handler attached here is detached again in Dispose.
            unitOfWork.AddedStudent += StudentAdded;
            unitOfWork.DeletedStudent += StudentDeleted;
            unitOfWork.StudentGroupAdded += StudentGroupAdded;
            unitOfWork.StudentGroupDeleted += StudentGroupDeleted;
            unitOfWork.StudentGroupSaved += StudentGroupSaved;
            unitOfWork.StudentSaved += StudentSaved;

            _activeStudentService.ActiveStudentChanged += ActiveStudentChanged;

            StudentAddedSubject = new Subject<Student>();
            StudentDeletedSubject = new Subject<Student>();
            StudentGroupAddedSubject = new Subject<StudentGroup>();
            StudentGroupDeletedSubject = new Subject<StudentGroup>();

            // The value comes from the settings, so the setter finds the settings already equal to
            // it and does not write it back.
            SelectedSorting = _generalSettings.StudentOrGroupSortSettings;

            // Both caches are cast to object so Or can join them into one union cache keyed by the
            // strings above; adds, removes and updates in either source show up here.
            StudentsAndGroups = _students.Connect()
                .Transform(g => (object)g)
                .Or(_groups.Connect()
                    .Transform(g => (object)g))
                .AsObservableCache();

            // Same union as above, but leaves out read-only students while still including every
            // group.
            RegularStudentsAndGroups = _students.Connect().Filter(filter => filter.ReadOnly == false)
                .Transform(g => (object)g)
                .Or(_groups.Connect()
                    .Transform(g => (object)g))
                .AsObservableCache();

            SortedStudents = _students.Connect().AsObservableCache();

            // The ReadOnly flag splits the students: each one appears in exactly one of
            // RegularStudents and DownloadableStudents.
            RegularStudents = _students.Connect().Filter(filter => filter.ReadOnly == false).AsObservableCache();
            DownloadableStudents = _students.Connect().Filter(filter => filter.ReadOnly).AsObservableCache();

            // SetInitialSorting matches the stored setting against these four entries with Equals,
            // so the selected sorting is always one of these instances when a match exists.
            SortOptions = new List<StudentOrGroupSortSettings>
            {
                new(StudentOrGroupSortOption.FirstName, true, "First name (A-z)"),
                new(StudentOrGroupSortOption.LastName, true, "Last name (A-z)"),
                new(StudentOrGroupSortOption.FirstName, false, "First name (Z-a)"),
                new(StudentOrGroupSortOption.LastName, false, "Last name (Z-a)")
            };

            // Each emitted setting runs SetInitialSorting, which maps the stored settings value to
            // the matching entry in SortOptions.
            _cds.Add(generalSettings.GetReactiveProperty(v => v.StudentOrGroupSortSettings)
                .Subscribe(SetInitialSorting));

            // Only true values pass the filter, and each one attempts to create the default
            // student for the active instructor.
            productModel.Features.Users.CreateUserWithLicenseData.Where(isHomeEdition => isHomeEdition)
                .Subscribe(_ => { CreateDefaultStudentIfNotExists(); }).AddTo(_cds);
            
            // StartWith loads the lists for the current instructor at construction. Concat runs
            // the reloads one at a time and in order, so a slow load cannot overwrite the lists of
            // a later instructor change. A failing reload is logged and later instructor changes
            // still reload the lists.
            _cds.Add(Observable.FromEvent<int>(h => _activeStudentService.ActiveInstructorChanged += h, h => _activeStudentService.ActiveInstructorChanged -= h)
                .StartWith(_activeStudentService.ActiveInstructorId)
                .Select(i => Observable.FromAsync(() => UpdateListsAsync(i))
                    .Catch<System.Reactive.Unit, Exception>(e =>
                    {
                        Log.Model.Warn(e, "Failed to reload students and groups");
                        return Observable.Empty<System.Reactive.Unit>();
                    }))
                .Concat()
                .SubCatchLog());
        }
        
        /// <summary>
        /// Returns early if the take already belongs to studentId. Otherwise it can close the take
        /// and drop it from the stack, changes the student, and reopens the take in viewPort. If
        /// the change fails, an error dialog is shown and the take is not reopened. With closeTake
        /// false, the take stays open while its files and record change.
        /// </summary>
        public async Task ChangeStudentForTake(Take take, ViewPort viewPort, int studentId, bool closeTake = true)
        {
            //perform checks
            ArgumentNullException.ThrowIfNull(take, nameof(take));
            
            // If the session or its student is null, the check does not apply and the change goes
            // ahead.
            if (take.Session?.Student is not null && studentId == take.Session?.Student.Id)
            {
                return;
            }
            
            if (closeTake)
            {
                // The take is closed and taken off the stack before any of its files are copied.
                await _workModelLazy.Value.CloseTakeAsync(take.Id);
                _stackModel.Remove(take.Id);
            }
            
            try
            {
                // Errors from either the file copy or the record update end up here. The method
                // then returns before OpenTakeAsync, so a take closed above stays closed.
                await PerformStudentChange(take, studentId);
            }
            catch (Exception e)
            {
                Log.Model.Warn(e, "Failed to change student");
                _messageDialogService.ShowErrorDialog("Failed to Change Student", "An error occurred while attempting to change the student.\n An attempt was made to revert the changes.");
                return;
            }

            await _workModelLazy.Value.OpenTakeAsync(viewPort, take.Id);
        }
        
        private async Task CopyStudentFilesAsync(Take take, int studentId)
        {
            await _unitOfWork.DoAsync(db => db.CopyStudentFilesForTake(_fileStorageService, _fileDeleteHelper, take, studentId));
        }
        
        /// <summary>
        /// The files are copied first and the record is updated second. If the copy throws, the
        /// update never runs. If the update fails, only the record is reverted and the copied files
        /// are left in place.
        /// </summary>
        private async Task PerformStudentChange(Take take, int studentId)
        {
            await CopyStudentFilesAsync(take, studentId);
            await UpdateStudentForTakeAsync(take, studentId);
        }
        
        private async Task UpdateStudentForTakeAsync(Take take, int studentId)
        {
            try
            {
                await _unitOfWork.DoAsync(db => db.UpdateStudentForTake(take, studentId));
            }
            catch (Exception e)
            {
                //Revert changes
                Log.Model.Warn(e, "UpdateStudentForTake failed, attempting to revert changes");
                // The revert uses the student still held in take.Session.Student as the original
                // owner, so it depends on that in-memory object not having changed yet.
                if (take.Session is {Student: not null})
                {
                    await UndoChangeStudentForTake(take);
                }
                // Rethrown even after a successful revert, so ChangeStudentForTake still shows its
                // error dialog. If the revert itself throws, that exception leaves this catch
                // block instead and this line is never reached.
                throw;
            }
        }
        
        private async Task UndoChangeStudentForTake(Take take)
        {
            // With no session or student there is no original student to restore, so nothing is
            // done.
            if (take.Session is not {Student: not null})
            {
                return;
            }

            try
            {
                Log.Model.Info($"Undoing change for {take.Session.Student.FullName} with take ID: {take.Id}");
                await _unitOfWork.DoAsync(db => db.UpdateStudentForTake(take, take.Session.Student.Id));
            }
            catch (Exception e)
            {
                Log.Model.Error(e, $"Reverting UpdateStudentForTake changes failed for {take.Session.Student.FullName}");
                // Rethrown so the failed revert reaches ChangeStudentForTake, where it replaces
                // the original update error.
                throw;
            }
        }

        /// <summary>
        /// Detaches the events, ends the subscriptions, and disposes the subjects and caches.
        /// Because the flag is set in finally, a step that throws still marks the object disposed,
        /// and the remaining steps are not retried.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _unitOfWork.AddedStudent -= StudentAdded;
                _unitOfWork.DeletedStudent -= StudentDeleted;
                _unitOfWork.StudentGroupAdded -= StudentGroupAdded;
                _unitOfWork.StudentGroupDeleted -= StudentGroupDeleted;
                _unitOfWork.StudentGroupSaved -= StudentGroupSaved;
                _unitOfWork.StudentSaved -= StudentSaved;

                _activeStudentService.ActiveStudentChanged -= ActiveStudentChanged;

                // The subscriptions, including the instructor reload pipeline, are ended before
                // the caches they write into are disposed.
                _cds.Dispose();
                StudentAddedSubject.Dispose();
                StudentGroupAddedSubject.Dispose();
                StudentDeletedSubject.Dispose();
                StudentGroupDeletedSubject.Dispose();

                _students.Dispose();
                _groups.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Each get calls AsObservableCache again on the source cache; it does not return one
        /// stored view.
        /// </summary>
        public IObservableCache<Student, string> Students => _students.AsObservableCache();
        public IObservableCache<StudentGroup, string> Groups => _groups.AsObservableCache();
        public IObservableCache<Student, string> SortedStudents { get; }
        public IObservableCache<Student, string> RegularStudents { get; }
        public IObservableCache<Student, string> DownloadableStudents { get; }
        
        public IObservableCache<object, string> StudentsAndGroups { get; }
        public IObservableCache<object, string> RegularStudentsAndGroups { get; }
        public Subject<Student> StudentAddedSubject { get; }
        public Subject<StudentGroup> StudentGroupAddedSubject { get; }
        public Subject<Student> StudentDeletedSubject { get; }
        public Subject<StudentGroup> StudentGroupDeletedSubject { get; }
        public BehaviorSubject<Student> ActiveStudentChangedSubject { get; }
        public List<StudentOrGroupSortSettings> SortOptions { get; }

        public StudentOrGroupSortSettings SelectedSorting
        {
            get => _selectedSorting;
            set
            {
                // RaiseAndSetIfChanged notifies only when the value differs. The settings are then
                // written only if they do not already hold an equal value, which skips a redundant
                // write when the value came from the settings themselves.
                this.RaiseAndSetIfChanged(ref _selectedSorting, value);
                if (!_generalSettings.StudentOrGroupSortSettings.Equals(_selectedSorting))
                {
                    _generalSettings.StudentOrGroupSortSettings = _selectedSorting;
                }
            }
        }

        /// <summary>
        /// The argument is ignored and the current settings value is read instead. When no option
        /// equals it, the first option, "First name (A-z)", is chosen.
        /// </summary>
        private void SetInitialSorting(StudentOrGroupSortSettings value)
        {
            var newSorting = SortOptions.FirstOrDefault(v =>
                 Equals(v, _generalSettings.StudentOrGroupSortSettings));

            SelectedSorting = newSorting ?? SortOptions.First();
        }

        private void ActiveStudentChanged(Student student)
        {
            ActiveStudentChangedSubject.OnNext(student);
        }

        private void StudentSaved(Student student)
        {
            // AddOrUpdate replaces by key, so a saved student whose Id is already cached
            // overwrites its entry and a new one is added. Saves raise no subject.
            _students.Edit(list => { list.AddOrUpdate(student); });
        }

        private void StudentGroupSaved(StudentGroup studentGroup)
        {
            _groups.Edit(list => { list.AddOrUpdate(studentGroup); });
        }

        private async Task UpdateListsAsync(int instructorId)
        {
            // Both queries finish before either cache is touched. Each cache is then cleared and
            // refilled inside one Edit, so subscribers get one change set per cache instead of a
            // separate empty state. Students are replaced before groups.
            await _unitOfWork.DoAsync(context =>
            {
                var students = context.GetStudents(instructorId);
                var groups = context.GetStudentGroupsForInstructor(instructorId);
                
                _students.Edit(list =>
                {
                    list.Clear();
                    list.AddOrUpdate(students);
                });
                _groups.Edit(list =>
                {
                    list.Clear();
                    list.AddOrUpdate(groups);
                });
            });
        }

        private void StudentGroupDeleted(StudentGroup studentGroup)
        {
            // Remove goes through the key selector, so it removes the cached group with the same
            // Id even when it is a different object instance.
            _groups.Edit(list => { list.Remove(studentGroup); });
            StudentGroupDeletedSubject.OnNext(studentGroup);
        }

        private void StudentGroupAdded(StudentGroup studentgroup)
        {
            _groups.Edit(list => { list.AddOrUpdate(studentgroup); });
            // The cache is updated before the subject fires, so subscribers that read the cache
            // already see the new group.
            StudentGroupAddedSubject.OnNext(studentgroup);
        }

        private void StudentDeleted(Student student, List<int> ints)
        {
            _students.Edit(list => { list.Remove(student); });
            StudentDeletedSubject.OnNext(student);
        }

        private void StudentAdded(Student student, int instructorid)
        {
            _students.Edit(list => { list.AddOrUpdate(student); });
            StudentAddedSubject.OnNext(student);
        }
        
        private void CreateDefaultStudentIfNotExists()
        {
            var instructorId = _activeStudentService.ActiveInstructorId;
            // The owner name is split on spaces. The first word becomes the first name and the
            // last word the last name: "First Middle Last" gives "First" and "Last", and a
            // one-word name gives the same word for both.
            var fullname = _productModel.ProductOwner.Split(' ').ToList();

            var student = _unitOfWork.Do(db =>
                db.AddDefaultStudentIfNotExists(instructorId, fullname.First(), fullname.Last()));

            // The new student is made active only when the call returns one.
            if (student is not null)
            {
                _activeStudentService.ChangeActiveStudent(student.Id, true);
            }
        }
    }
}
