#pragma warning disable 1591

namespace TelnoRen.Present.GUI {
    
    
    /// <summary>
    /// DataBoxLargeSizedRotationalForceControl
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class DataBoxLargeSizedRotationalForceControl : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        internal DataBoxLargeSizedRotationalForceControl UserControl;
        
        internal global::System.Windows.Controls.Grid LayoutRoot;
        
        internal global::System.Windows.Controls.Grid GraphCanvas;
        
        internal global::TelnoRen.Present.GUI.UserControls.DataboxInfoLabel ForceFactorInfoLabel;
        
        internal global::TelnoRen.Present.GUI.UserControls.DataboxInfoLabel MaxForceLabel;
        
        internal global::TelnoRen.Present.GUI.UserControls.DataboxInfoLabel MaxForceTimingLabel;
        
        private bool _contentLoaded;
        
        public DataBoxLargeSizedRotationalForceControl() {
            InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/TelnoRen.Present.GUI;component/usercontrols/databoxes/rotational/databo" +
                    "xlargesizedrotationalforcecontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\UserControls\databoxes\rotational\DataBoxLargeSizedRotationalForceControl.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 4 "..\..\..\UserControls\databoxes\rotational\DataBoxLargeSizedRotationalForceControl.xaml"
            this.UserControl = ((TelnoRen.Present.GUI.DataBoxLargeSizedRotationalForceControl)(target));
            
            #line default
            #line hidden
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.GraphCanvas = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.ForceFactorInfoLabel = ((TelnoRen.Present.GUI.UserControls.DataboxInfoLabel)(target));
            return;
            case 5:
            this.MaxForceLabel = ((TelnoRen.Present.GUI.UserControls.DataboxInfoLabel)(target));
            return;
            case 6:
            this.MaxForceTimingLabel = ((TelnoRen.Present.GUI.UserControls.DataboxInfoLabel)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
