/*
 * Holds at most one view model, bound at construction if one is already the DataContext and
 * swapped whenever the DataContext changes. Separately, it switches between the "Glow" and
 * "NoGlow" visual states as IsDragging turns true or false. Bind refuses a second model while one
 * is held, and Unbind clears it; Dispose unbinds whatever is currently held.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Library;
using MotionCatalyst.Logging;
using UnitsNet;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Interaction logic for StudentMediaControl.xaml
/// </summary>
public sealed partial class StudentMediaControl : UserControl, IBindUserControl<IStudentMediaVM>
{
    private IStudentMediaVM? _vm = null;

    /// <summary>
    /// Every change is routed to the static IsDraggingChanged callback, which picks the visual
    /// state.
    /// </summary>
    public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof (bool), typeof (StudentMediaControl), new PropertyMetadata(IsDraggingChanged));

    public StudentMediaControl()
    {
        InitializeComponent();

        // DataContextChanged reports only later changes, so a model already present has to be
        // bound here.
        if (DataContext is IStudentMediaVM vm)
            Bind(vm);

        DataContextChanged += HandleDataContextChanged;
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is IStudentMediaVM oldVM)
            Unbind(oldVM);

        if (e.NewValue is IStudentMediaVM newVM)
            Bind(newVM);
    }

    public void Bind(IStudentMediaVM vm)
    {
        // Only one model may be held; calling Bind again without Unbind throws.
        if (_vm != null) throw new ArgumentException("_vm is not null");

        _vm = vm;
    }

    public void Unbind(IStudentMediaVM vm)
    {
        // Unbinding with nothing held succeeds; passing a different model (including null) while
        // one is held throws.
        if (_vm != null && _vm != vm) throw new ArgumentException("vm argument is not same as already bound vm");

        _vm = null;
    }

    private static void IsDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback is shared by all instances, so it must recover the control from d.
        if (d is not StudentMediaControl datePickerWithMonthEntry)
            return;

        if ((bool) e.NewValue)
            VisualStateManager.GoToState(datePickerWithMonthEntry, "Glow", true);
        else
            VisualStateManager.GoToState(datePickerWithMonthEntry, "NoGlow", true);
    }
    /// <summary>
    /// Passing the held model itself means the mismatch check in Unbind cannot trip.
    /// </summary>
    public void Dispose()
    {
        ((IBindUserControl<IStudentMediaVM>)this).Unbind(_vm);
    }
}
