/*
 * Drives the dialog that creates a new student or edits a stored one. A messenger message picks
 * the mode, loads or builds a Student, and resets the sport selection. Save then validates the
 * student and writes it through the unit of work. Most editable properties pass straight through
 * to CurrentStudent, converting weight and lengths into the units chosen in the general settings.
 * Sports live in two DynamicData pipelines that share one sort order: the selected list, and an
 * available list filtered by search text and by what is already selected; the selected list
 * decides which sport-specific fields show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces.Users;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MotionCatalyst.Logging;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using MelraLin.WpfFramework.Controls;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

using Loc=TelnoRen.Model.Interfaces.Platform.Loc;

namespace TelnoRen.ViewModel.Users;

public sealed partial class CreateOrEditStudentVM : ViewModelDialogReactiveBase, IDisposable, ICreateOrEditStudentVM
{
    private readonly ObservableAsPropertyHelper<bool> _showHandicapObs;
    private readonly ObservableAsPropertyHelper<bool> _showFootLengthObs;
    private readonly ObservableAsPropertyHelper<bool> _showCenterOfMassObs;
    private readonly ObservableAsPropertyHelper<bool> _showHandednessObs;
    private readonly ObservableAsPropertyHelper<bool> _allowToSelectSportsObs;
    /// <summary>
    /// Collects the pipeline subscriptions and caches built in the constructor so that Dispose can
    /// release them together.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    /// <summary>
    /// Each value pushed here makes the available-sports filter run again over every sport. The
    /// predicate itself never changes, so this is the only way a new search text or a changed
    /// selection reaches that list.
    /// </summary>
    private readonly ReplaySubject<Unit> _filterReapplySubject = new(1);
    /// <summary>
    /// Maps a SportEnum value, cast to int, to its position in the alphabetical Sports list. Every
    /// enum value used must lie between 0 and Count-1, or the lookup throws.
    /// </summary>
    private readonly int[] _sportToSortingIndex = new int[SportDescription.Sports.Count];
    private bool _disposed;
    private bool _isSearchingSports;
    private string _sportsSearchText;
    private ISportDescriptionVM _selectedSport;
    private readonly SourceList<ISportDescriptionVM> _selectedSports;
    private readonly ReadOnlyObservableCollection<ISportDescriptionVM> _licensedSports;
    private readonly ReadOnlyObservableCollection<ISportDescriptionVM> _sortedFilteredSports;
    private readonly ReadOnlyObservableCollection<ISportDescriptionVM> _sortedSelectedSports;
    private readonly ICommand _saveCommand;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IActiveStudentService _activeStudentService;
    private string _title;
    private readonly MotionCatalyst.Settings.Program.GeneralSettings _generalSettings;
    private readonly IToastVM _toastVM;
    private readonly IMessageDialogService _messageDialogService;
    /// <summary>
    /// Remembers which message instances were already handled, so a message delivered twice starts
    /// its mode only once. Keys are held weakly, so finished messages can still be collected.
    /// </summary>
    private readonly ConditionalWeakTable< CreateOrEditStudentMessage, object> _startedRequests = new ConditionalWeakTable<CreateOrEditStudentMessage, object>();

    /// <summary>
    /// Built once per view model, in ascending Description order. Every sport view model used
    /// elsewhere in this class comes from this list, so the same sport is always the same instance.
    /// </summary>
    public List<ISportDescriptionVM> Sports { get; } =
        SportDescription.Sports.OrderBy(s => s.Description)
            .Select(v => (ISportDescriptionVM) new SportDescriptionVM(v))
            .ToList();

     public CreateOrEditStudentVM( MotionCatalyst.Settings.Program.GeneralSettings generalSettings,IUnitOfWork unitOfWork, IActiveStudentService activeStudentService, ISportActivityModel sportActivityModel, IToastVM toastVM, IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _unitOfWork = unitOfWork;
        _generalSettings = generalSettings;
        _activeStudentService = activeStudentService;
        _toastVM = toastVM;
        // Exceptions that escape Save through the command are logged and shown by HandleSaveError,
        // like the ones Save catches itself.
        var save = ReactiveCommand.Create(Save);
        save.ThrownExceptions
            .Subscribe(HandleSaveError)
            .AddTo(_cds);
        _saveCommand = save;

        // Holds the one fixed predicate for the available list. Re-evaluation comes from
        // _filterReapplySubject, not from new predicates.
        var filterSubject = new BehaviorSubject<Func<ISportDescriptionVM, bool>>(FilterAvailableSports);

        // Fills the sort lookup. For example, if "Baseball" comes first alphabetically, its enum
        // value maps to 0.
        for (var index = 0; index < Sports.Count; index++)
        {
            var sport = Sports[index];
            _sportToSortingIndex[(int)sport.Sport] = index;
        }
        
        // Orders sports by their alphabetical position. The difference of two small indices cannot
        // overflow, so it serves directly as the compare result.
        var comparer = Comparer<ISportDescriptionVM>.Create((a, b) => _sportToSortingIndex[(int)a.Sport] - _sportToSortingIndex[(int)b.Sport]);
        _selectedSports = new SourceList<ISportDescriptionVM>();
        // The selected list is sorted, has repeats removed, is moved onto the UI thread, and is
        // bound to SortedSelectedSports, which drives both the visibility flags and what Save
        // stores.
        _selectedSports.Connect()
            .Sort(comparer)
            .Distinct()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _sortedSelectedSports)
            .Subscribe()
            .AddTo(_cds);

        // Keyed by SportEnum, so adding all of Sports leaves one entry per sport.
        var availableSports = new SourceCache<ISportDescriptionVM, SportEnum>(sd => sd.Sport).AddTo(_cds);

        availableSports.Edit(editable => editable.AddOrUpdate(Sports));

        // Shows only the sports that pass FilterAvailableSports. Each sport that passes is wired
        // so that its select request calls AddOrRemoveSelectedSport. The result is then sorted
        // like the selected list and bound on the UI thread.
        availableSports.Connect()
            .Filter(filterSubject, _filterReapplySubject)
            .Transform(sport =>
            {
                sport.ResetSelectItemRequested();
                sport.SelectItemRequested += AddOrRemoveSelectedSport;
                return sport;
            })
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .SortAndBind(out _sortedFilteredSports, comparer)
            .Subscribe()
            .AddTo(_cds);

        // Maps each licensed sport enum to its view model in Sports. An enum with no match in
        // Sports becomes null.
        sportActivityModel.LicensedSports.Connect()
            .Transform(sport => Sports.FirstOrDefault(f => f.Sport == sport))
            .Bind(out _licensedSports)
            .Subscribe()
            .AddTo(_cds);

        // Each visibility flag below is recomputed whenever the selected list changes. If the
        // pipeline fails, the error is logged and the sequence ends, so the flag keeps its last
        // value.
        _showHandicapObs = _sortedSelectedSports.ToObservableChangeSet()
            .ToCollection()
            .Select(s => s
                .Any(a => a.Sport == SportEnum.Golf))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error handling handicap visibility for golf");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.ShowHandicap)
            .AddTo(_cds);
        
        _showFootLengthObs = _sortedSelectedSports.ToObservableChangeSet()
            .ToCollection()
            .Select(s => s.Any(a => a.Sport == SportEnum.Skijump))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error handling foot length visibility for ski jump");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.ShowFootLength)
            .AddTo(_cds);
        
        _showCenterOfMassObs = _sortedSelectedSports.ToObservableChangeSet()
            .ToCollection()
            .Select(s => s.Any(a => a.Sport == SportEnum.Skijump))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error handling center of mass visibility for ski jump");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.ShowCenterOfMass)
            .AddTo(_cds);
        
        _showHandednessObs = _sortedSelectedSports.ToObservableChangeSet()
            .ToCollection()
            .Select(s => s.Any(a => a.Sport is SportEnum.Golf or SportEnum.Baseballswing))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error handling handedness visibility for golf or baseball");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.ShowHandedness)
            .AddTo(_cds);

        // Mirrors the model's flag. When it is false, the user cannot pick sports, and every mode
        // preselects all licensed sports instead.
        _allowToSelectSportsObs = sportActivityModel.SupportsSportActivitySelector
            .ToProperty(this, p => p.AllowToSelectSports)
            .AddTo(_cds);
       
        // StartMode is the entry point. Nothing below the constructor works until a message has
        // set CurrentStudent.
        Messenger.Default.Register<CreateOrEditStudentMessage>(this, StartMode);
    }

    /// <summary>
    /// Null until StartMode runs. The pass-through getters below read it directly, so they must not
    /// be read before a mode has started.
    /// </summary>
    public Student CurrentStudent { get; set; }

    /// <summary>
    /// Each pass-through setter writes to the student and raises its own change notification.
    /// </summary>
    public string FirstName
    {
        get => CurrentStudent.FirstName;
        set
        {
            CurrentStudent.FirstName = value;
            this.RaisePropertyChanged();
        }
    }

    public string LastName
    {
        get => CurrentStudent.LastName;
        set
        {
            CurrentStudent.LastName = value;
            this.RaisePropertyChanged();
        }
    }

    public GenderEnum? StudentGender
    {
        get => CurrentStudent.Gender;
        set
        {
            CurrentStudent.Gender = value;
            this.RaisePropertyChanged();
        }
    }

    public string Email
    {
        get => CurrentStudent.Email;
        set
        {
            CurrentStudent.Email = value;
            this.RaisePropertyChanged();
        }
    }

    public string Phone
    {
        get => CurrentStudent.Phone;
        set
        {
            CurrentStudent.Phone = value;
            this.RaisePropertyChanged();
        }
    }

    public string Address
    {
        get => CurrentStudent.Address;
        set
        {
            CurrentStudent.Address = value;
            this.RaisePropertyChanged();
        }
    }

    public string Address2
    {
        get => CurrentStudent.Address2;
        set
        {
            CurrentStudent.Address2 = value;
            this.RaisePropertyChanged();
        }
    }

    public string Address3
    {
        get => CurrentStudent.Address3;
        set
        {
            CurrentStudent.Address3 = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Mass is stored unit-independent and shown in the settings unit, rounded to two places. For
    /// example, a stored 70 kg shown in pounds reads 154.32. A null value clears the stored weight.
    /// </summary>
    public double? Weight
    {
        get
        {
            var mass = CurrentStudent.UserWeight;
            if (!mass.HasValue)
            {
                return null;
            }

            var weight = mass.Value;
            weight = weight.ToUnit(_generalSettings.Units.GetMassUnit());
            return Math.Round(weight.Value, 2);
        }
        set
        {
            if (!value.HasValue)
            {
                CurrentStudent.UserWeight = null;
                return;
            }

            var weight = Mass.From(value.Value, _generalSettings.Units.GetMassUnit());
            CurrentStudent.UserWeight = weight;
        }
    }

    /// <summary>
    /// Localized label with the abbreviation of the current mass unit inserted.
    /// </summary>
    public string WeightText => Loc.Service.GetFormattedString("User.Label.WeightWithUnit",
        UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetMassUnit()));

    public string Handicap
    {
        get => CurrentStudent.Handicap;
        set
        {
            CurrentStudent.Handicap = value;
            this.RaisePropertyChanged();
        }
    }

    public bool ShowHandicap => _showHandicapObs.Value;

    /// <summary>
    /// A missing handedness is compared as the enum's default value. Writing this property always
    /// stores either Left or Right.
    /// </summary>
    public bool LeftHanded
    {
        get => CurrentStudent.Handedness.GetValueOrDefault() == Handedness.Left;
        set
        {
            CurrentStudent.Handedness = value ? Handedness.Left : Handedness.Right;
            this.RaisePropertyChanged();
        }
    }

    public bool ShowFootLength => _showFootLengthObs.Value;

    /// <summary>
    /// Uses the stance-width unit from settings and rounds to two places. For example, 0.28 m shown
    /// in centimetres reads 28.
    /// </summary>
    public double FootLength
    {
        get
        {
            var value  = CurrentStudent.FootLength;
            return Math.Round(value.ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        }
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.FootLength = length;
        }
    }
    
    public string FootLengthText => Loc.Service.GetFormattedString("User.Label.FootLengthWithUnit",
        UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit()));

    /// <summary>
    /// A student with no center of mass reads 0 on every axis. The first write to any axis creates
    /// the CenterOfMass object and leaves the other axes at its defaults.
    /// </summary>
    public double CenterOfMassX
    {
        get => Math.Round((CurrentStudent.CenterOfMass?.X ?? UnitsNet.Length.Zero).ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.CenterOfMass ??= new CenterOfMass();
            CurrentStudent.CenterOfMass.X = length;
        }
    }
    
    public string CenterOfMassXText => $"X axis ({UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";
    
    public double CenterOfMassY
    {
        get => Math.Round((CurrentStudent.CenterOfMass?.Y ?? UnitsNet.Length.Zero).ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.CenterOfMass ??= new CenterOfMass();
            CurrentStudent.CenterOfMass.Y = length;
        }
    }

    public string CenterOfMassYText => $"Y axis ({UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";

    public double CenterOfMassZ
    {
        get => Math.Round((CurrentStudent.CenterOfMass?.Z ?? UnitsNet.Length.Zero).ToUnit(_generalSettings.Units.GetStanceWidthUnit()).Value, 2);
        set
        {
            var length = UnitsNet.Length.From(value, _generalSettings.Units.GetStanceWidthUnit());
            CurrentStudent.CenterOfMass ??= new CenterOfMass();
            CurrentStudent.CenterOfMass.Z = length;
        }
    }

    public string CenterOfMassZText => $"Z axis ({UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(_generalSettings.Units.GetStanceWidthUnit())})";

    public bool ShowCenterOfMass => _showCenterOfMassObs.Value;

    public bool ShowHandedness => _showHandednessObs.Value;

    public bool AllowToSelectSports => _allowToSelectSportsObs.Value;

    public ReadOnlyObservableCollection<ISportDescriptionVM> SortedSelectedSports => _sortedSelectedSports;

    public string Title
    {
        get => _title;
        set => this.RaiseAndSetIfChanged(ref _title, value);
    }

    public ReadOnlyObservableCollection<ISportDescriptionVM> SortedFilteredSports => _sortedFilteredSports;

    /// <summary>
    /// Handles a create-or-edit message arriving over the messenger. A repeat of the same message
    /// instance is ignored.
    /// </summary>
    public void StartMode(CreateOrEditStudentMessage request)
    {
        if (!_startedRequests.TryAdd(request, null))
        {
            return;
        }

        if (request.IsNew)
        {
            StartNewMode();
        }
        else
        {
            StartEditMode(request.Id);
        }
    }

    /// <summary>
    /// Starts from an empty Student with Id 0, which PersistOnDatabase later treats as new. The
    /// search text and the selection are cleared before any licensed sports are preselected.
    /// </summary>
    private void StartNewMode()
    {
        Title = Loc.Service.GetString("User.Dialog.Title.CreateNew");
        CurrentStudent = new Student();
        SportsSearchText = string.Empty;
        _selectedSports.Clear();

        if (!AllowToSelectSports)
        {
            _selectedSports.AddRange(_licensedSports);
        }

        ApplyPropertiesChanges();
    }

    /// <summary>
    /// Loads the student by id inside a unit of work and rebuilds the selection. When selection is
    /// allowed, the join returns the shared Sports instances for the student's stored sports, so
    /// toggling and Contains match them; the pipeline re-sorts them afterwards.
    /// </summary>
    private void StartEditMode(int id)
    {
        Title = "Edit user information"; 
        CurrentStudent = _unitOfWork.Do(d => d.GetStudent(id));
        _selectedSports.Clear();
        SportsSearchText = string.Empty;

        if (AllowToSelectSports)
        {
            var sports = CurrentStudent.Sports.Join(Sports, v => v.Sport, v2 => v2.Sport, (_, b) => b);
            _selectedSports.AddRange(sports);
        }
        else
        {
            _selectedSports.AddRange(_licensedSports);
        }

        ApplyPropertiesChanges();
    }

    /// <summary>
    /// CurrentStudent was replaced without using the pass-through setters, so every bound property
    /// is re-announced to refresh the form.
    /// </summary>
    private void ApplyPropertiesChanges()
    {
        this.RaisePropertyChanged(nameof(FirstName));
        this.RaisePropertyChanged(nameof(LastName));
        this.RaisePropertyChanged(nameof(StudentGender));
        this.RaisePropertyChanged(nameof(Email));
        this.RaisePropertyChanged(nameof(Phone));
        this.RaisePropertyChanged(nameof(Address));
        this.RaisePropertyChanged(nameof(Address2));
        this.RaisePropertyChanged(nameof(Address3));
        this.RaisePropertyChanged(nameof(Weight));
        this.RaisePropertyChanged(nameof(Handicap));
        this.RaisePropertyChanged(nameof(LeftHanded));
        this.RaisePropertyChanged(nameof(FootLength));
        this.RaisePropertyChanged(nameof(CenterOfMassX));
        this.RaisePropertyChanged(nameof(CenterOfMassY));
        this.RaisePropertyChanged(nameof(CenterOfMassZ));
        this.RaisePropertyChanged(nameof(CenterOfMassXText));
        this.RaisePropertyChanged(nameof(CenterOfMassYText));
        this.RaisePropertyChanged(nameof(CenterOfMassZText));
        this.RaisePropertyChanged(nameof(SportsSearchText));
        this.RaisePropertyChanged(nameof(IsSearchingSports));
        this.RaisePropertyChanged(nameof(SortedFilteredSports));
        this.RaisePropertyChanged(nameof(SortedSelectedSports));
    }

    public ICommand SaveCommand => _saveCommand;

    public event Action? PostSaveStudentRequested;

    /// <summary>
    /// Steps run in order and stop at the first failure. The names are trimmed and checked, then
    /// checked for a duplicate in the database, then the weight is checked, then the student is
    /// written. Each failure is reported to the user before returning.
    /// </summary>
    private void Save()
    {
        if (CurrentStudent is null)
        {
            Log.VM.Warn("Save requested without a current student");
            return;
        }

        try
        {
            CurrentStudent.FirstName = CurrentStudent.FirstName?.Trim() ?? string.Empty;
            CurrentStudent.LastName = CurrentStudent.LastName?.Trim() ?? string.Empty;

            // Both names are required. Email and phone are not checked here: imported students
            // may hold them in other forms, and their edits must still save.
            if (CurrentStudent.FirstName.Length == 0 || CurrentStudent.LastName.Length == 0)
            {
                _toastVM.ShowToast("Please enter a first and last name");
                return;
            }

            if (!ValidateExisting())
            {
                return;
            }

            if (!ValidateBodyWeight())
            {
                return;
            }

            // The dialog closes and post-save listeners run only after the write succeeds.
            if (!PersistOnDatabase())
            {
                return;
            }

            RaiseCloseDialog();

            PostSaveStudentRequested?.Invoke();
        }
        catch (Exception e)
        {
            HandleSaveError(e);
        }
    }

    /// <summary>
    /// Reads the rounded weight shown in the settings unit and rebuilds a Mass from it. That mass
    /// is compared with the minimum, and the toast states the minimum in the user's unit. No weight
    /// counts as valid.
    /// </summary>
    private bool ValidateBodyWeight()
    {
        if (!Weight.HasValue)
        {
            return true;
        }

        var unit = _generalSettings.Units.GetMassUnit();
        var weight = Mass.From(Weight.GetValueOrDefault(), unit);

        if (weight < PersonWeightConstants.MinimumPersonWeight)
        {
            _toastVM.ShowToast("Please enter a weight of minimum " + PersonWeightConstants.MinimumPersonWeight.ToUnit(unit));

            return false;
        }

        return true;
    }

    /// <summary>
    /// A student found with the same first and last name blocks the save only when its Id differs.
    /// When editing student 5 and the lookup returns student 5, the save goes ahead.
    /// </summary>
    private bool ValidateExisting()
    {
        var studentExistingWithName = _unitOfWork.DoReadOnly(db => db.TryGetStudentByName(CurrentStudent.FirstName, CurrentStudent.LastName));

        if (studentExistingWithName is not null && studentExistingWithName.Id != CurrentStudent.Id)
        {
            _messageDialogService.ShowInfoDialog("User already exists", Loc.Service.GetFormattedString("User.Error.AlreadyExists", studentExistingWithName.FirstName, studentExistingWithName.LastName));

            return false;
        }

        return true;
    }

    /// <summary>
    /// Inside one unit-of-work call, a student with Id 0 is added under the active instructor and
    /// any other student is saved. The selected sports, in display order, are then stored under
    /// CurrentStudent.Id. Any exception is shown and turned into false, so Save stops without
    /// closing the dialog.
    /// </summary>
    private bool PersistOnDatabase()
    {
        var instructorId = _activeStudentService.ActiveInstructorId;

        try
        {
            _unitOfWork.Do(
                db =>
                {
                    if (CurrentStudent.Id == 0)
                    {
                        db.AddStudentToInstructor(instructorId, CurrentStudent);
                    }
                    else
                    {
                        db.SaveStudent(CurrentStudent);
                    }

                    db.SetSportsIntoStudents(CurrentStudent.Id, SortedSelectedSports.Select(c => c.Sport).ToList());
                });
            return true;
        }
        catch (Exception e)
        {
            HandleSaveError(e);
            return false;
        }
    }

    /// <summary>
    /// Shared by the command's exception stream, Save, and PersistOnDatabase. It logs the exception
    /// and shows one fixed error dialog.
    /// </summary>
    private void HandleSaveError(Exception e)
    {
        Log.VM.Error(e, "Error saving student.");
        _messageDialogService.ShowErrorDialog("Error on save", "Failed to save, please try again.\n\nIf that fails, please try to restart TelnoRen.");
    }

    /// <summary>
    /// Requires both names. Email and phone may be blank, but any text given must pass its check.
    /// </summary>
    private bool CanSave()
    {
        return !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName) &&
               (string.IsNullOrWhiteSpace(Email) || ValidateEmail(Email)) &&
               (string.IsNullOrWhiteSpace(Phone) || RegexPhoneValidator().IsMatch(Phone));
    }

    /// <summary>
    /// Blank or whitespace input returns false without calling the rule.
    /// </summary>
    private bool ValidateEmail(string email)
    {
        var valid = false;

        if (!string.IsNullOrWhiteSpace(email))
        {
            valid = EmailValidationRule.CheckWithRegex(email);
        }

        return valid;
    }
    
    public ISportDescriptionVM SelectedSport
    {
        get => _selectedSport;
        set => this.RaiseAndSetIfChanged(ref _selectedSport, value);
    }

    /// <summary>
    /// A sport stays available only when the search text matches part of its description and no
    /// selected item has the same SportEnum.
    /// </summary>
    private bool FilterAvailableSports(ISportDescriptionVM? sportVM)
    {
        return SearchFilters.SearchMatchesPartOfDescription(SportsSearchText, sportVM) &&
               _selectedSports.Items.All(a => a.Sport != sportVM!.Sport);
    }

    /// <summary>
    /// IsSearchingSports is refreshed on every write, even an unchanged one. The filter is
    /// reapplied only when the text actually changes.
    /// </summary>
    public string SportsSearchText
    {
        get => _sportsSearchText;
        set
        {
            _isSearchingSports = !string.IsNullOrWhiteSpace(value);
            this.RaisePropertyChanged(nameof(IsSearchingSports));

            if (_sportsSearchText != value)
            {
                this.RaiseAndSetIfChanged(ref _sportsSearchText, value);
                _filterReapplySubject.OnNext(Unit.Default);
            }
        }
    }

    public bool IsSearchingSports => _isSearchingSports;

    /// <summary>
    /// Toggles the sport by instance. This relies on every view model coming from Sports, so a
    /// sport already in the list is found and removed rather than added twice.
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

        // Clears the search once a choice is made and reapplies the filter, which moves the toggled
        // sport out of the available list or back into it.
        SportsSearchText = string.Empty;
        // Needed even after the setter: when the search text was already empty, the setter skips
        // its own reapply, and the toggled sport would stay in the wrong list.
        _filterReapplySubject.OnNext(Unit.Default);
        this.RaisePropertyChanged(nameof(SortedSelectedSports));
    }

    /// <summary>
    /// Safe to call more than once. Unregistering stops the default messenger from calling
    /// StartMode on a disposed instance.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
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
    /// Source-generated pattern that matches text beginning with one or more digits.
    /// </summary>
    [GeneratedRegex("^\\d+")]
    [SuppressMessage("Style", "RCS1290:Use Regex instance instead of static method", Justification = "Source Generator")]
    private static partial Regex RegexPhoneValidator();
}
