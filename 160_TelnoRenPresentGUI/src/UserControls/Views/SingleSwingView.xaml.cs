/*
 * Shows one swing's video alongside a panel of data boxes that a toggle button can hide or show.
 * DataBoxesVisibility is a dependency property that defaults to visible. Setting it through the
 * CLR property moves the control to the visual state of the same name and raises
 * DataBoxesVisibilityChanged. The video methods forward to the embedded VideoView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Present.GUI.UserControls.DataBoxes;
using System.Windows.Threading;
using TelnoRen.Present.GUI.Converters;
using TelnoRen.Present.Report.Common.Reports;
using TelnoRen.Logic.Annotation;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Lesson;
using TelnoRen.Model.State;
using TelnoRen.Video.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Logic;
using TelnoRen.ViewModel.Strings;
using TelnoRen.Logic.SwingSequencer;
using TelnoRen.Present.Strings.Keystrings;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    /// <summary>
    /// Interaction logic for SingleSwingView.xaml
    /// </summary>
    [TemplateVisualState(Name = "DataBoxesVisible", GroupName = "DataboxVisibilityState")]
    [TemplateVisualState(Name = "DataBoxesHidden", GroupName = "DataboxVisibilityState")]
    public partial class SingleSwingView : UserControl
    {
        //*******************************************************************************************
        // ENUM
        //*******************************************************************************************
        public enum DataBoxVisibilityEnum
        {
            /// <summary>
            /// These names must stay equal to the TemplateVisualState names above, because
            /// GoToState passes the value's ToString() as the state name.
            /// </summary>
            DataBoxesVisible,
            DataBoxesHidden
        }

        /// <summary>
        /// Changes made directly through SetValue, such as by a binding or a style, skip the CLR
        /// setter below, so no visual state change or DataBoxesVisibilityChanged follows.
        /// </summary>
        public static readonly DependencyProperty DataBoxesVisibilityProperty = DependencyProperty.Register(
            "DataBoxesVisibility",
            typeof(DataBoxVisibilityEnum),
            typeof(SingleSwingView),
            new PropertyMetadata(DataBoxVisibilityEnum.DataBoxesVisible));

        private DataBoxVisibilityEnum _state;

        public SingleSwingView()
        {
            InitializeComponent();
            // The toggle is inverted: checking it hides the boxes and unchecking it shows them.
            this.DataBoxToggleButton.Checked += (sender, e) =>
            {
                this.DataBoxesVisibility = DataBoxVisibilityEnum.DataBoxesHidden;
            };
            this.DataBoxToggleButton.Unchecked += (sender, e) =>
            {
                this.DataBoxesVisibility = DataBoxVisibilityEnum.DataBoxesVisible;
            };
        }

        public DataBoxVisibilityEnum DataBoxesVisibility
        {
            get { return (DataBoxVisibilityEnum)GetValue(DataBoxesVisibilityProperty); }
            set
            {
                // The value is stored first, then the visual state switches with transitions, then
                // listeners are notified, so handlers reading IsDataBoxesVisible see the new
                // value.
                SetValue(DataBoxesVisibilityProperty, value);
                GoToState(value, true);
                DataBoxesVisibilityChanged();
            }
        }

        private void GoToState(DataBoxVisibilityEnum value, bool useTransitions)
        {
            VisualStateManager.GoToElementState((FrameworkElement)this, value.ToString(), useTransitions);
        }

        public bool IsDataBoxesVisible
        {
            get
            {
                return DataBoxesVisibility == DataBoxVisibilityEnum.DataBoxesVisible;
            }
        }

        /// <summary>
        /// Starts with an empty handler so the setter can raise the event without a null check.
        /// </summary>
        public event Action DataBoxesVisibilityChanged = delegate
        {
        };

        public void SetVideoWindows(Dictionary<IVideoSource, FrameworkElement> x)
        {
            this.VideoView.VideoWindows.SetVideoWindows(x, false);
        }

        public void ClearVideoWindows(bool resetPanning)
        {
            this.VideoView.VideoWindows.ClearVideoWindows(resetPanning);
        }
    }
}
