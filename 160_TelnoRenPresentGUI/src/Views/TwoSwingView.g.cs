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
    /// TwoSwingView
    /// </summary>
    public partial class TwoSwingView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 17 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.Views.TwoSwingView TwoSwingUserControl;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.MultiVideoWindowControl VideoA;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.MultiVideoWindowControl VideoB;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.ViewportControl ViewportControlA;
        
        #line default
        #line hidden
        
        
        #line 61 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.ViewportControl ViewportControlB;
        
        #line default
        #line hidden
        
        
        #line 71 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal System.Windows.Controls.Primitives.UniformGrid DataBoxesA;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.DataBoxControl Databox1;
        
        #line default
        #line hidden
        
        
        #line 77 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.DataBoxControl Databox2;
        
        #line default
        #line hidden
        
        
        #line 81 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal System.Windows.Controls.Primitives.UniformGrid DataBoxesB;
        
        #line default
        #line hidden
        
        
        #line 84 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.DataBoxControl Databox3;
        
        #line default
        #line hidden
        
        
        #line 87 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
        internal TelnoRen.Present.GUI.UserControls.DataBoxControl Databox4;
        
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
            System.Uri resourceLocater = new System.Uri("/TelnoRen.Present.GUI;component/views/twoswingview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\SwingCatalyst.Present.GUI\Views\TwoSwingView.xaml"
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
            this.TwoSwingUserControl = ((TelnoRen.Present.GUI.Views.TwoSwingView)(target));
            return;
            case 2:
            this.VideoA = ((TelnoRen.Present.GUI.UserControls.MultiVideoWindowControl)(target));
            return;
            case 3:
            this.VideoB = ((TelnoRen.Present.GUI.UserControls.MultiVideoWindowControl)(target));
            return;
            case 4:
            this.ViewportControlA = ((TelnoRen.Present.GUI.UserControls.ViewportControl)(target));
            return;
            case 5:
            this.ViewportControlB = ((TelnoRen.Present.GUI.UserControls.ViewportControl)(target));
            return;
            case 6:
            this.DataBoxesA = ((System.Windows.Controls.Primitives.UniformGrid)(target));
            return;
            case 7:
            this.Databox1 = ((TelnoRen.Present.GUI.UserControls.DataBoxControl)(target));
            return;
            case 8:
            this.Databox2 = ((TelnoRen.Present.GUI.UserControls.DataBoxControl)(target));
            return;
            case 9:
            this.DataBoxesB = ((System.Windows.Controls.Primitives.UniformGrid)(target));
            return;
            case 10:
            this.Databox3 = ((TelnoRen.Present.GUI.UserControls.DataBoxControl)(target));
            return;
            case 11:
            this.Databox4 = ((TelnoRen.Present.GUI.UserControls.DataBoxControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
