/*
 * Holds one IKeyMetricsMissingVM reference through a Bind/Unbind pair, and the pair must
 * alternate. Binding twice without an Unbind throws, and unbinding a different view model throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes;

namespace MotionCatalyst.Present.UserControls.DataBoxes.KeyMetrics;

public sealed partial class KeyMetricsMissingControl : UserControl, IBindUserControl<IKeyMetricsMissingVM>
{
    private IKeyMetricsMissingVM? _viewModel;

    public KeyMetricsMissingControl()
    {
        InitializeComponent();
    }

    public void Bind(IKeyMetricsMissingVM viewModel)
    {
        // Callers that rebind must call Unbind first, or this throws.
        if (_viewModel != null)
        {
            throw new ArgumentException("_viewModel is not null");
        }
        _viewModel = viewModel;
    }

    /// <summary>
    /// Throws when a different view model is passed. Otherwise the stored reference is cleared.
    /// </summary>
    public void Unbind(IKeyMetricsMissingVM viewModel)
    {
        // When nothing is bound, any argument is accepted and the call just leaves the field null.
        if (_viewModel != null && _viewModel != viewModel)
        {
            throw new ArgumentException("viewModel argument is not same as already bound _viewModel");
        }
        _viewModel = null;
    }
}
