/*
 * Catches key presses in every window through a class-wide PreviewKeyDown handler and publishes
 * those taken as hot keys through the KeyDown observable property. Focus changes from the events
 * provider decide whether unmodified keys are forwarded. Keys from text editors, password boxes
 * and web browsers are never published. Ctrl+Alt+P also saves a high-resolution PNG of the active
 * window to the documents folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelraLin.Utils.Rx;
using JetBrains.Annotations;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.WPF;

// ReSharper disable InconsistentlySynchronizedField

#nullable enable

namespace TelnoRen.Model.State
{
    public sealed class HotKeyModel : IDisposable
    {
        /// <summary>
        /// Starts false, so until the first focus change only keys pressed with a modifier are
        /// forwarded.
        /// </summary>
        private bool _forwardHotKey;
        /// <summary>
        /// Screenshot counter that starts at zero for each instance, so numbering restarts and
        /// File.Create overwrites an earlier file with the same name.
        /// </summary>
        private int _i;
        private readonly CompositeDisposable _eventHandlers = new();
        private bool _isDisposed;

        private readonly ObservableProperty<KeyEventArgs?> _keyDown = new ObservableProperty<KeyEventArgs?>(null);

        public HotKeyModel(IUserInteractionEventsProvider eventProvider)
        {
            if (eventProvider == null)
            {
                throw new ArgumentNullException(nameof(eventProvider));
            }
            _eventHandlers.Add(Observable.FromEvent
            <UserInteractionEventsProvider.KeyboardFocusChangedEventArgs>(
                h => eventProvider.KeyboardFocusChanged += h,
                h => eventProvider.KeyboardFocusChanged -= h)
                .Subscribe(HandleKeyboardFocusChanged));

            EventManager.RegisterClassHandler(
                typeof(Window),
                UIElement.PreviewKeyDownEvent,
                new KeyEventHandler(HandleKeyDown));
        }

        public IObservableProperty<KeyEventArgs?> KeyDown => _keyDown;

        public void Dispose()
        {
            if (_isDisposed) { return; }

            try
            {
                _eventHandlers.Dispose();
                _keyDown.Dispose();
            }
            finally
            {
                // Set in finally so a second Dispose is a no-op even if the first one threw.
                _isDisposed = true;
            }
        }

        private void CreateHighResolutionScreenShot()
        {
            /*
             * The snippet below makes an attempt to render the entire window to an image, even if it is outside the viewport.
             */
            try
            {
                // SingleOrDefault throws if more than one window reports itself active; the catch
                // below logs that like any other failure.
                var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                if (window == null)
                {
                    MotionCatalyst.Logging.Log.Model.Warn("Unable to take screenshot, no active window was found");
                    return;
                }

                // 3.125 times 96 gives 300 DPI; a window 800 units wide becomes (int)(3.125 * 801)
                // = 2503 pixels.
                const double scaleFactor = 3.125;

                var renderTargetBitmap = new RenderTargetBitmap(
                    (int)(scaleFactor * (window.ActualWidth + 1)),
                    (int)(scaleFactor * (window.ActualHeight + 1)),
                    scaleFactor * 96,
                    scaleFactor * 96,
                    System.Windows.Media.PixelFormats.Default);

                renderTargetBitmap.Render(window);

                var bitmapEncoder = new PngBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                var mydocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                using var stream = File.Create($@"{mydocuments}\SC_screenshot_{_i++}.png");
                bitmapEncoder.Save(stream);
            }
            catch (Exception ex)
            {
                Log.Present.Debug($"Failed to take screenshot: {ex.Message}");
            }
        }

        private void HandleKeyboardFocusChanged(UserInteractionEventsProvider.KeyboardFocusChangedEventArgs args)
        {
            var element = args.NewFocusElement.Element;
            // Focus in a text box or list item turns off forwarding of unmodified keys, so typing
            // and list navigation are not published as hot keys.
            _forwardHotKey = element is not TextBoxBase and not ListBoxItem;
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            var modifiers = Keyboard.Modifiers;

            // With focus on a list item, Ctrl+S still passes this check while a plain S is
            // dropped.
            if (!_forwardHotKey && modifiers == ModifierKeys.None) { return; }
            if (((RoutedEventArgs)e).OriginalSource is TextBoxBase or PasswordBox or WebBrowser) { return; }

            // Published before the screenshot check, so Ctrl+Alt+P also reaches KeyDown
            // subscribers.
            _keyDown.Value = e;
            if (e.Key == Key.P && modifiers == (ModifierKeys.Control | ModifierKeys.Alt))
            {
                CreateHighResolutionScreenShot();
            }
        }
    }
}
