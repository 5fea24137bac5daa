/*
 * Holds one chart-series filter entry for binding, and only IsEnabled raises change notifications.
 */
using System.Collections.Generic;
using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    public sealed partial class SeriesGraphFilterVM : ReactiveObject, ISeriesGraphFilterVM
    {
        public DataBoxType DataBoxType { get; set; }
        public Color Color { get; set; }
        public string Description { get; set; }
        public string Tooltip { get; set; }
        public List<int> SeriesIndex { get; set; }
        public bool IsChecked { get; set; }
        /// <summary>
        /// The ReactiveUI source generator implements this partial property with change
        /// notification, and it starts as true. Setting the plain properties above does not notify
        /// bound views.
        /// </summary>
        [Reactive] public partial bool IsEnabled { get; set; } = true;
    }
}
