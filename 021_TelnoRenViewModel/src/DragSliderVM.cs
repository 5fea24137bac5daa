/*
 * Holds a slider's state for a view. Range, tick spacing and value are notifying properties, while
 * drag activity and thumb positions go into two protected subjects that subclasses can observe.
 * The drag start and stop commands only toggle IsDragging, which feeds the replay subject, so a
 * late subscriber still gets the latest drag state. Dispose tears down the commands and the
 * subjects together.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{
    public class DragSliderVM : ReactiveObject, IDragSliderVM
    {
        #region Protected Fields

        /// <summary>
        /// Replays only the latest value, so a subscriber that arrives after a drag started still
        /// learns that a drag is in progress.
        /// </summary>
        protected readonly ReplaySubject<bool> _isDragging = new ReplaySubject<bool>(1);

        protected readonly Subject<double> _thumbDragValue = new Subject<double>();

        #endregion

        #region Private Fields

        private readonly ReactiveCommand<Unit, Unit> _thumbDragStartCommand;

        private readonly ReactiveCommand<Unit, Unit> _thumbDragStopCommand;

        private double _maximum;

        private double _minimum;

        private double _tickFrequency;

        private double _value;

        #endregion

        #region Constructors

        public DragSliderVM()
        {
            // Seeds the replay subject with false so the first subscriber gets a state before
            // either command runs.
            IsDragging = false;

            _thumbDragStartCommand = ReactiveCommand.Create<Unit>(_ =>
            {
                IsDragging = true;
            });

            _thumbDragStopCommand = ReactiveCommand.Create<Unit>(_ =>
            {
                IsDragging = false;
            });
        }

        #endregion

        #region Public Properties

        public bool IsDragging
        {
            set
            {
                // The lock serializes concurrent setters. The disposed check matters because
                // OnNext on a disposed subject throws ObjectDisposedException.
                lock (_isDragging)
                {
                    if (_isDragging.IsDisposed)
                    {
                        return;
                    }

                    _isDragging.OnNext(value);
                }
            }
        }

        public double Minimum
        {
            get { return _minimum; }
            set { this.RaiseAndSetIfChanged(ref _minimum, value); }
        }


        public double Maximum
        {
            get { return _maximum; }
            set { this.RaiseAndSetIfChanged(ref _maximum, value); }
        }

        public ICommand ThumbDragStartCommand { get { return _thumbDragStartCommand; } }

        public ICommand ThumbDragStopCommand { get { return _thumbDragStopCommand; } }

        public double TickFrequency
        {
            get { return _tickFrequency; }
            set { this.RaiseAndSetIfChanged(ref _tickFrequency, value); }
        }

        public double Value
        {
            get { return _value; }
            // Unlike the other properties, this raises PropertyChanged on every set, even when the
            // value is unchanged.
            set
            {
                _value = value;
                this.RaisePropertyChanged(nameof(Value));
            }
        }

        public double ThumbDragValue
        {
            get { return Value; }
            // Setting only publishes to the subject and leaves Value untouched, so the getter
            // keeps returning Value until something else assigns it.
            set
            {
                lock (_thumbDragValue)
                {
                    if (_thumbDragValue.IsDisposed)
                    {
                        return;
                    }

                    _thumbDragValue.OnNext(value);
                }
            }
        }

        #endregion

        #region Public Methods

        #region IDisposable

        private bool _isDisposed;

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The finally marks the instance disposed even if one Dispose call throws, so a repeat
            // call returns early instead of retrying.
            try
            {
                _thumbDragStartCommand?.Dispose();

                _thumbDragStopCommand?.Dispose();

                _isDragging?.Dispose();

                _thumbDragValue?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion

        #endregion
    }
}
