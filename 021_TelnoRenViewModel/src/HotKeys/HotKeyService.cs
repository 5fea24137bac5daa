/*
 * Collects keyboard input from all windows into one observable for hot key handling, and takes a
 * high-resolution screenshot of the active window on Ctrl+Alt+P. A focus-change subscription
 * decides whether plain keys are forwarded. A class-level PreviewKeyDown handler on Window filters
 * each key press before publishing it through KeyDown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.InteractionEvents;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using KeyboardFocusChangedEventArgs = MelraLin.WpfFramework.InteractionEvents.KeyboardFocusChangedEventArgs;

namespace TelnoRen.ViewModel.HotKeys
{
    /// <summary>
    /// Provides central keyboard hot key support...
    /// </summary>
    public sealed class HotKeyService : IDisposable
    {
        private readonly DisposableGroup _eventHandlers = new DisposableGroup();
        private readonly ObservableProperty<KeyEventArgs> _keyDown = new ObservableProperty<KeyEventArgs>(null);

        /// <summary>
        /// Starts false, so until the first focus change only keys pressed with a modifier are
        /// forwarded.
        /// </summary>
        private bool _forwardHotKey;
        /// <summary>
        /// Screenshot counter for this instance; it starts at zero, so a new instance reuses
        /// earlier file names and File.Create overwrites them.
        /// </summary>
        private int _i;
        private bool _isDisposed;

        public HotKeyService(IUserInteractionEventsProvider eventProvider)
        {
            ArgumentNullException.ThrowIfNull(eventProvider);
            _eventHandlers.Add(Observable.FromEvent<KeyboardFocusChangedEventArgs>(
                    h => eventProvider.KeyboardFocusChanged += h,
                    h => eventProvider.KeyboardFocusChanged -= h)
                .Subscribe(HandleKeyboardFocusChanged));
            // Class handlers apply to every Window instance and are not part of _eventHandlers.
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(HandleKeyDown));
        }

        public IObservableProperty<KeyEventArgs> KeyDown => _keyDown;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _eventHandlers.Dispose();
                _keyDown.Dispose();
            }
            finally
            {
                // Set in finally, so a dispose that throws is not retried.
                _isDisposed = true;
            }
        }

        private void CreateHighResolutionScreenShot()
        {
            try
            {
                // SingleOrDefault throws when more than one window is active; the catch below logs
                // it.
                Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                if (window == null)
                {
                    Log.Model.Warn("Unable to take screenshot, no active window was found");
                    return;
                }
                // 3.125 × 96 gives 300 DPI; for an 800-wide window the bitmap is (int)(3.125 ×
                // 801) = 2503 pixels wide.
                double scale = 3.125;

                var rtb = new RenderTargetBitmap(
                    (int) ((scale * (window.ActualWidth + 1))), // width 
                    (int) ((scale * (window.ActualHeight + 1))), //height 
                    scale * 96, //dpi x
                    scale * 96, //dpi y 
                    PixelFormats.Default
                    );

                rtb.Render(window);

                var crop = new PngBitmapEncoder();
                crop.Frames.Add(BitmapFrame.Create(rtb));
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + $"\\SC_screenshot_{_i++}.png";

                using Stream fs = File.Create(fileName);
                crop.Save(fs);
            }
            catch(Exception ex)
            {
                Log.Present.Debug("Failed to take screenshot: " + ex.Message);
            }
        }

        private void HandleKeyboardFocusChanged(KeyboardFocusChangedEventArgs args)
        {
            IInputElement newFocus = args.NewFocusElement.Element;
            // Plain keys stop being forwarded while a text box or list box item has focus.
            _forwardHotKey =
                !(newFocus is TextBoxBase) &&
                !(newFocus is ListBoxItem);
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            ModifierKeys modifierKeys = Keyboard.Modifiers;
            // Keys with any modifier pass this check even inside text boxes and list items.
            if (_forwardHotKey == false && modifierKeys == ModifierKeys.None)
            {
                return;
            }

            // Key presses originating in text, password or browser controls are dropped regardless
            // of modifiers.
            if (e.OriginalSource is TextBoxBase
                || e.OriginalSource is PasswordBox
                || e.OriginalSource is WebBrowser)
            {
                return;
            }

            _keyDown.Value = e;

            // Requires exactly Ctrl and Alt, so adding Shift does not match; the key has already
            // been published before this check.
            if (e.Key == Key.P
                && modifierKeys == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                CreateHighResolutionScreenShot();
            }
        }
    }
}
