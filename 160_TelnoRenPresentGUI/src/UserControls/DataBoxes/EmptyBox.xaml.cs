/*
 * A placeholder data box that is tagged as the Empty type and does nothing during playback. Its
 * content, info and graph pages come from grids defined in its XAML, and its data check always
 * passes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Common;
using TelnoRen.Present.Common;
using TelnoRen.Model.Interfaces.AutoTakeAlgorithm;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for EmptyBox.xaml
    /// </summary>
    public partial class EmptyBox : BaseDataBox
    {
        public EmptyBox()
        {
            this.InitializeComponent();
            this.DataBoxType = DataBoxType.Empty;
        }

        #region IPanelModule Members

        public override Grid ContentPage
        {
            get { return this.ContentGrid; }
        }

        public override Grid InfoPage
        {
            get { return this.InfoGrid; }
        }

        /// <summary>
        /// The graph page reuses the info grid, so both properties hand back the same element.
        /// </summary>
        public override Grid GraphPage { get { return this.InfoGrid; } }
        
        #endregion

        /// <summary>
        /// The reset and playback hooks are left empty because this box holds no data that could
        /// change.
        /// </summary>
        public override void Reset()
        {
        }

        public override void PreparePlayback()
        {
        }

        public override void PlaybackPositionChanged(TimeSpan timeMilliseconds)
        {
        }

        /// <summary>
        /// Always true, so this box never reports missing data.
        /// </summary>
        protected override bool IsDataOK()
        {
            return true;
        }
    }
}
