/*
 * Backs a dialog that creates or edits a student record. A messenger message picks new or edit
 * mode. That handler loads or creates the Student entity, resets the sports search, fills the
 * selected sports and then raises change notifications for every bound field. Most editing
 * properties read and write the entity directly, converting weight and lengths between the user's
 * configured units and stored kilograms or millimetres. Sports flow through DynamicData pipelines:
 * a cache of all sports is filtered by search text and by current selection, and the selected list
 * drives the visibility flags for sport-specific fields. Saving trims names, rejects a duplicate
 * name or too low a weight, writes to the database and closes the dialog only on success.
 */
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.Utils;
using MelraLin.WPF.VM;
using MelraLin.WPF.Widgets.Helpers;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Users;

public sealed partial class CreateOrEditStudentVM : ViewModelDialogReactiveBase, IDisposable, ICreateOrEditStudentVM
{
    /// <summary>
    /// Visibility flags derived from the bound selected-sports collection; each one starts false
    /// until its pipeline emits.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _showHandicapObs;
    private readonly ObservableAsPropertyHelper<bool> _showFootLengthObs;
    private readonly ObservableAsPropertyHelper<bool> _showCenterOfMassObs;
    private readonly ObservableAsPropertyHelper<bool> _showHandednessObs;
    /// <summary>
    /// Mirrors the sport activity model's observable; when false, the selection is forced to the
    /// licensed sports in both start modes.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _allowToSelectSportsObs;

    /// <summary>
    /// Recomputed on every SportsSearchText assignment, so it is true only while the search text
    /// has non-whitespace content.
    /// </summary>
    private bool _isSearchingSports;
    private string _sportsSearchText;
    private ISportDescriptionVM _selectedSport;
    /// <summary>
    /// Source of truth for the current selection: AddOrRemoveSelectedSport toggles it,
    /// FilterAvailableSports reads its Items, and the sorted bound view feeds the visibility flags
    /// and the save.
    /// </summary>
    private readonly DynamicData.SourceList<ISportDescriptionVM> _selectedSports;
    /// <summary>
    /// Licensed sport enums mapped onto the shared instances in Sports, so they can be added to the
    /// selection and compared by reference; an enum with no match maps to null.
    /// </summary>
    private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<ISportDescriptionVM> _licensedSports;
    private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<ISportDescriptionVM> _sortedFilteredSports;
    private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<ISportDescriptionVM> _sortedSelectedSports;
    private readonly System.Windows.Input.ICommand _saveCommand;
    private readonly IDbRepository _dbRepository;
    private readonly IActiveStudentService _activeStudentService;
    private string _title;
    private readonly GeneralSettings _generalSettings;
    private readonly TelnoRen.ViewModel.Interfaces.IToastVM _toastVM;
    /// <summary>
    /// Set by PersistOnDatabase and read by Save right after, so a failed write keeps the dialog
    /// open.
    /// </summary>
    private bool _persistFailed;


    // threading
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Each Unit pushed here makes the Filter step re-run FilterAvailableSports over all sports,
    /// which is needed because the predicate reads SportsSearchText and _selectedSports, neither of
    /// which the filter observes; a buffer of one replays the last signal to a late subscriber.
    /// </summary>
    private readonly System.Reactive.Subjects.ReplaySubject<System.Reactive.Unit> _filterReapplySubject = new(1);

    // local state
    private readonly int[] _sportToSortingIndex = new int[MelraLin.MotionCatalyst.DomainModel.SportDescription.Sports.Count];

    /// <summary>
    /// One view model per domain sport, ordered alphabetically by description; every pipeline and
    /// the selection reuse these same instances, which is what lets Contains and Remove match by
    /// reference.
    /// </summary>
    public System.Collections.Generic.List<ISportDescriptionVM> Sports { get; } = [..
        MelraLin.MotionCatalyst.DomainModel.SportDescription.Sports.OrderBy(s => s.Description).Select(v => new SportDescriptionVM(v) as ISportDescriptionVM)];

