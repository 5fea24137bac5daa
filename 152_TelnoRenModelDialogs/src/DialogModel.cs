/*
 * Keeps one shared dialog model that, outside a designer, listens for takes opening and closing in
 * the workspace and hands each opened take to a lazily created tool window. On close it clears the
 * window's take and hides it. In a designer the instance is built without subscribing, so the tool
 * stays null.
 */
using System.ComponentModel;
using System.Windows;
using TelnoRen.Model.Interfaces;
using TelnoRen.DALRETIX.Tool;
using TelnoRen.DALRETIX.Tool.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Model.Dialogs
{
    public class DialogModel
    {
        private static DialogModel _instance;
        public ITakeInfoWindow DALRETIXTool { get; private set; }

        public DialogModel() : this(true)
        {

        }
        /// <summary>
        /// Passing true builds an inert object with no tool and no subscriptions, while false
        /// records itself as the shared instance and subscribes to workspace events.
        /// </summary>
        private DialogModel(bool dummy)
        {
            if (dummy)
            {
                DALRETIXTool = null;
                return;
            }
            _instance = this;
            _instance.Init();
        }

        public static DialogModel Instance
        {
            get 
            {
                if (_instance == null)
                {
                    if (InDesignMode)
                    {
                        _instance = new DialogModel(true);
                    }
                    else
                    {
                        _instance = new DialogModel(false);
                    }
                }
                return _instance;
            }
        }

        private static bool InDesignMode
        {
            get
            {
                // Reads the default of WPF's design-mode property metadata, which is true inside a
                // visual designer.
                return (bool) DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }

        private void Init()
        {
            StateModel.Instance.Workspace.TakeOpened += new TakeLoadDelegate(Workspace_TakeOpened);
            StateModel.Instance.Workspace.TakeClosed += new TakeLoadDelegate(Workspace_TakeClosed);
        }

        private void Workspace_TakeClosed(ViewPort _viewPort, ITake take)
        {
            // The tool is null when the setting was off at every open, so there is nothing to
            // reset.
            if (DALRETIXTool != null)
            {
                DALRETIXTool.Take = null;
                DALRETIXTool.Visibility = Visibility.Hidden;
            }
        }

        private void Workspace_TakeOpened(ViewPort _viewPort, ITake take)
        {
            bool enabled = SettingsModel.Instance.General.EnableDALRETIXTool;
            // The window is created hidden and only once, and opening a take never shows it.
            if (enabled && DALRETIXTool == null)
            {
                DALRETIXTool = new ToolWindow();
                DALRETIXTool.Visibility = Visibility.Hidden;
            }
            // Once created, the window keeps receiving takes even if the setting is later turned
            // off.
            if (DALRETIXTool != null)
            {
                DALRETIXTool.Take = take;
            }
        }
    }
}
