/*
 * Two automation peers, one for any FrameworkElement and one for UserControl, keep their base
 * peer's behaviour except that GetChildrenCore returns null. UI Automation clients then see the
 * element itself but nothing beneath it. A control uses one by returning it from its
 * OnCreateAutomationPeer override.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Automation;

/// <summary>
/// Automation peer that reports no children for the target element.
/// </summary>
public sealed class FrameworkElementDisableAutomationPeer : FrameworkElementAutomationPeer
{
    public FrameworkElementDisableAutomationPeer(FrameworkElement frameworkElement)
        : base(frameworkElement)
    {
    }

    protected override List<AutomationPeer> GetChildrenCore()
    {
        return null;
    }
}

public sealed class UserControlDisableAutomationPeer : UserControlAutomationPeer
{
    public UserControlDisableAutomationPeer(UserControl userControl) :
        base(userControl)
    {        
    }

    protected override List<AutomationPeer> GetChildrenCore()
    {
        return null;
    }
}
