#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Users {
    
    
    /// <summary>
    /// ChangeStudentViewPortControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class ChangeStudentViewPortControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line default
        #line hidden
        
        
        #line 7 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChangeStudentViewPortControl.xaml"
        internal MelraLin.WpfFramework.Controls.ImageAndTextToggleButton SwitchStudentButton;
        
        #line default
        #line hidden
        
        
        #line 10 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChangeStudentViewPortControl.xaml"
        internal System.Windows.Controls.Button SwitchStudentOrGroupButtonA;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChangeStudentViewPortControl.xaml"
        internal System.Windows.Controls.Grid SearchGrid;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChangeStudentViewPortControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox StudentSwitchSearchTextBox;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChangeStudentViewPortControl.xaml"
        internal System.Windows.Controls.ListBox StudentsListBox;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// ChangeStudentViewPortControl
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/users/changestudentviewportcontrol.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChangeStudentViewPortControl.xaml"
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
            this.SwitchStudentButton = ((MelraLin.WpfFramework.Controls.ImageAndTextToggleButton)(target));
            return;
            case 2:
            this.SwitchStudentOrGroupButtonA = ((System.Windows.Controls.Button)(target));
            return;
            case 3:
            this.SearchGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.StudentSwitchSearchTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 5:
            this.StudentsListBox = ((System.Windows.Controls.ListBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
