/*
 * Gives a Border a UI Automation identity of its own. It swaps in a peer that reports the Group
 * control type and a fixed class name, so automation clients see the border as a grouping element.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Controls
{
    public class AutomationBorder : Border
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AutomationBorderPeer(this);
        }

        /// <summary>
        /// The peer is created fresh by OnCreateAutomationPeer and changes only these two answers;
        /// everything else comes from FrameworkElementAutomationPeer.
        /// </summary>
        private sealed class AutomationBorderPeer : FrameworkElementAutomationPeer
        {
            public AutomationBorderPeer(AutomationBorder owner)
                : base(owner)
            { }

            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Group;
            }

            protected override string GetClassNameCore()
            {
                return "AutomationBorder";
            }
        }
    }
}