    /// <summary>
    /// The order of steps matters: the sorting index must be filled before any pipeline sorts with
    /// the comparer, and _sortedSelectedSports must be bound before the visibility observables are
    /// built on it.
    /// </summary>
    public CreateOrEditStudentVM(
        GeneralSettings generalSettings,
        IDbRepository dbRepository,
        IActiveStudentService activeStudentService,
        ISportActivityModel sportActivityModel,
        TelnoRen.ViewModel.Interfaces.IToastVM toastVM)
    {
        _dbRepository = dbRepository;
        _generalSettings = generalSettings;
        _activeStudentService = activeStudentService;
        _toastVM = toastVM;
        _saveCommand = new DelegateCommand(Save, CanSave);

        // filters, sorting
        // ReSharper disable once ConvertToLocalFunction
        var sportsSearchSubject = new System.Reactive.Subjects.BehaviorSubject<System.Func<ISportDescriptionVM, bool>>(FilterAvailableSports);

        // Maps each sport's enum value to its alphabetical position, so the array must be
        // indexable by every enum value in Sports. Example: if Sports[0] is Baseball and Sports[1]
        // is Golf, the entry at (int)Golf becomes 1.
        for (var i = 0; i < Sports.Count; ++i)
        {
            _sportToSortingIndex[(int)Sports[i].Sport] = i;
        }
        // Orders sports alphabetically by subtracting their positions; with the example above,
        // Baseball minus Golf gives 0 - 1 = -1, so Baseball sorts first.
        var comparer = System.Collections.Generic.Comparer<ISportDescriptionVM>.Create((a, b) => _sportToSortingIndex[(int)a.Sport] - _sportToSortingIndex[(int)b.Sport]);

        // selected sports
        _selectedSports = new DynamicData.SourceList<ISportDescriptionVM>();

        // The sorted selection is bound on the UI scheduler, and that bound view is the collection
        // that Save, the visibility flags and the view all read.
        _selectedSports.Connect()
            .Sort(comparer)
            .Distinct()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _sortedSelectedSports)
            .Subscribe()
            .AddTo(_cds);

        // Keyed by SportEnum, so the cache holds one entry per sport; it is filled once from
        // Sports and never edited after.
        var sports = new DynamicData.SourceCache<ISportDescriptionVM, MelraLin.DomainModel.Core.SportEnum>(sd => sd.Sport)
           .AddTo(_cds);

        sports.Edit(editable => editable.AddOrUpdate(Sports));
        // all sports
        sports.Connect()
            .Filter(sportsSearchSubject, _filterReapplySubject)
            .Transform(sport =>
            {
                // Wires each sport passing the filter so its select request toggles it in
                // _selectedSports, after ResetSelectItemRequested runs on it.
                sport.ResetSelectItemRequested();
                sport.SelectItemRequested += AddOrRemoveSelectedSport;

                return sport;
            })
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .SortAndBind(out _sortedFilteredSports, comparer)
            .Subscribe()
            .AddTo(_cds);

        // licensed sports
        sportActivityModel.LicensedSports.Connect()
            .Transform(sport => Sports.FirstOrDefault(f => f.Sport == sport))
            .Bind(out _licensedSports)
            .Subscribe()
            .AddTo(_cds);

        // Handicap is shown while Golf is selected. On error the stream logs and completes empty,
        // which leaves the property at its last value.
        _showHandicapObs = _sortedSelectedSports.ToObservableChangeSet().ToCollection()
            .Select(s => s.Any(a => a.Sport == MelraLin.DomainModel.Core.SportEnum.Golf))
            .Catch((Func<Exception, System.IObservable<bool>>)(static e =>
            {
                Log.VM.Error(e,
                    "Error handling handicap visibility for golf");
                return System.Reactive.Linq.Observable.Empty<bool>();
            }))
            .ToProperty(this, p => p.ShowHandicap)
            .AddTo(_cds);

        // Foot length is shown while SkiJump is selected; errors are handled the same way as for
        // the handicap flag.
        _showFootLengthObs = _sortedSelectedSports.ToObservableChangeSet().ToCollection()
            .Select(s => s.Any(a => a.Sport == MelraLin.DomainModel.Core.SportEnum.SkiJump))
            .Catch((Func<Exception, System.IObservable<bool>>)(static e =>
            {
                Log.VM.Error(e,
                    "Error handling foot length visibility for ski jump");
                return System.Reactive.Linq.Observable.Empty<bool>();
            }))
            .ToProperty(this, p => p.ShowFootLength)
            .AddTo(_cds);

        // Uses the same SkiJump condition as the foot length flag, so the two always change
        // together.
        _showCenterOfMassObs = _sortedSelectedSports.ToObservableChangeSet().ToCollection()
            .Select(s => s.Any(a => a.Sport == MelraLin.DomainModel.Core.SportEnum.SkiJump))
            .Catch((Func<Exception, System.IObservable<bool>>)(static e =>
            {
                Log.VM.Error(e,
                    "Error handling center of mass visibility for ski jump");
                return System.Reactive.Linq.Observable.Empty<bool>();
            }))
            .ToProperty(this, p => p.ShowCenterOfMass)
            .AddTo(_cds);

