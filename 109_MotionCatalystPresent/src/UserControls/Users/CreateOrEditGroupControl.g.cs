#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Users {
    
    
    /// <summary>
    /// CreateOrEditGroupControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class CreateOrEditGroupControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line default
        #line hidden
        
        
        #line 7 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal System.Windows.Controls.Grid CreateOrEditGroupGrid;
        
        #line default
        #line hidden
        
        
        #line 12 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox GroupNameTextBox;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal System.Windows.Controls.Border SelectedGroupMembersBorder;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal System.Windows.Controls.ListBox listSelectedStudents;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal System.Windows.Controls.Border AvailableUsersBorder;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox SearchUserTextBox;
        
        #line default
        #line hidden
        
        
        #line 70 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal System.Windows.Controls.ListBox listAvailableStudents;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
        internal System.Windows.Controls.Button SaveButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// CreateOrEditGroupControl
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/users/createoreditgroupcontrol.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditGroupControl.xaml"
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
            this.CreateOrEditGroupGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.GroupNameTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 3:
            this.SelectedGroupMembersBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 4:
            this.listSelectedStudents = ((System.Windows.Controls.ListBox)(target));
            return;
            case 5:
            this.AvailableUsersBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.SearchUserTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 7:
            this.listAvailableStudents = ((System.Windows.Controls.ListBox)(target));
            return;
            case 8:
            this.SaveButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
