/*
 * Wraps one activity description as a row of a selectable activity list, holding whether it is
 * enabled, whether it is a favorite and which display group it belongs to. Once the first
 * constructor has run, toggling IsFavorite persists the change through the unit of work and then
 * moves the row to or from the Favorites group. The second constructor builds a placeholder row
 * with no activity or unit of work. Equality compares the wrapped Activity, and Dispose ends the
 * favorite subscription.
 */
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Entities.Activities;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Assessment;

public sealed partial class SelectActivityItemVM : ReactiveObject, ISelectActivityItemVM
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly DisposableGroup _cds = new DisposableGroup();

    public SelectActivityItemVM(ActivityDescription activityDescription,
       bool isFavorite,
       bool isEnabled,
       string disabledReason,
       IUnitOfWork unitOfWork)
    {
        _activityDescription = activityDescription;
        Activity = new ActivityDescriptionVM(activityDescription);
        _unitOfWork = unitOfWork;
        ActivityCaptureDescriptionVM = new ActivityCaptureDescriptionVM(Activity.Activity);
        // A disabled activity is never shown as a favorite: with isEnabled false and isFavorite
        // true, IsFavorite becomes false and the row keeps the activity's own group.
        IsFavorite = isEnabled && isFavorite;
        IsEnabled = isEnabled;
        ToolTipText = disabledReason;
        ShowExtraInfo = false;
        // Reads the already-filtered IsFavorite, so only enabled favorites start in the Favorites
        // group.
        Group = IsFavorite ? ActivityGroupEnum.Favorites : Activity.Group; // the FAVORITE GROUP.

        // WhenAnyValue emits the current value straight away; that first value is skipped so
        // construction writes nothing through the unit of work.
        this.WhenAnyValue(v => v.IsFavorite)
           .Skip(1)
           .Subscribe(UpdateFavorite)
           .AddTo(_cds);
    }

    /// <summary>
    /// This constructor is used to show the empty list on the top.  
    /// It creates an empty list. 
    /// </summary>
    public SelectActivityItemVM(bool showExtraInfo)
    {
        // The placeholder has no Activity, unit of work or favorite subscription; it is enabled
        // and sorted into the Other group.
        Group = ActivityGroupEnum.Other;
        ShowExtraInfo = showExtraInfo;
        IsEnabled = true;
    }


    /// <summary>
    /// Writes the favorite state to storage first and only afterwards changes Group, so the row
    /// moves to its new group only after the Do call has returned.
    /// </summary>
    private void UpdateFavorite(bool isFavorite)
    {
        _unitOfWork.Do(db =>
        {
            if (isFavorite)
            {
                db.AddFavoriteActivity(Activity.Activity);
            }
            else
            {
                db.DeleteFavoriteActivity(Activity.Activity);
            }
        });
        Group = isFavorite ? ActivityGroupEnum.Favorites : Activity.Group;
    }


    public IActivityDescriptionVM Activity { get; }
    public bool IsFavorite { get => _isFavorite; set => this.RaiseAndSetIfChanged(ref _isFavorite, value); }
    [Reactive]
    public partial ActivityGroupEnum Group { get; set; }
    public bool IsEnabled { get; }
    public string ToolTipText { get; set; }
    public bool ShowExtraInfo { get; }
    [Reactive]
    public partial bool IsHelpButtonChecked { get; set; }
    public IActivityCaptureDescriptionVM ActivityCaptureDescriptionVM { get; }


    public static bool operator ==(SelectActivityItemVM? left, SelectActivityItemVM? right) => Equals(left, right);
    public static bool operator !=(SelectActivityItemVM? left, SelectActivityItemVM? right) => !Equals(left, right);


    private readonly ActivityDescription? _activityDescription;
    private bool _isFavorite;


    public bool Equals(ISelectActivityItemVM? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Equals(Activity, other.Activity);
    }


    #region Overrides of Object

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Only objects of the same runtime type can be equal; these then fall through to the
        // interface overload, which compares the Activity view models.
        if (obj.GetType() != GetType()) return false;
        return Equals((ISelectActivityItemVM)obj);
    }


    public override int GetHashCode()
    {
        // The placeholder row has no description, so its hash is 0.
        return _activityDescription != null ? _activityDescription.GetHashCode() : 0;
    }


    #endregion

    /// <summary>
    /// Once this has run, later IsFavorite changes no longer reach UpdateFavorite or the unit of
    /// work.
    /// </summary>
    public void Dispose()
    {
        _cds.Dispose();
    }
}
