/*
 * Backs a dialog that creates a new student or edits an existing one. Every bound text and flag
 * property reads and writes the held Student entity directly, and the sport stream from the
 * product model decides which optional sport fields are shown. Lengths are shown in centimetres or
 * inches, following the general settings, and are stored back as whole millimetres. Saving runs on
 * a background task under an async lock: it trims the names, rejects a name already used by
 * another student, then adds or saves through the repository and sets StudentToEditOrCreate before
 * closing the dialog. Cancel clears that result and closes, and Dispose ends the sport
 * subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.Utils;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using Nito.AsyncEx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class StudentDialogVM : ViewModelDialogBase, IStudentDialogVM
    {
        /// <summary>
        /// Used for the duplicate-name lookup and for the add or save write during SaveAsync.
        /// </summary>
        private readonly IDbRepository _repository;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _saveCommand;
        private bool _showHandicapOption;
        private bool _showHandednessOption;
        private bool _showCenterOfMassOption;
        private bool _showFootLengthOption;
        /// <summary>
        /// The one entity that all bound properties read and write, so each edit lands in it at
        /// once; in Edit mode this is the instance the caller passed in.
        /// </summary>
        private readonly Student _studentToEditOrCreate;
        private bool _isDisposed;
        private readonly GeneralSettings _generalSettings;
        private readonly IActiveStudentService _activeStudentService;

        /// <summary>
        /// The caller reads this after the dialog closes. A successful save sets it to the edited
        /// entity, while Cancel and a name clash set it to null.
        /// </summary>
        public Student StudentToEditOrCreate { get; private set; }
        /// <summary>
        /// Holds the sport subscription so Dispose can end it.
        /// </summary>
        private readonly CompositeDisposable _cd = new CompositeDisposable();
        /// <summary>
        /// Serialises save runs, so two quick Save clicks cannot interleave the name check and the
        /// database write.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();

        public StudentDialogVM(StudentEditModeEnum editMode, Student studentToEditOrNull,
            IDbRepository repository, 
            ILicensedProductModel productModel, GeneralSettings generalSettings, 
            IActiveStudentService activeStudentService)
        {
            _generalSettings = generalSettings;
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            EditMode = editMode;
            _repository =
                repository ??
                throw new ArgumentNullException(nameof(repository));
            // A null student means New mode data, so a fresh Student starts out empty here.
            _studentToEditOrCreate = studentToEditOrNull ?? new Student();
            
            // Each sport value pushed by the product model updates the four visibility flags; the
            // subscription lives until Dispose.
            _cd.Add( productModel.Sport.Subscribe( OnSportChanged));
        }

        public void Dispose()
        {
            // Calls after the first return at once, so disposing twice is harmless.
            if ( _isDisposed)
            {
                return;
            }

            // The finally block marks the instance disposed even if disposing the subscription
            // throws, so later calls do not try again.
            try
            {
                _cd.Dispose();
            }
            finally 
            {
                _isDisposed = true;
            }
        }

        private void OnSportChanged(MelraLin.ObvaNex.Dto.SportEnum sportEnum)
        {
            // Golf and Tennis show handedness, only Golf shows handicap, and Archery shows both
            // centre of mass and foot length; any other sport hides all four.
            ShowHandednessOption = 
                sportEnum == MelraLin.ObvaNex.Dto.SportEnum.Golf ||
                sportEnum == MelraLin.ObvaNex.Dto.SportEnum.Tennis;
            ShowHandicapOption =
                sportEnum == MelraLin.ObvaNex.Dto.SportEnum.Golf;
            ShowCenterOfMassOption = ShowFootLengthOption =
                sportEnum == MelraLin.ObvaNex.Dto.SportEnum.Archery;
        }

        public string Firstname
        {
            get { return _studentToEditOrCreate.FirstName; }
            set
            {
                _studentToEditOrCreate.FirstName = value;
                RaisePropertyChanged(() => Firstname);
            }
        }

        public string Lastname
        {
            get { return _studentToEditOrCreate.LastName; }
            set
            {
                _studentToEditOrCreate.LastName = value;
                RaisePropertyChanged(() => Lastname);
            }
        }

        public string Address1
        {
            get { return _studentToEditOrCreate.Address; }
            set
            {
                _studentToEditOrCreate.Address = value;
                RaisePropertyChanged(() => Address1);
            }
        }

        public string Address2
        {
            get { return _studentToEditOrCreate.Address2; }
            set
            {
                _studentToEditOrCreate.Address2 = value;
                RaisePropertyChanged(() => Address2);
            }
        }

        public string Address3
        {
            get { return _studentToEditOrCreate.Address3; }
            set
            {
                _studentToEditOrCreate.Address3 = value;
                RaisePropertyChanged(() => Address3);
            }
        }

        public string BirthDate
        {
            get { return _studentToEditOrCreate.BirthYear; }
            set
            {
                _studentToEditOrCreate.BirthYear = value;
                RaisePropertyChanged(() => BirthDate);
            }
        }

        public string Phone
        {
            get { return _studentToEditOrCreate.Phone; }
            set
            {
                _studentToEditOrCreate.Phone = value;
                RaisePropertyChanged(() => Phone);
            }
        }

        public string Email
        {
            get { return _studentToEditOrCreate.Email; }
            set
            {
                // Email is stored trimmed; a null value would throw from Trim.
                _studentToEditOrCreate.Email = value.Trim();
                RaisePropertyChanged(() => Email);
            }
        }

        public string Handicap
        {
            get { return _studentToEditOrCreate.Handicap; }
            set
            {
                // Handicap is trimmed like Email, so a null value throws here as well.
                _studentToEditOrCreate.Handicap = value.Trim();
                RaisePropertyChanged(() => Handicap);
            }
        }

        public bool LeftHanded
        {
            get { return _studentToEditOrCreate.IsLeftHanded; }
            set
            {
                _studentToEditOrCreate.IsLeftHanded = value;
                RaisePropertyChanged(() => LeftHanded);
            }
        }


        public bool ShowHandicapOption
        {
            get { return _showHandicapOption; }
            private set { SetValue( ref _showHandicapOption, value); }
        }

        public bool ShowHandednessOption
        {
            get { return _showHandednessOption; }
            private set { SetValue(ref _showHandednessOption, value); }
        }
        public bool ShowCenterOfMassOption
        {
            get { return _showCenterOfMassOption; }
            private set { SetValue(ref _showCenterOfMassOption, value); }
        }

        public bool ShowFootLengthOption
        {
            get { return _showFootLengthOption; }
            private set { SetValue(ref _showFootLengthOption, value); }
        }



        /// <summary>
        /// Computed on read from the four flags: true when at least one sport-specific field is
        /// visible.
        /// </summary>
        public bool ShowUserInfoColumn
        {
            get { return ShowHandednessOption || ShowHandicapOption || ShowCenterOfMassOption || ShowFootLengthOption; }
        }

        public double FootLength
        {
            get
            {
                var length = _studentToEditOrCreate.FootLength;
                // Converts the stored length into the display unit and rounds it to two decimals;
                // for example, 265 mm shows as 26.5 in metric or 10.43 in imperial (265 / 25.4 =
                // 10.433).
                return Math.Round( _generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? length.Centimeters : length.Inches, 2);
            }
            set
            {
                var length =
                    _generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits
                        ? Length.FromCentimeters(value)
                        : Length.FromInches(value);
                // Converts the entered value to millimetres and rounds it to a whole number; for
                // example, 10.43 in gives 264.92 mm, which is stored as 265, so a round trip can
                // shift the value slightly.
                _studentToEditOrCreate.FootLengthMm = (int)Math.Round(length.Millimeters);
            }
        }

        public string FootLengthText
        {
            get { return "Foot Length " + ( _generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? "(cm)" : "(in)"); }
        }

        public double CenterOfMassX
        {
            get
            {
                // A missing centre-of-mass value is shown as 0 rather than left blank.
                var length = _studentToEditOrCreate.CenterOfMassX ?? Length.Zero;
                return Math.Round(_generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? length.Centimeters : length.Inches, 2);
            }
            set
            {
                var length =
                    _generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits
                        ? Length.FromCentimeters(value)
                        : Length.FromInches(value);
                // Stored as whole millimetres, the same way as FootLength.
                _studentToEditOrCreate.CenterOfMassXMm = (int)Math.Round(length.Millimeters);
            }
        }

        public string CenterOfMassXText
        {
            get { return "X axis " + (_generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? "(cm)" : "(in)"); }
        }
        public double CenterOfMassY
        {
            get
            {
                var length = _studentToEditOrCreate.CenterOfMassY ?? Length.Zero;
                return Math.Round(_generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? length.Centimeters : length.Inches, 2);
            }
            set
            {
                var length =
                    _generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits
                        ? Length.FromCentimeters(value)
                        : Length.FromInches(value);
                _studentToEditOrCreate.CenterOfMassYMm = (int)Math.Round(length.Millimeters);
            }
        }

        public string CenterOfMassYText
        {
            get { return "Y axis " + (_generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? "(cm)" : "(in)"); }
        }
        public double CenterOfMassZ
        {
            get
            {
                var length = _studentToEditOrCreate.CenterOfMassZ ?? Length.Zero;
                return Math.Round(_generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? length.Centimeters : length.Inches, 2);
            }
            set
            {
                var length =
                    _generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits
                        ? Length.FromCentimeters(value)
                        : Length.FromInches(value);
                _studentToEditOrCreate.CenterOfMassZMm = (int)Math.Round(length.Millimeters);
            }
        }

        public string CenterOfMassZText
        {
            get { return "Z axis " + (_generalSettings.Units == TelnoRen.Common.UnitSystemType.MetricUnits ? "(cm)" : "(in)"); }
        }

        /// <summary>
        /// Created lazily on first read and then reused; CanSave decides whether it can execute.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ??
                       (_saveCommand = new DelegateCommand(SaveAsync, CanSave));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new DelegateCommand(Cancel));
            }
        }

        private StudentEditModeEnum EditMode { get; }

        /// <summary>
        /// Saving needs both a first and a last name with non-whitespace text; other fields are not
        /// checked.
        /// </summary>
        private bool CanSave()
        {
            if (!String.IsNullOrWhiteSpace(Firstname)
                && !String.IsNullOrWhiteSpace(Lastname))
                return true;
            
            return false;
        }

        private void Cancel()
        {
            // A null result tells the caller that nothing was saved.
            StudentToEditOrCreate = null;
            RaiseCloseDialog();
        }

        /// <summary>
        /// Returns at once and does the work on the thread pool. Exceptions inside are caught and
        /// reported below, so they do not reach the command.
        /// </summary>
        private void SaveAsync()
        {
            Task.Run( async () =>
            {
                using( await _asyncLock.LockAsync() )
                {
                    try
                    {
                        var trimmedFirstName = Firstname.Trim();
                        var trimmedLastName = Lastname.Trim();
                        // The trimmed names are written back through the properties so the bound
                        // fields show them too.
                        Firstname = trimmedFirstName;
                        Lastname = trimmedLastName;

                        _studentToEditOrCreate.FirstName = trimmedFirstName;
                        _studentToEditOrCreate.LastName = trimmedLastName;
                        // Read before any database work and used only when adding a new student.
                        var instructorId = _activeStudentService.ActiveInstructorId;

                        // Looks up by the trimmed names. A match with a different id is a clash; a
                        // match with the same id is the student being edited, which is allowed.
                        var existingStudentWithSameName =
                            await _repository.DoReadOnlyAsync(db => db.TryGetStudentByName(trimmedFirstName, trimmedLastName));
                        if (existingStudentWithSameName != null && existingStudentWithSameName.id != _studentToEditOrCreate.id)
                        {
                            // On a clash the dialog stays open so the user can enter another name;
                            // the early return still releases the lock through the using block.
                            StudentToEditOrCreate = null;
                            MessageDialog.Current.ShowInfoDialog(null, "User already exists",
                                "A user " + existingStudentWithSameName.FirstName + " " +
                                existingStudentWithSameName.LastName +
                                " already exists, please enter a different name");
                            return;
                        }

                        // New adds the student under the active instructor, and Edit saves the
                        // existing record. Any other mode throws, and that exception is handled by
                        // the catch below.
                        switch (EditMode)
                        {
                            case StudentEditModeEnum.New:
                                await _repository.DoAsync(db =>
                                {
                                    db.AddStudentToInstructor(instructorId, _studentToEditOrCreate);
                                });
                                StudentToEditOrCreate = _studentToEditOrCreate;
                                break;
                            case StudentEditModeEnum.Edit:
                                await _repository.DoAsync(db =>
                                {
                                    db.SaveStudent(_studentToEditOrCreate);
                                });
                                StudentToEditOrCreate = _studentToEditOrCreate;
                                break;
                            default:
                                throw new NotImplementedException("StudentEditModeEnum: " + EditMode.ToString());
                        }

                        // The dialog closes only after the repository call has completed and the
                        // result has been set.
                        RaiseCloseDialog();
                    }
                    catch (Exception e)
                    {
                        // On any failure the error is logged and shown, and the dialog stays open
                        // so the user can press Save again.
                        Log.VM.Error(e, (StringIfNotFormattableStringAdapter)"Error saving student.");
                        MessageDialog.Current.ShowErrorDialog("Error on save", "Failed to save, please try again.\n\nIf that fails, please try to restart TelnoRen.");
                    }
                }
                
            });
        }
    }
}
