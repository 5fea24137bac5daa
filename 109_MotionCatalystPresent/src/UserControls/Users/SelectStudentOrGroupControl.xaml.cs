/*
 * Code-behind that only calls InitializeComponent; the UserControl's content, bindings and any
 * behavior are defined in its XAML markup.
 */
namespace MotionCatalyst.Present.UserControls.Users;

using System.Windows;
using System.Windows.Controls;

using MelraLin.DomainModel.Collect;
using MelraLin.WpfFramework.Managers;

using Ookii.Dialogs.Wpf;

using DynamicData;

/// <summary>
/// Interaction logic for SelectStudentOrGroupControl.xaml
/// </summary>
public sealed partial class SelectStudentOrGroupControl : UserControl
{
    public SelectStudentOrGroupControl()
    {
        this.InitializeComponent();
    }
}
