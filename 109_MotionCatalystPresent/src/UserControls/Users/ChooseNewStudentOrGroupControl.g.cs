#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Users {
    
    
    /// <summary>
    /// ChooseNewStudentOrGroupControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class ChooseNewStudentOrGroupControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line default
        #line hidden
        
        
        #line 7 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChooseNewStudentOrGroupControl.xaml"
        internal System.Windows.Controls.Grid ChooseNewStudentOrGroupGrid;
        
        #line default
        #line hidden
        
        
        #line 12 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChooseNewStudentOrGroupControl.xaml"
        internal System.Windows.Controls.Button CreateNewStudentButton;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChooseNewStudentOrGroupControl.xaml"
        internal System.Windows.Controls.Button CreateNewGroupButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// ChooseNewStudentOrGroupControl
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/users/choosenewstudentorgroupcontrol.x" +
                    "aml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\ChooseNewStudentOrGroupControl.xaml"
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
            this.ChooseNewStudentOrGroupGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.CreateNewStudentButton = ((System.Windows.Controls.Button)(target));
            return;
            case 3:
            this.CreateNewGroupButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
