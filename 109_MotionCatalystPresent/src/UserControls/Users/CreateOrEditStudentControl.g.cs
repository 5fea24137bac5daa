#pragma warning disable 1591

namespace MotionCatalyst.Present.UserControls.Users {
    
    
    /// <summary>
    /// CreateOrEditStudentControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
    public sealed partial class CreateOrEditStudentControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line default
        #line hidden
        
        
        #line 8 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal System.Windows.Controls.Grid CreateOrEditGroupGrid;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox FirstNameTextBox;
        
        #line default
        #line hidden
        
        
        #line 17 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox LastNameTextBox;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal System.Windows.Controls.StackPanel StudentGender;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox EmailTextBox;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox PhoneTextBox;
        
        #line default
        #line hidden
        
        
        #line 95 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox AddressTextBox;
        
        #line default
        #line hidden
        
        
        #line 99 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox Address2TextBox;
        
        #line default
        #line hidden
        
        
        #line 103 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox Address3TextBox;
        
        #line default
        #line hidden
        
        
        #line 128 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomTextBox SportSearchTextBox;
        
        #line default
        #line hidden
        
        
        #line 143 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal System.Windows.Controls.Label HandicapLabel;
        
        #line default
        #line hidden
        
        
        #line 149 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal System.Windows.Controls.CheckBox HandednessCheckbox;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomNumberInput FootLengthTextBox;
        
        #line default
        #line hidden
        
        
        #line 154 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal MelraLin.WpfFramework.Controls.CustomNumberInput CenterOfMassZTextBox;
        
        #line default
        #line hidden
        
        
        #line 172 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal System.Windows.Controls.ListBox listViewSports;
        
        #line default
        #line hidden
        
        
        #line 176 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
        internal System.Windows.Controls.Button SaveButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// CreateOrEditStudentControl
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.15.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MotionCatalyst.Present;component/usercontrols/users/createoreditstudentcontrol.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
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
            this.FirstNameTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 3:
            this.LastNameTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 4:
            
            #line 23 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
            ((MelraLin.WpfFramework.Controls.CustomTextBox)(target)).PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidation);
            
            #line default
            #line hidden
            
            #line 23 "..\..\..\..\src\motioncatalyst\Present\MotionCatalyst.Present\UserControls\Users\CreateOrEditStudentControl.xaml"
            ((MelraLin.WpfFramework.Controls.CustomTextBox)(target)).TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextChangeValidation);
            
            #line default
            #line hidden
            return;
            case 5:
            this.StudentGender = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 6:
            this.EmailTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 7:
            this.PhoneTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 8:
            this.AddressTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 9:
            this.Address2TextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 10:
            this.Address3TextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 11:
            this.SportSearchTextBox = ((MelraLin.WpfFramework.Controls.CustomTextBox)(target));
            return;
            case 12:
            this.HandicapLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 13:
            this.HandednessCheckbox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 14:
            this.FootLengthTextBox = ((MelraLin.WpfFramework.Controls.CustomNumberInput)(target));
            return;
            case 15:
            this.CenterOfMassZTextBox = ((MelraLin.WpfFramework.Controls.CustomNumberInput)(target));
            return;
            case 16:
            this.listViewSports = ((System.Windows.Controls.ListBox)(target));
            return;
            case 17:
            this.SaveButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
