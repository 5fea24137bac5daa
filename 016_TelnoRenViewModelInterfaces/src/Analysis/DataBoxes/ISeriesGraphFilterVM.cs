using System.Collections.Generic;
using System.Windows.Media;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes
{
    /// <summary>
    /// Represents a filter in the data box.
    /// The filters operate on the visible data series of a specific data box
    /// with the provided parameters.
    /// </summary>
    public interface ISeriesGraphFilterVM : IReactiveObject
    {
        /// <summary>
        /// The data box type to which this filter belongs
        /// </summary>
        DataBoxType DataBoxType { get; }

        /// <summary>
        /// The color associated with the data series to be filtered
        /// </summary>
        Color Color { get; set; }

        /// <summary>
        /// A short description of the data series being filtered
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Formatted string representing member name and unit
        /// </summary>
        string Tooltip { get; }

        /// <summary>
        /// The indexes of the data series in the same dataset that belongs to the same data box type
        /// This filter can be applied to.
        /// </summary>
        List<int> SeriesIndex { get; }
        
        /// <summary>
        /// Indicates whether this filter will be shown in the data boxes.
        /// </summary>
        bool IsChecked { get; set; }

        /// <summary>
        /// Indicates whether this filter can be changed by the user.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
