using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.GUI.CustomControls;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.Views.Wizards.ExportVideo;
using TelnoRen.Present.Views.Wizards.ImportDV;
using TelnoRen.ViewModel.Generic;
using TelnoRen.ViewModel.Library;
using TelnoRen.ViewModel.General;
using Environment = TelnoRen.Model.System.ProgramEnvironment;
using TelnoRen.Video;
using ProgramEnvironment = TelnoRen.Model.System.ProgramEnvironment;

namespace TelnoRen.Present.GUI.Dialogs
{
	/// <summary>
	/// Interaction logic for SwingLibrary2.xaml
	/// </summary>
	public partial class SwingLibrary2 : BaseMessageDialog
	{
		private DragAdorner _adorner;
		private bool _dragHasLeftScope;
		private FrameworkElement _dragScope;
		private bool _isDragging;
		private AdornerLayer _layer;
		private LibraryVM _libraryVM;
		private Point _startPoint;
		private VideoPlaybackService _videoPreview;
		private ViewPort _viewPort;

		public SwingLibrary2()
		{
			InitializeComponent();
			Loaded += SwingLibrary2Loaded;
			Closing += SwingLibrary2Closing;
			DataContextChanged += SwingLibrary2DataContextChanged;
			LibraryMenuControl.Bind(this);
		}

		LibraryVM LibraryVM
		{
			get { return _libraryVM; }
			set { _libraryVM = value; }
		}

		public ViewPort ViewPort
		{
			private get
			{
				return _viewPort;
			}
			set
			{
				_viewPort = value;
				if (_libraryVM != null)
				{
					_libraryVM.ViewPort = value;
				}
			}
		}

		void SwingLibrary2Closing(object sender, CancelEventArgs e)
		{
			ExplorerPreviewControl.TakeMediaElement.Stop();
			// Closing stops playback first, then releases the preview service; the field is passed
			// by ref so it ends up cleared.
			DisposeUtils.Dispose(ref _videoPreview);
			if (_libraryVM != null)
			{
				_libraryVM.CloseLibrary -= VMCloseLibrary;
				_libraryVM.ScrollIntoView -= LibraryVM_ScrollIntoView;
				_libraryVM.SelectedTakeChanged -= LibraryVMSelectedTakeChanged;
				_libraryVM.UpdatingLibrary -= LibraryVMUpdatingLibrary;
			}
		}

		void SwingLibrary2DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The direct cast throws if the new context is not a LibraryVM, and a null context
			// fails on the next line.
			LibraryVM = ((LibraryVM) e.NewValue);
			LibraryVM.Visible = true;
		}

		void LibraryVM_ScrollIntoView(StudentVM obj)
		{
			// Deferred through the dispatcher so the list has a chance to update its items before
			// scrolling; the argument is ignored in favour of the current SelectedStudent.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate { StudentListBox.ScrollIntoView(LibraryVM.SelectedStudent); }));
		}

		private void SwingLibrary2Loaded(object sender, RoutedEventArgs e)
		{
			LibraryVM = DataContext as LibraryVM;
			// Handlers are attached in Loaded, not the constructor, so a second Loaded would
			// attach every subscription again.
			ExplorerPreviewControl.TakeMediaElement.MediaEnded += TakeMediaElement_MediaEnded;

			TwoSwingLeftGrid.AllowDrop = true;
			TwoSwingRightGrid.AllowDrop = true;
			SingleSwingGrid.AllowDrop = true;

			SingleSwingGrid.Drop += SingleSwingDrop;
			TwoSwingLeftGrid.Drop += TwoSwingLeftDrop;
			TwoSwingRightGrid.Drop += TwoSwingRightDrop;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			if (_libraryVM != null)
			{
				_libraryVM.CloseLibrary += VMCloseLibrary;
				_libraryVM.Visible = true;
				_libraryVM.ScrollIntoView += LibraryVM_ScrollIntoView;
				_libraryVM.SelectedTakeChanged += LibraryVMSelectedTakeChanged;
				_libraryVM.UpdatingLibrary += LibraryVMUpdatingLibrary;
				_libraryVM.ViewPort = ViewPort;
				// Pushes the take that was already selected before the window opened, so the
				// preview shows it without waiting for a change.
				LibraryVMSelectedTakeChanged(_libraryVM.SelectedTake);
			}
		}