        // Handedness is shown while either Golf or Baseball is in the selection.
        _showHandednessObs = _sortedSelectedSports.ToObservableChangeSet().ToCollection()
            .Select(s => s.Any(a => a.Sport == MelraLin.DomainModel.Core.SportEnum.Golf || a.Sport == MelraLin.DomainModel.Core.SportEnum.Baseball))
            .Catch((Func<Exception, System.IObservable<bool>>)(static e =>
            {
                Log.VM.Error(e,
                    "Error handling handedness visibility for golf or baseball");
                return System.Reactive.Linq.Observable.Empty<bool>();
            }))
            .ToProperty(this, p => p.ShowHandedness)
            .AddTo(_cds);

        _allowToSelectSportsObs = sportActivityModel.SupportsSportActivitySelector.ToProperty(this, p => p.AllowToSelectSports)
            .AddTo(_cds);

        // StartMode runs on every CreateOrEditStudentMessage and is the only path that sets
        // CurrentStudent here; Dispose unregisters it.
        Messenger.Default.Register<CreateOrEditStudentMessage>(this, StartMode);
    }

    /// <summary>
    /// Must be assigned through StartMode before the pass-through properties or CanSave read it,
    /// since they all dereference it.
    /// </summary>
    public MelraLin.MotionCatalyst.DomainModel.Entities.Student CurrentStudent { get; set; }

    /// <summary>
    /// Name, gender, contact and address properties write straight into CurrentStudent and raise
    /// their own change notification. Edits therefore live on the entity before saving, and nothing
    /// here restores them on cancel.
    /// </summary>
    public string FirstName
    {
        get => CurrentStudent.FirstName;
        set
        {
            CurrentStudent.FirstName = value;
            this.RaisePropertyChanged("FirstName");
        }
    }

    public string LastName
    {
        get => CurrentStudent.LastName;
        set
        {
            CurrentStudent.LastName = value;
            this.RaisePropertyChanged("LastName");
        }
    }

    public GenderEnum? StudentGender
    {
        get => CurrentStudent.Gender;
        set
        {
            CurrentStudent.Gender = value;
            this.RaisePropertyChanged("StudentGender");
        }
    }

    public string Email
    {
        get => CurrentStudent.Email;
        set
        {
            CurrentStudent.Email = value;
            this.RaisePropertyChanged("Email");
        }
    }

    public string Phone
    {
        get => CurrentStudent.Phone;
        set
        {
            CurrentStudent.Phone = value;
            this.RaisePropertyChanged("Phone");
        }
    }

    public string Address
    {
        get => CurrentStudent.Address;
        set
        {
            CurrentStudent.Address = value;
            this.RaisePropertyChanged("Address");
        }
    }

    public string Address2
    {
        get => CurrentStudent.Address2;
        set
        {
            CurrentStudent.Address2 = value;
            this.RaisePropertyChanged("Address2");
        }
    }

    public string Address3
    {
        get => CurrentStudent.Address3;
        set
        {
            CurrentStudent.Address3 = value;
            this.RaisePropertyChanged("Address3");
        }
    }

    /// <summary>
    /// Shows stored kilograms in the configured mass unit, rounded to two decimals. Example: 70 kg
    /// shown in pounds reads 154.32. Setting null clears the weight; any other value is converted
    /// back to kilograms.
    /// </summary>
    public double? Weight
    {
        get
        {
            var weight = CurrentStudent.UserWeight;
            if (!weight.HasValue)
            {
                return null;
            }

            var value = weight.Value.ToUnit(_generalSettings.Units.GetMassUnit());
            return Math.Round(value.Value, 2);
        }
        set
        {
            if (value is null)
            {
                CurrentStudent.UserWeightKg = null;
                return;
            }

            var weight = UnitsNet.Mass.From(value.Value, _generalSettings.Units.GetMassUnit());

            CurrentStudent.UserWeightKg = weight.Kilograms;
        }
    }

    /// <summary>
    /// Label text that follows the configured mass unit's abbreviation.
    /// </summary>
    public string WeightText
        => $"Weight ({UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetMassUnit())})";

    public string Handicap
    {
        get => CurrentStudent.Handicap;
        set
        {
            CurrentStudent.Handicap = value;
            this.RaisePropertyChanged("Handicap");
        }
    }

    public bool ShowHandicap
        => _showHandicapObs.Value;

    public bool LeftHanded
    {
        get => CurrentStudent.IsLeftHanded;
        set
        {
            CurrentStudent.IsLeftHanded = value;
            this.RaisePropertyChanged("LeftHanded");
        }
    }

    public bool ShowFootLength
        => _showFootLengthObs.Value;

    /// <summary>
    /// Stored as whole millimetres; the setter truncates rather than rounds. Example: 10.87 in is
    /// 276.098 mm and is stored as 276.
    /// </summary>
    public double FootLength
    {
        get
        {
            var length = CurrentStudent.FootLength;
            return Math.Round(length.ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        }
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.FootLengthMm = (int)length.Millimeters;
        }
    }

    public string FootLengthText
        => $"Foot Length ({UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";

    /// <summary>
    /// A missing value reads as zero. The setter rounds to the nearest millimetre, so 3.47 cm (34.7
    /// mm) is stored as 35.
    /// </summary>
    public double CenterOfMassX
    {
        get
        {
            var length = CurrentStudent.CenterOfMassX ?? UnitsNet.Length.Zero;
            return Math.Round(length.ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        }
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.CenterOfMassXMm = (int)Math.Round(length.Millimeters);
        }
    }

    public string CenterOfMassXText
        => $"X axis ({UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";

    /// <summary>
    /// Same conversion and rounding as CenterOfMassX, applied to the Y component.
    /// </summary>
    public double CenterOfMassY
    {
        get
        {
            var length = CurrentStudent.CenterOfMassY ?? UnitsNet.Length.Zero;
            return Math.Round(length.ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        }
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.CenterOfMassYMm = (int)Math.Round(length.Millimeters);
        }
    }

    public string CenterOfMassYText
        => $"Y axis ({UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";

    /// <summary>
    /// Same conversion and rounding as CenterOfMassX, applied to the Z component.
    /// </summary>
    public double CenterOfMassZ
    {
        get
        {
            var length = CurrentStudent.CenterOfMassZ ?? UnitsNet.Length.Zero;
            return Math.Round(length.ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        }
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.CenterOfMassZMm = (int)Math.Round(length.Millimeters);
        }
    }

    public string CenterOfMassZText
        => $"Z axis ({UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";

    public bool ShowCenterOfMass
        => _showCenterOfMassObs.Value;

    public bool ShowHandedness
        => _showHandednessObs.Value;

    public bool AllowToSelectSports
        => _allowToSelectSportsObs.Value;

    public System.Collections.ObjectModel.ReadOnlyObservableCollection<ISportDescriptionVM> SortedSelectedSports
        => _sortedSelectedSports;

    public string Title
    {
        get => _title;
        set => this.RaiseAndSetIfChanged(ref _title, value);
    }

    public System.Collections.ObjectModel.ReadOnlyObservableCollection<ISportDescriptionVM> SortedFilteredSports
    {
        get => _sortedFilteredSports;
    }

    /// <summary>
    /// IsNew selects a fresh entity; otherwise the message Id is loaded from the database.
    /// </summary>
    private void StartMode(CreateOrEditStudentMessage student)
    {
        if (student.IsNew)
        {
            StartNewMode();
        }
        else
        {
            StartEditMode(student.Id);
        }
    }

    /// <summary>
    /// A new Student keeps id 0, which PersistOnDatabase later treats as an insert. When sport
    /// selection is disabled, every licensed sport is preselected.
    /// </summary>
    private void StartNewMode()
    {
        this.Title = "Create new user";
        CurrentStudent = new();
        this.SportsSearchText = string.Empty;
        _selectedSports.Clear();
        if (!this.AllowToSelectSports)
        {
            _selectedSports.AddRange(_licensedSports);
        }

        ApplyPropertiesChanges();
    }

    /// <summary>
    /// Loads the stored student, then maps its sports onto the shared instances by joining on the
    /// enum; a stored sport with no match in Sports is dropped.
    /// </summary>
    private void StartEditMode(int id)
    {
        this.Title = "Edit user information";
        CurrentStudent = _dbRepository.Do(d => d.GetStudent(id));

        _selectedSports.Clear();
        this.SportsSearchText = string.Empty;
        if (this.AllowToSelectSports)
        {
            var selectedSports = CurrentStudent.Sports.Join(this.Sports, v => v.Sport,
                v => v.Sport, (_, b) => b);
            _selectedSports.AddRange(selectedSports);
        }
        else
        {
            _selectedSports.AddRange(_licensedSports);
        }

        ApplyPropertiesChanges();
    }

    /// <summary>
    /// CurrentStudent has just been replaced, so every pass-through property must re-notify for
    /// bindings to show the new entity's values.
    /// </summary>
    private void ApplyPropertiesChanges()
    {
        this.RaisePropertyChanged("FirstName");
        this.RaisePropertyChanged("LastName");
        this.RaisePropertyChanged("StudentGender");
        this.RaisePropertyChanged("Email");
        this.RaisePropertyChanged("Phone");
        this.RaisePropertyChanged("Address");
        this.RaisePropertyChanged("Address2");
        this.RaisePropertyChanged("Address3");
        this.RaisePropertyChanged("Weight");
        this.RaisePropertyChanged("Handicap");
        this.RaisePropertyChanged("LeftHanded");
        this.RaisePropertyChanged("FootLength");
        this.RaisePropertyChanged("CenterOfMassX");
        this.RaisePropertyChanged("CenterOfMassY");
        this.RaisePropertyChanged("CenterOfMassZ");
        this.RaisePropertyChanged("CenterOfMassXText");
        this.RaisePropertyChanged("CenterOfMassYText");
        this.RaisePropertyChanged("CenterOfMassZText");
        this.RaisePropertyChanged("SportsSearchText");
        this.RaisePropertyChanged("IsSearchingSports");
        this.RaisePropertyChanged("SortedFilteredSports");
        this.RaisePropertyChanged("SortedSelectedSports");
    }

    public System.Windows.Input.ICommand SaveCommand => _saveCommand;


    public event Action? PostSaveStudentRequested;

    /// <summary>
    /// Trimming comes first so the duplicate-name check compares trimmed names. Each failed check
    /// returns and leaves the dialog open; the dialog closes and PostSaveStudentRequested fires
    /// only after a successful write.
    /// </summary>
    private void Save()
    {
        // remove excess whitespace
        CurrentStudent.FirstName = CurrentStudent.FirstName?.Trim();
        CurrentStudent.LastName = CurrentStudent.LastName?.Trim();

        if (!ValidateExisting())
        {
            return;
        }

        if (!ValidateBodyWeight())
        {
            return;
        }

        PersistOnDatabase();
        if (_persistFailed)
        {
            return;
        }

        RaiseCloseDialog();
        this.PostSaveStudentRequested?.Invoke();
    }

    /// <summary>
    /// An empty weight passes. The check re-converts the rounded displayed value, so it compares
    /// what the user sees against the minimum and shows the minimum in the same unit.
    /// </summary>
    private bool ValidateBodyWeight()
    {
        if (this.Weight is { } weightValue)
        {
            var unit = _generalSettings.Units.GetMassUnit();
            var weight = UnitsNet.Mass.From(weightValue, unit);

            if (weight < MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants.MinimumPersonWeight)
            {
                _toastVM.ShowToast($"Please enter a weight of minimum {MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants.MinimumPersonWeight.ToUnit(unit)}");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A name match with the same id is the student being edited and is allowed; a new student has
    /// id 0 and so clashes with any existing match.
    /// </summary>
    private bool ValidateExisting()
    {
        var existing = _dbRepository.DoReadOnly(
            db => db.TryGetStudentByName(CurrentStudent.FirstName, CurrentStudent.LastName));
        if (existing is not null && existing.id != CurrentStudent.id)
        {
            MessageDialog.Current.ShowInfoDialog(null, "User already exists",
                $"A user {existing.FirstName} {existing.LastName} already exists, please enter a different name");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Id 0 means the student is added under the active instructor; otherwise it is updated. The
    /// sports are then written using CurrentStudent.id read after that call, in the alphabetical
    /// order of SortedSelectedSports.
    /// </summary>
    private void PersistOnDatabase()
    {
        var instructorId = _activeStudentService.ActiveInstructorId;
        // Reset on each attempt so a failure from an earlier save does not block this one.
        _persistFailed = false;
        try
        {
            _dbRepository.Do(db =>
            {
                if (CurrentStudent.id == 0)
                {
                    db.AddStudentToInstructor(instructorId, CurrentStudent);
                }
                else
                {
                    db.SaveStudent(CurrentStudent);
                }

                db.SetSportsIntoStudents(CurrentStudent.id, this.SortedSelectedSports.Select(c => c.Sport).ToList());
            });
        }
        catch (Exception ex)
        {
            // Any exception from the write is logged and reported, and the flag tells Save to keep
            // the dialog open.
            _persistFailed = true;
            Log.VM.Error(ex, "Error saving student.");
            MessageDialog.Current.ShowErrorDialog(
                "Error on save",
                 "Failed to save, please try again.\n\nIf that fails, please try to restart TelnoRen.");
        }
    }

    /// <summary>
    /// Both names are required; email and phone are optional, but when present they must validate.
    /// </summary>
    private bool CanSave()
    {
        return !string.IsNullOrWhiteSpace(FirstName)
            && !string.IsNullOrWhiteSpace(LastName)
            && (string.IsNullOrWhiteSpace(Email) || ValidateEmail(Email))
            && (string.IsNullOrWhiteSpace(Phone) || RegexPhoneValidator().IsMatch(Phone));
    }

    /// <summary>
    /// Returns false for blank input; CanSave only reaches it with non-blank text.
    /// </summary>
    private bool ValidateEmail(string email)
    {
        var result = false;
        if (!string.IsNullOrWhiteSpace(email))
        {
            result = MelraLin.WPF.Controls.EmailValidationRule.CheckWithRegex(email);
        }

        return result;
    }

    public ISportDescriptionVM SelectedSport
    {
        get => _selectedSport;
        set => this.RaiseAndSetIfChanged(ref _selectedSport, value);
    }

    /// <summary>
    /// A sport is offered when its description matches the search text and it is not already
    /// selected.
    /// </summary>
    private bool FilterAvailableSports(ISportDescriptionVM sportVM)
        => SearchFilters.SearchMatchesPartOfDescription(this.SportsSearchText, sportVM) &&
           _selectedSports.Items.All(a => a.Sport != sportVM.Sport);

    /// <summary>
    /// IsSearchingSports is refreshed on every assignment, but the filter is re-applied only when
    /// the text actually changes.
    /// </summary>
    public string SportsSearchText
    {
        get => _sportsSearchText;
        set
        {
            _isSearchingSports = !string.IsNullOrWhiteSpace(value);
            this.RaisePropertyChanged("IsSearchingSports");
            if (_sportsSearchText != value)
            {
                _ = this.RaiseAndSetIfChanged(ref _sportsSearchText, value);
                _filterReapplySubject.OnNext(System.Reactive.Unit.Default);
            }
        }
    }

    public bool IsSearchingSports
    {
        get => _isSearchingSports;
    }

    /// <summary>
    /// Toggles the sport by reference against the selection, so it must be one of the shared Sports
    /// instances.
    /// </summary>
    public void AddOrRemoveSelectedSport(ISportDescriptionVM sportVM)
    {
        if (_selectedSports.Items.Contains(sportVM))
        {
            _selectedSports.Remove(sportVM);
        }
        else
        {
            _selectedSports.Add(sportVM);
        }

        // Clearing the search text and reapplying the filter is what moves a just-toggled sport
        // out of the available list or back into it, since the filter also excludes sports that
        // are already selected.
        this.SportsSearchText = string.Empty;
        // Setting the text to empty re-applies the filter only if it was non-empty, so this
        // explicit push covers the case where the search box was already empty.
        _filterReapplySubject.OnNext(System.Reactive.Unit.Default);
        this.RaisePropertyChanged("SortedSelectedSports");
    }

    /// <summary>
    /// Unregisters the message handler and disposes the subjects, property helpers and selection;
    /// _cds also disposes the sports cache and the pipeline subscriptions.
    /// </summary>
    public void Dispose()
    {
        _filterReapplySubject.Dispose();
        _allowToSelectSportsObs.Dispose();

        _selectedSports.Dispose();

        Messenger.Default.Unregister<CreateOrEditStudentMessage>(this, StartMode);
        _showHandicapObs?.Dispose();
        _showFootLengthObs?.Dispose();
        _showCenterOfMassObs?.Dispose();
        _showHandednessObs?.Dispose();
        _cds?.Dispose();
    }

    /// <summary>
    /// Anchored only at the start, so the phone check needs just a leading digit: "555-1234" passes
    /// and "+1 555" fails.
    /// </summary>
    [GeneratedRegex(@"^\d+")]
    private static partial Regex RegexPhoneValidator();
}
