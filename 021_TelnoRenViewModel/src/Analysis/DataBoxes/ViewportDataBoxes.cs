/*
 * Holds a viewport together with its available data boxes and an ordered list of data boxes; the
 * values are set only through the public constructor.
 */
namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    using global::TelnoRen.Model.Interfaces;
   
    using global::TelnoRen.ViewModel.Interfaces;

    using System.Collections.Generic;

    public class ViewportDataboxes
    {
        public ViewportDataboxes(ViewPort viewPort, IReadOnlyCollection<IDataBoxVM> availableDataBoxes, IReadOnlyList<IDataBoxVM> orderedDataBoxes)
        {
            ViewPort = viewPort;
            AvailableDataBoxes = availableDataBoxes;
            OrderedDataBoxes = orderedDataBoxes;
        }

        /// <summary>
        /// Leaves every property at its default value, so the collections stay null.
        /// </summary>
        private ViewportDataboxes()
        {
        }

        public IReadOnlyList<IDataBoxVM> OrderedDataBoxes { get; }

        public ViewPort ViewPort { get; }

        public IReadOnlyCollection<IDataBoxVM> AvailableDataBoxes { get; }
    }
}
