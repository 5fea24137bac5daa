/*
 * Holds a test set for assessment screens, built either from given values or from a test set
 * entity. From an entity, only activities flagged for assessment are kept. Each one is wrapped as
 * a selectable item and the list is sorted. Items are then numbered so a repeated activity gets
 * orders 1, 2, 3 and a unique one gets 0.
 */
using System.Collections.Generic;
using System.Linq;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.TestSets;
using ReactiveUI;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Assessment
{
    public sealed class TestSetVM : ReactiveObject, ITestSetVM
    {
        public TestSetVM(int id, string name, string description, List<IActivitySelectableItem> activities)
        {
            Id = id;
            Name = name;
            Description = description;
            Activities = activities;
        }

        public TestSetVM(TestSet testSet)
        {
            Id = testSet.Id;
            Name = testSet.Name;
            Description = testSet.Description;
            // Drops any test-set activity whose description lacks the Assessment feature flag.
            var activities = testSet.Activities.Where(w => AllTestSetActivities.Contains(w.Activity));
            Activities = activities.Select(activity => new ActivitySelectableItem(new ActivityDescriptionVM(ActivityDescription.Activities[activity.Activity])))
                .OrderBy(o => o.Description).ThenBy(o => o.Order).ToList<IActivitySelectableItem>();
            // Runs the numbering once per item, so a repeated activity is renumbered each time it
            // is met; each pass produces the same result.
            foreach (var activity in Activities)
            {
                UpdateActivityOrder(Activities, activity);
            }
        }

        public int? Id
        {
            get;
        }

        public string Name
        {
            get;
        }

        public string Description
        {
            get;
        }

        public List<IActivitySelectableItem> Activities
        {
            get;
        }

        /// <summary>
        /// The filter is rebuilt on every access, and the filter above reads it once per test-set
        /// activity.
        /// </summary>
        private static IEnumerable<ActivityEnum> AllTestSetActivities => ActivityDescription.Activities.Where(f => f.Value.Features.HasFlag(ActivityFeatureEnum.Assessment)).Select(s => s.Value.Activity);

        /// <summary>
        /// Numbers every item in the list that shares the given item's activity, including the
        /// given item if it is in the list.
        /// </summary>
        public static void UpdateActivityOrder(IEnumerable<IActivitySelectableItem> activities, IActivitySelectableItem newActivity)
        {
            // Items are matched by activity value, not by reference.
            var activityByName = activities.Where(c => c.Activity == newActivity.Activity).ToList();
            // No match changes nothing, a single match gets order 0, and three matches get orders
            // 1, 2 and 3 in list order.
            switch (activityByName.Count)
            {
                case 0: return;
                case 1:
                    activityByName[0].Order = 0; 
                    break;
                default:
                {
                    if (activityByName.Count > 1)
                    {
                        var order = 1;
                        foreach (var activity in activityByName)
                        {
                            activity.Order = order++;
                        }
                    }

                    break;
                }
            }
        }
    }
}
