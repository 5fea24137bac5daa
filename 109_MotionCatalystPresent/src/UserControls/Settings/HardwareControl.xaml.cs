/*
 * Keeps at most one IHardwareSettingsVM in _vm, following the control's DataContext through Bind
 * and Unbind so the held view model always matches the current DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Interaction logic for HardwareControl.xaml
/// </summary>
public sealed partial class HardwareControl : UserControl, IBindUserControl<IHardwareSettingsVM>
{
    /// <summary>
    /// The bound view model, or null when none is bound.
    /// </summary>
    IHardwareSettingsVM _vm;
    public HardwareControl()
    {
        InitializeComponent();

        this.DataContextChanged += HandleDataContextChanged;

        // A DataContext already present at construction raises no change event, so it is bound
        // here.
        var vm = this.DataContext as IHardwareSettingsVM;
        if (vm is not null)
        {
            Bind(vm);
        }
    }

    void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The old view model is unbound first because Bind throws while _vm is still set.
        var oldVm = e.OldValue as IHardwareSettingsVM;
        if (oldVm is not null)
        {
            Unbind(oldVm);
        }

        var vm = e.NewValue as IHardwareSettingsVM;
        if (vm is not null)
        {
            Bind(vm);
        }
    }


    public void Bind(IHardwareSettingsVM newValue)
    {
        if (_vm is not null)
        {
            // Callers must Unbind before binding another view model.
            throw new ArgumentException($"{nameof(_vm)} is not null");
        }

        _vm = newValue;
    }

    public void Unbind(IHardwareSettingsVM oldValue)
    {
        var vm = oldValue;
        // This throws only when a different view model is bound; passing the bound one, or
        // anything while none is bound, clears _vm.
        if (_vm is not null && _vm != vm)
        {
            throw new ArgumentException($"{nameof(vm)} argument is not same as already bound vm");
        }

        _vm = null;
    }
}
