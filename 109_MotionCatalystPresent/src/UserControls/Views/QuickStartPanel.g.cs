#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Views {
    
    
    /// <summary>
    /// QuickStartPanel
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class QuickStartPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line default
        #line hidden
        
        
        #line 11 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal MotionCatalyst.Present.UserControls.Views.QuickStartPanel UserControl;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 16 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.VisualStateGroup Fades;
        
        #line default
        #line hidden
        
        
        #line 17 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.VisualState Visible;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.VisualState NotVisible;
        
        #line default
        #line hidden
        
        
        #line 21 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.Border border;
        
        #line default
        #line hidden
        
        
        #line 23 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.TextBlock textBlock;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.Button StartCapture;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.StackPanel stackPanel;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal MotionCatalyst.Present.UserControls.HighlightFeature OpenSwingExplorer;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.Button Import;
        
        #line default
        #line hidden
        
        
        #line 66 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
        internal System.Windows.Controls.StackPanel stackPanel2;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// QuickStartPanel
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/views/quickstartpanel.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\QuickStartPanel.xaml"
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
            this.UserControl = ((MotionCatalyst.Present.UserControls.Views.QuickStartPanel)(target));
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.Fades = ((System.Windows.VisualStateGroup)(target));
            return;
            case 4:
            this.Visible = ((System.Windows.VisualState)(target));
            return;
            case 5:
            this.NotVisible = ((System.Windows.VisualState)(target));
            return;
            case 6:
            this.border = ((System.Windows.Controls.Border)(target));
            return;
            case 7:
            this.textBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.StartCapture = ((System.Windows.Controls.Button)(target));
            return;
            case 9:
            this.stackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 10:
            this.OpenSwingExplorer = ((MotionCatalyst.Present.UserControls.HighlightFeature)(target));
            return;
            case 11:
            this.Import = ((System.Windows.Controls.Button)(target));
            return;
            case 12:
            this.stackPanel2 = ((System.Windows.Controls.StackPanel)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
