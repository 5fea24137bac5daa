/*
 * Supplies an activity filter model listing every registered activity, sorted by description text
 * and wrapped in design models, with the first one selected. No search filtering is applied. The
 * selection stream is empty and completes without emitting.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library.Filters;

namespace TelnoRen.ViewModel.Design.Library.Filters
{
    public class ActivityFilterDesignVM : IActivityFilterVM, IDisposable
    {
        public ActivityFilterDesignVM()
        {
            var types = ActivityDescription.Activities.OrderBy(s => s.Value.Description).Select(v => new ActivityDescriptionDesignVM(v.Value))
                .ToList();
            // types[0] throws if no activities are registered. The default SelectedActivityIndex
            // of 0 matches this first entry.
            this.SelectedActivity = types[0];
            this.FilteredActivities = new ReadOnlyObservableCollection<IActivityDescriptionVM>(new ObservableCollection<IActivityDescriptionVM>(types));
        }

        public bool Active { get; set; } = true;

        public IObservable<IActivityDescriptionVM> SelectedActivityStream { get; } = Observable.Empty<IActivityDescriptionVM>();

        public IActivityDescriptionVM SelectedActivity { get; set; }

        public string SearchText { get; set; } = string.Empty;

        public ReadOnlyObservableCollection<IActivityDescriptionVM> FilteredActivities { get; }


        public int SelectedActivityIndex { get; set; }

        public void Dispose()
        {
        }
    }
}
