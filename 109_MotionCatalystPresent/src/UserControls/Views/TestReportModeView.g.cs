#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Views {
    
    
    /// <summary>
    /// TestReportModeView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class TestReportModeView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal System.Windows.Controls.Grid ControlLayoutGrid;
        
        #line default
        #line hidden
        
        
        #line 20 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal Microsoft.Xaml.Behaviors.Core.GoToStateAction GoToCapturingState;
        
        #line default
        #line hidden
        
        
        #line 21 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal Microsoft.Xaml.Behaviors.Core.GoToStateAction GoToPlayingState;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal System.Windows.VisualStateGroup Modes;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal System.Windows.VisualState Playback;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal MotionCatalyst.Present.UserControls.TestReportMode.TakesStackControl TakesStackControl;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal System.Windows.Controls.Border PlaybackControlBorder;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal MotionCatalyst.Present.UserControls.Views.VideoPlaybackControl VideoPlaybackControl;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal MotionCatalyst.Present.UserControls.Views.ToolsGroupBoxControl ToolsGroupBoxControl;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal MotionCatalyst.Present.UserControls.TestReportMode.TestReportModeMenu TestReportModeMenu;
        
        #line default
        #line hidden
        
        
        #line 92 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal MotionCatalyst.Present.UserControls.Views.CaptureInfoControl CaptureInfoControl;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
        internal System.Windows.Controls.Border ToastBorder;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// TestReportModeView
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/views/testreportmodeview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\TestReportModeView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ControlLayoutGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.GoToCapturingState = ((Microsoft.Xaml.Behaviors.Core.GoToStateAction)(target));
            return;
            case 3:
            this.GoToPlayingState = ((Microsoft.Xaml.Behaviors.Core.GoToStateAction)(target));
            return;
            case 4:
            this.Modes = ((System.Windows.VisualStateGroup)(target));
            return;
            case 5:
            this.Playback = ((System.Windows.VisualState)(target));
            return;
            case 6:
            this.TakesStackControl = ((MotionCatalyst.Present.UserControls.TestReportMode.TakesStackControl)(target));
            return;
            case 7:
            this.PlaybackControlBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 8:
            this.VideoPlaybackControl = ((MotionCatalyst.Present.UserControls.Views.VideoPlaybackControl)(target));
            return;
            case 9:
            this.ToolsGroupBoxControl = ((MotionCatalyst.Present.UserControls.Views.ToolsGroupBoxControl)(target));
            return;
            case 10:
            this.TestReportModeMenu = ((MotionCatalyst.Present.UserControls.TestReportMode.TestReportModeMenu)(target));
            return;
            case 11:
            this.CaptureInfoControl = ((MotionCatalyst.Present.UserControls.Views.CaptureInfoControl)(target));
            return;
            case 12:
            this.ToastBorder = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
