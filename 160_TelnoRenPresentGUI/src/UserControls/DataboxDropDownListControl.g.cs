#pragma warning disable 1591

namespace TelnoRen.Present.GUI.UserControls {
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
    
    
    /// <summary>
    /// DataboxDropDownListControl
    /// </summary>
    public partial class DataboxDropDownListControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 12 "..\..\..\..\SwingCatalyst.Present.GUI\UserControls\DataboxDropDownListControl.xaml"
        internal TelnoRen.Present.GUI.UserControls.DataboxDropDownListControl UserControl;
        
        #line default
        #line hidden
        
        
        #line 14 "..\..\..\..\SwingCatalyst.Present.GUI\UserControls\DataboxDropDownListControl.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\..\SwingCatalyst.Present.GUI\UserControls\DataboxDropDownListControl.xaml"
        internal System.Windows.Controls.Button DataboxDropDownList;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\..\SwingCatalyst.Present.GUI\UserControls\DataboxDropDownListControl.xaml"
        internal System.Windows.Controls.ListBox DataBoxListView;
        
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
            System.Uri resourceLocater = new System.Uri("/TelnoRen.Present.GUI;component/usercontrols/databoxdropdownlistcontrol." +
                    "xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\SwingCatalyst.Present.GUI\UserControls\DataboxDropDownListControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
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
            this.UserControl = ((TelnoRen.Present.GUI.UserControls.DataboxDropDownListControl)(target));
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.DataboxDropDownList = ((System.Windows.Controls.Button)(target));
            return;
            case 4:
            this.DataBoxListView = ((System.Windows.Controls.ListBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
