#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Views {
    
    
    /// <summary>
    /// StackUserControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class StackUserControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #line default
        #line hidden
        
        
        #line 11 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MotionCatalyst.Present.UserControls.Views.StackUserControl UserControl;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal System.Windows.VisualStateGroup EditMode;
        
        #line default
        #line hidden
        
        
        #line 14 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal System.Windows.VisualState Enabled;
        
        #line default
        #line hidden
        
        
        #line 15 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal System.Windows.VisualState Disabled;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal System.Windows.Shapes.Rectangle DropZoneRectangle;
        
        #line default
        #line hidden
        
        
        #line 24 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal System.Windows.Controls.ListBox StackListBox;
        
        #line default
        #line hidden
        
        
        #line 106 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal System.Windows.Controls.Grid grid;
        
        #line default
        #line hidden
        
        
        #line 113 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextControl SwingExplorerButton;
        
        #line default
        #line hidden
        
        
        #line 136 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextToggleButton SelectAllToggleButton;
        
        #line default
        #line hidden
        
        
        #line 154 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextControl SaveButton;
        
        #line default
        #line hidden
        
        
        #line 159 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextControl RemoveButton;
        
        #line default
        #line hidden
        
        
        #line 171 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextControl DeleteButton;
        
        #line default
        #line hidden
        
        
        #line 183 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextToggleButton SetClubToggleButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// StackUserControl
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/views/stackusercontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.UserControl = ((MotionCatalyst.Present.UserControls.Views.StackUserControl)(target));
            return;
            case 2:
            this.EditMode = ((System.Windows.VisualStateGroup)(target));
            return;
            case 3:
            this.Enabled = ((System.Windows.VisualState)(target));
            return;
            case 4:
            this.Disabled = ((System.Windows.VisualState)(target));
            return;
            case 5:
            this.DropZoneRectangle = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 6:
            this.StackListBox = ((System.Windows.Controls.ListBox)(target));
            return;
            case 10:
            this.grid = ((System.Windows.Controls.Grid)(target));
            return;
            case 11:
            this.SwingExplorerButton = ((MelraLin.WpfFramework.Controls.ImageAndTextControl)(target));
            return;
            case 12:
            this.SelectAllToggleButton = ((MelraLin.WpfFramework.Controls.ImageAndTextToggleButton)(target));
            return;
            case 13:
            this.SaveButton = ((MelraLin.WpfFramework.Controls.ImageAndTextControl)(target));
            return;
            case 14:
            this.RemoveButton = ((MelraLin.WpfFramework.Controls.ImageAndTextControl)(target));
            return;
            case 15:
            this.DeleteButton = ((MelraLin.WpfFramework.Controls.ImageAndTextControl)(target));
            return;
            case 16:
            this.SetClubToggleButton = ((MelraLin.WpfFramework.Controls.ImageAndTextToggleButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 7:
            
            #line 75 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
            ((System.Windows.UIElement)(target)).QueryCursor += new System.Windows.Input.QueryCursorEventHandler(this.LayoutRootQueryCursor);
            
            #line default
            #line hidden
            break;
            case 8:
            
            #line 77 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
            ((System.Windows.UIElement)(target)).PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LayoutRootPreviewMouseLeftButtonDown);
            
            #line default
            #line hidden
            break;
            case 9:
            
            #line 95 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Views\StackUserControl.xaml"
            ((System.Windows.UIElement)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.PopupGridPreviewMouseDown);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