		/// <summary>
		/// True means the library is being updated and the preview pauses; false resumes playback.
		/// </summary>
		void LibraryVMUpdatingLibrary(bool obj)
		{
			if (obj)
			{
				ExplorerPreviewControl.TakeMediaElement.Pause();
			}
			else
			{
				ExplorerPreviewControl.TakeMediaElement.Play();
			}
		}

		void LibraryVMSelectedTakeChanged(TakeVM selectedTake)
		{
			// Queued on the dispatcher so the MediaElement is touched on the UI thread whatever
			// thread raised the change.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate {  
				// An empty MediaUrl is handled like no take: playback stops and the preview is
				// collapsed, since a Uri cannot be built from it.
				if (selectedTake != null && !String.IsNullOrEmpty(selectedTake.MediaUrl))
				{
					ExplorerPreviewControl.TakeMediaElement.Visibility = Visibility.Visible;
					ExplorerPreviewControl.TakeMediaElement.Source = new Uri(selectedTake.MediaUrl);
					ExplorerPreviewControl.TakeMediaElement.Play();
				}
				else
				{
					ExplorerPreviewControl.TakeMediaElement.Stop();
					ExplorerPreviewControl.TakeMediaElement.Visibility = Visibility.Collapsed;;
				}
			}));
		}

		static void TakeMediaElement_MediaEnded(object sender, RoutedEventArgs e)
		{
			var mediaElement = (MediaElement)sender;
			// Rewinding to zero on end makes the preview loop while the element keeps playing.
			mediaElement.Position = TimeSpan.Zero;
		}

		private void VMCloseLibrary()
		{
			ExplorerPreviewControl.TakeMediaElement.Close();
			// Only this subscription is removed here; the other view-model events are removed when
			// the window closes.
			_libraryVM.UpdatingLibrary -= LibraryVMUpdatingLibrary;
			// A null cursor clears any cursor override left by a drag before the window closes.
			Mouse.SetCursor(null);
			Close();
		}

		private void TwoSwingRightDrop(object sender, DragEventArgs e)
		{
			// Only a TakeVM payload is accepted; any other drag data gives null and the drop is
			// ignored.
			var take = e.Data.GetData(typeof(TakeVM)) as TakeVM;
			if (take != null && _libraryVM != null)
			{
			    _libraryVM.DragAndDropTakeB = take.Take;
			}
		}

		private void TwoSwingLeftDrop(object sender, DragEventArgs e)
		{
			var take = e.Data.GetData(typeof(TakeVM)) as TakeVM;
			if (take != null && _libraryVM != null)
			{
				_libraryVM.DragAndDropTakeA = take.Take;
			}
		}

		private void SingleSwingDrop(object sender, DragEventArgs e)
		{
			var take = e.Data.GetData(typeof(TakeVM)) as TakeVM;
			// Unlike the two comparison slots, this drop only shows a thumbnail and does not check
			// the view model.
			if (take != null)
			{
				SingleSwingThumbnail.Visibility = Visibility.Visible;
				SingleSwingThumbnail.Source = take.Take.Data.PrimaryVideoClip.ThumbnailSource;
			}
		}

		private void VideoGridPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A double click opens the selected take for analysis; a single click records where a
			// drag may start.
			if(e.ClickCount == 2)
			{
				if (_libraryVM != null && _libraryVM.SelectedTake != null) _libraryVM.OpenTake(ViewPort, _libraryVM.SelectedTake.Take);
			}
			else
			{
				_startPoint = e.GetPosition(this);
			}
		}

		private void VideoGridPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && !_isDragging)
			{
				// Taken relative to null while _startPoint is relative to this window; the
				// threshold test assumes the two match.
				Point position = e.GetPosition(null);

				// A drag starts only once the mouse moves past the system drag threshold on either
				// axis.
				if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
				    Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					// Drag started. Do in-process adorner effect
					StartDragInProcAdorner(e, sender as UIElement);
				}
			}
		}

		// Simplest/quickest way is to do all the drag adorner handling inside the source UIElement.
		// For complex usage (multiple sources/drop targets, etc.), the operation might be easier to 
		// manage if done in the Window level. Then the source element just seeds the drag-drop operation
		// with the adorner being updated by Window-level event handlers.
		// We do everything at the source however...
		private void StartDragInProcAdorner(MouseEventArgs e, UIElement sender)
		{
			// DoDragDrop below blocks until the drop ends, so this guard keeps mouse moves during
			// the drag from starting a nested one.
			if (_isDragging) return;

			_dragScope = Content as FrameworkElement;

			// The old AllowDrop value is restored after the drag so the scope only accepts drops
			// while dragging.
			bool previousDrop = _dragScope.AllowDrop;
			_dragScope.AllowDrop = true; // Must enable else will see a no-drag cursor during drag...

			// These event handlers are tunneling/preview versions. If we use the bubbling versions (which is
			// the default meaning _DragOver instead of _PreviewDragOver, etc.), the feedback would only occur
			// when over a drop target, which is no good. You could add a compensating "forwarding" event handler
			// that forwards the events when _not_ over a drop target, that was a lot of work, is problematic
			// with nested drop targets, and causes additional performance problems.

			// Update the location of the adorner through the drop operation
			sender.GiveFeedback += DragSourceGiveFeedback;
			_dragScope.PreviewDragOver += WindowDragOver;

			// Don't want to use AddHandler with handledEventsToo == true for GiveFeedback events as this is a continuous event so would cause perf issue, fire even when not over target.
			// Also, wait cursor stays glued to mouse the whole time and flickers badly in general feedback handler, always sets it to Arrow.
			// So make the continuous events not handledEventsToo, and explicitly set feedback cursor each time, thus cursor goes back to normal as soon as over a drop target.

			_dragScope.DragLeave += DragScopeDragLeave; // Want to know when leave the application, even when not over target...
			_dragScope.QueryContinueDrag += DragScopeQueryContinueDrag; // So can cancel drag when leave target scope (Window in our case)

			// Source element is UIElement that captured the mouse, may not be target Window (e.g., dragging outside the window)...
			_adorner = new DragAdorner(_dragScope, sender, true, 0.85);
			// Assumes the content has an adorner layer above it; a null layer throws here.
			_layer = AdornerLayer.GetAdornerLayer(_dragScope);
			_layer.Add(_adorner);

			_isDragging = true;
			_dragHasLeftScope = false;

			// With no selected take no drag runs, but the adorner still appears and is taken down
			// again below.
			if (_libraryVM.SelectedTake != null)
			{
				var iData = new DataObject(_libraryVM.SelectedTake);
				DragDrop.DoDragDrop(sender, iData, DragDropEffects.Move);
			}

			// Everything after this runs only once DoDragDrop returns, whether the drag dropped or
			// was cancelled.
			_dragScope.AllowDrop = previousDrop;

			// Each handler added before the drag is removed here so later drags do not stack them.
			if (AdornerLayer.GetAdornerLayer(_dragScope) != null) AdornerLayer.GetAdornerLayer(_dragScope).Remove(_adorner);
			_adorner = null;
			_isDragging = false;

			sender.GiveFeedback -= DragSourceGiveFeedback;
			_dragScope.DragLeave -= DragScopeDragLeave;
			_dragScope.QueryContinueDrag -= DragScopeQueryContinueDrag;
			_dragScope.PreviewDragOver -= WindowDragOver;
		}

		private static void DragSourceGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			Mouse.SetCursor(Cursors.Hand);
			// Turning off default cursors keeps the hand cursor shown throughout the drag.
			e.UseDefaultCursors = false;
			e.Handled = true;
		}

		private void DragScopeQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// If the drag has left the window, cancel the drag
			if (_dragHasLeftScope)
			{
				// Once the pointer has left the window the drag is cancelled at the next query.
				e.Action = DragAction.Cancel; // Give no-drop cursor at all times while dragging outside window, even though permitted in window
				e.Handled = true;
			}
		}

		private void DragScopeDragLeave(object sender, DragEventArgs e)
		{
			// Only a leave raised by the scope itself counts; leaves bubbling up from child
			// elements are ignored.
			if (e.OriginalSource == _dragScope)
			{
				// Over the window, but have we left the client area (e.g., over the non-client stuff like min/max/close buttons)?

				Point np = e.GetPosition(_dragScope);
				// Content bounds exclude the window frame, so a point outside them means the
				// pointer left the client area.
				Rect r = VisualTreeHelper.GetContentBounds(_dragScope);

				if (!r.Contains(np))
				{
					// Cannot hide mouse cursor when dragging outside of the window
					_dragHasLeftScope = true;
					e.Handled = true;
				}
			}
		}

		// We update the adorner's position here with a positional offset from the mouse cursor.
		// Both the "over target" state and actual location state could have been done in any of the drag events since the
		// adorner swallows the events giving us full control.
		// We need to update the adorner location in the target/window coordinate space, so GetPosition is relative to the
		// target in this case (NOT null as in the source element).
		private void WindowDragOver(object sender, DragEventArgs args)
		{
			if (_adorner != null)
			{
				// Both offsets are in scope coordinates, so the adorner tracks the pointer inside
				// the window.
				_adorner.LeftOffset = args.GetPosition(_dragScope).X;
				_adorner.TopOffset = args.GetPosition(_dragScope).Y;
			}
		}

		private void TakeListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The ListBox's DataContext is the session it lists, so pressing inside it selects
			// that session.
			if(((ListBox) sender).DataContext != null)
				_libraryVM.SelectedSession = (SessionListVM) (((ListBox) sender).DataContext);
		}


		private void ImportFromDVButtonClick(object sender, RoutedEventArgs e)
		{
			var importWizard = new ImportDVWizard {WindowStartupLocation = WindowStartupLocation.CenterScreen};
			importWizard.ShowDialog();
		}

		private void NewGolferButton(object sender, RoutedEventArgs e)
		{
			// Preview playback pauses while the modal student dialog is open and resumes when it
			// closes.
			ExplorerPreviewControl.TakeMediaElement.Pause();
			var studentDialog = new StudentDialog(true, null);
            studentDialog.ShowStudentDialog();
			ExplorerPreviewControl.TakeMediaElement.Play();
		}

		private void VideoGrid_QueryCursor(object sender, QueryCursorEventArgs e)
		{
			e.Cursor = Cursors.Hand;
		}

		private void StudentListBox_PreviewDrop(object sender, DragEventArgs e)
		{
		}

		/// <summary>
		/// Walks up from the hit element to the nearest ListBoxItem; it returns null when nothing
		/// is hit or the walk reaches the list itself.
		/// </summary>
		private object GetObjectDataFromPoint(ListBox source, Point point)
		{
			var element = source.InputHitTest(point) as UIElement;
			if (element != null)
			{
				if (element is ListBoxItem)
				{
					return element;
				}

				while (element != source)
				{
					element = VisualTreeHelper.GetParent(element) as UIElement;
					if (element is ListBoxItem)
					{
						return element;
					}
				}
			}

			return null;
		}

		private void StudentListBoxItemPreviewMouseMove(object sender, MouseEventArgs e)
		{
		}

		private void TakeListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}
	}
}
