/*
 * Declares a disposable slider with minimum, maximum and tick frequency values, a settable Value,
 * a separate settable ThumbDragValue, and commands for the start and stop of a thumb drag.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDragSliderVM
        : IDisposable
    {
        double Maximum { get; }

        double Minimum { get; }

        ICommand ThumbDragStopCommand { get; }

        ICommand ThumbDragStartCommand { get; }

        double ThumbDragValue { get; set; }

        double TickFrequency { get; }

        double Value { get; set; }
    }
}
