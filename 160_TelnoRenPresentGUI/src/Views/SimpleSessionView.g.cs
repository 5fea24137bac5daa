#pragma warning disable 1591

namespace TelnoRen.Present.GUI.Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using TelnoRen.Present.GUI.UserControls;
    
    
    /// <summary>
    /// SimpleSessionView
    /// </summary>
    public partial class SimpleSessionView : System.Windows.Controls.UserControl, TelnoRen.Present.Interfaces.IExplicitLoadUnload, System.Windows.Markup.IComponentConnector {
        
        internal TelnoRen.Present.GUI.Views.SimpleSessionView UserControl;
        
        
        #line 19 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.Grid ControlLayoutGrid;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.Grid MainGrid;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.TabControl SimpleModeActionTab;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.TabItem SingleSwingTab;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal TelnoRen.Present.GUI.Views.SingleSwingView SingleSwingView;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal TelnoRen.Present.GUI.UserControls.VideoControlControl VideoControlControl;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal TelnoRen.Present.GUI.UserControls.SwingParametersToolBoxControl SwingParametersToolBoxControl;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal TelnoRen.Present.GUI.UserControls.ToolsGroupBoxControl ToolsGroupBoxControl;
        
        #line default
        #line hidden
        
        
        #line 71 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.Button EndSessionButton;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton ManualRecordToggleButton;
        
        #line default
        #line hidden
        
        
        #line 77 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton ARMToggleButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/TelnoRen.Present.GUI;component/views/simplesessionview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\SwingCatalyst.Present.GUI\Views\SimpleSessionView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.UserControl = ((TelnoRen.Present.GUI.Views.SimpleSessionView)(target));
            return;
            case 2:
            this.ControlLayoutGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.SimpleModeActionTab = ((System.Windows.Controls.TabControl)(target));
            return;
            case 5:
            this.SingleSwingTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 6:
            this.SingleSwingView = ((TelnoRen.Present.GUI.Views.SingleSwingView)(target));
            return;
            case 7:
            this.VideoControlControl = ((TelnoRen.Present.GUI.UserControls.VideoControlControl)(target));
            return;
            case 8:
            this.SwingParametersToolBoxControl = ((TelnoRen.Present.GUI.UserControls.SwingParametersToolBoxControl)(target));
            return;
            case 9:
            this.ToolsGroupBoxControl = ((TelnoRen.Present.GUI.UserControls.ToolsGroupBoxControl)(target));
            return;
            case 10:
            this.EndSessionButton = ((System.Windows.Controls.Button)(target));
            return;
            case 11:
            this.ManualRecordToggleButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 12:
            this.ARMToggleButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
