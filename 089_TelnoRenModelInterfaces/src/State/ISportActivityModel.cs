/*
 * Holds the current sport, activity, activity order and movement variation as observable
 * properties. Observable lists give the licensed sports, the licensed activities and the active
 * ordered activities. Setter methods change the selection, Clear is a separate call, and
 * SetAssessmentActivities supplies a test set name together with its activity list.
 */
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.State;

public interface ISportActivityModel
{
    /// <summary>
    /// Test set name
    /// </summary>
    IObservableProperty<string> TestSetName { get; }
    
    IObservableList<ActivityWithOrder> ActiveActivities { get; }
    IObservableList<ActivityEnum> LicensedActivities { get; }
    IObservableList<SportEnum> LicensedSports { get; }
    IObservableProperty<ActivityEnum> Activity { get; }
    IObservableProperty<int?> ActivityOrder { get; }
    IObservableProperty<MovementVariationEnum?> MovementVariation { get; }
    IObservableProperty<SportEnum> Sport { get; }
    IObservable<bool> SupportsSportActivitySelector { get; }

    void SetCurrentSport(SportEnum sport);
    void SetCurrentActivity(ActivityEnum activity);
    void SetCurrentActivity(ActivityEnum activity, int? activityOrder, MovementVariationEnum? movementVariation);
    void Clear();

    void SetAssessmentActivities(string testSetName, IEnumerable<ActivityWithOrder> activities);

    string ToString();
}
