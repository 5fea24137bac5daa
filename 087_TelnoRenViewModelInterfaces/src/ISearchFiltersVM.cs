/*
 * Keeps the active ISearchFilter set in a DynamicData observable list. Filters can be added or
 * removed one at a time or many at once, and Edit changes them within a single action.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISearchFiltersVM : IDisposable
    {
        IObservableList<ISearchFilter> SearchFilters { get; }
        void AddSearchFilters(IEnumerable<ISearchFilter> searchFilters);
        void AddSearchFilter(ISearchFilter filter);
        /// <summary>
        /// Takes a List, while AddSearchFilters accepts any IEnumerable.
        /// </summary>
        void RemoveSearchFilters(List<ISearchFilter> searchFilters);
        void RemoveSearchFilter(ISearchFilter filter);
        /// <summary>
        /// Passes the caller an IExtendedList to change within one action.
        /// </summary>
        void Edit(Action<IExtendedList<ISearchFilter>> action);
    }
}
