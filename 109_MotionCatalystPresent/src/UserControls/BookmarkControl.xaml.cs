/*
 * Places two rows of six draggable bookmark markers over a video slider, one row each for
 * viewports A and B, and keeps them in step with a bound IBookmarksVM. A marker's position is its
 * left margin in RootGrid coordinates. Times are converted to slider pixels by interpolating
 * between VideoSlider.Minimum and the view model's slider Maximum across the slider width, then
 * translated into RootGrid space. Load events, size changes, Maximum changes and any marker's
 * BookmarkTime change all go through UpdatePositionsFromAnalysis, which repositions every marker.
 * Dragging runs through the down, move and up handlers under one lock: down captures the mouse,
 * move past the system drag distance shifts the marker and pushes its neighbours apart, and up
 * writes the whole row's times back to the view model.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Automation;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
#pragma warning disable SA1600
#pragma warning disable SA1601

namespace MotionCatalyst.Present.UserControls
{
	public sealed partial class BookmarkControl : UserControl, IBindUserControl<IBookmarksVM>
	{
		public static readonly DependencyProperty IsOpenProperty = For<BookmarkControl>.Register(v => v.IsUnlocked, false);
		public static readonly DependencyProperty IsDraggingProperty = For<BookmarkControl>.Register(v => v.IsDragging, false);

		/// <summary>
		/// Minimum spacing between adjacent markers in a row. Clamping a dragged marker also
		/// reserves this much per visible neighbour, so the neighbours still fit on the slider.
		/// </summary>
		private const double MinPixelsBetweenBookmarks = 10.0;

		/// <summary>
		/// Serialises the three mouse handlers' access to the drag state fields below.
		/// </summary>
		private readonly System.Threading.Lock _syncRoot = new System.Threading.Lock();
		/// <summary>
		/// List order is treated as left-to-right order: successors are pushed right and
		/// predecessors left, stepping through Next and Previous.
		/// </summary>
		private readonly LinkedList<BookmarkButton> _bookmarksA;
		private readonly LinkedList<BookmarkButton> _bookmarksB;
		private readonly FrameworkElement _parent;
		private BookmarkButton? _activeBookmark;
		/// <summary>
		/// Set from the view model's IsOpenChanged. It lets mouse moves proceed even when no marker
		/// is active.
		/// </summary>
		private bool _canDrag;
		private bool _isDragging;
		private Point _startOfDragPos;
		private TimeSpan _totalDuration; //real duration of the video file.
		private IBookmarksVM? _vm;
		/// <summary>
		/// Holds the slider Maximum subscription. Bind replaces it and Unbind disposes it.
		/// </summary>
		private DisposableGroup _subscriptions = new(Array.Empty<IDisposable>());

		public BookmarkControl()
		{
			InitializeComponent();

			_bookmarksA = new(new[] { MarkerA1, MarkerA2, MarkerA3, MarkerA4, MarkerA5, MarkerA6 });
			_bookmarksB = new(new[] { MarkerB1, MarkerB2, MarkerB3, MarkerB4, MarkerB5, MarkerB6 });

			foreach(BookmarkButton bookmark in _bookmarksA.Concat(_bookmarksB))
			{
				void _BookmarkTimeChanged(object? _, EventArgs _1)
				{
					UpdatePositionsFromAnalysis();
				}
				// A change to any marker's BookmarkTime repositions every marker in both rows, not
				// only the marker that changed.
				DependencyPropertyDescriptor.FromProperty(BookmarkButton.BookmarkTimeProperty, typeof(BookmarkButton)).AddValueChanged(bookmark, _BookmarkTimeChanged);
			}

			_parent = RootGrid;

			VideoSlider.Loaded += VideoSliderLoaded;

			// Both rows share the same handlers. The sender identifies the acting marker, and
			// GetOwnerViewport identifies its row.
			foreach(BookmarkButton bookmark in _bookmarksA)
			{
				bookmark.PreviewMouseLeftButtonDown += BookmarkMouseLeftButtonDown;
				bookmark.PreviewMouseMove += BookmarkMouseMove;
				bookmark.PreviewMouseLeftButtonUp += BookmarkMouseLeftButtonUp;
			}
			foreach(BookmarkButton bookmark in _bookmarksB)
			{
				bookmark.PreviewMouseLeftButtonDown += BookmarkMouseLeftButtonDown;
				bookmark.PreviewMouseMove += BookmarkMouseMove;
				bookmark.PreviewMouseLeftButtonUp += BookmarkMouseLeftButtonUp;
			}
			SizeChanged += HandleSizeChanged;
			DataContextChanged += HandleDataContextChanged;
			// Binds at once if a view model is already the DataContext. Later changes arrive
			// through HandleDataContextChanged.
			if(DataContext is IBookmarksVM vm)
			{
				Bind(vm);
			}
			Loaded += OnLoaded;
		}

		public void Bind(IBookmarksVM newValue)
		{
			// Only one view model can be bound at a time, so binding while another is bound
			// throws. HandleDataContextChanged therefore unbinds the old value first.
			if(_vm != null)
				throw new ArgumentException("_vm is not null");

			_vm = newValue;
			if(_vm != null)
			{
				_vm.IsOpenChanged += HandleIsOpenChanged;
				// Subscribes to the slider Maximum and observes it on this control's dispatcher at
				// DataBind priority, so marker layout touches UI elements on the UI thread.
				_subscriptions?.Dispose();
				// ReSharper disable once PossiblyMistakenUseOfParamsMethod
				_subscriptions = new(
					((IDragSliderVM)_vm.Playback.PositionSliderVM).WhenAnyValue(v => v.Maximum)
					.ObserveOn(new DispatcherScheduler(Dispatcher, DispatcherPriority.DataBind))
					.Subscribe((double totalDuration) =>
					{
						// Maximum is read as milliseconds. A zero or negative value skips
						// repositioning, since the pixel conversions would have no range.
						_totalDuration = TimeSpan.FromMilliseconds(totalDuration);
						if(_totalDuration > TimeSpan.Zero)
						{
							UpdatePositionsFromAnalysis();
						}
					}));
			}
			// Also places markers straight away from the current Maximum, without waiting for the
			// subscription to deliver.
			UpdatePositionsFromAnalysis();
		}

		public void Unbind(IBookmarksVM oldValue)
		{
			// Unbinding a view model other than the bound one throws. When nothing is bound, the
			// handler is still detached from oldValue.
			if(_vm != null && _vm != oldValue)
				throw new ArgumentException("vm argument is not same as already bound vm");
			oldValue.IsOpenChanged -= HandleIsOpenChanged;
			_subscriptions.Dispose();
			_vm = null;
		}

		public bool IsUnlocked
		{
			private get => (bool?)GetValue(IsOpenProperty) == true;
			set => SetValue(IsOpenProperty, value);
		}

		public bool IsDragging
		{
			private get => (bool?)GetValue(IsDraggingProperty) == true;
			set => SetValue(IsDraggingProperty, value);
		}

		/// <summary>
		/// Ignored while a drag is under way. Records the press point for the drag threshold and
		/// captures the mouse, so move and up events keep reaching this marker after the pointer
		/// leaves it. The click is reported only when the marker has a time.
		/// </summary>
		private void BookmarkMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			using var _ = _syncRoot.EnterScope();
			if(_isDragging)
				return;
			_activeBookmark = sender as BookmarkButton;
			if(_activeBookmark == null)
				return;
			_startOfDragPos = e.GetPosition(_parent);
			Mouse.Capture(_activeBookmark);
			Guid typeID= FindBookmarkTypeID(_activeBookmark);
			Log.Interaction.Info($"Bookmark clicked: {typeID}");
			if (_vm != null && _activeBookmark.BookmarkTime is { } time)
			{
				_vm.FireBookmarkClicked(time);
			}
		}

		/// <summary>
		/// After a drag, the marker takes its final place from the release x, the row's times are
		/// written back and the view model is told the drag ended. Capture and drag state are
		/// cleared whenever a marker was active.
		/// </summary>
		private void BookmarkMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			using var _ = _syncRoot.EnterScope();
			if(_activeBookmark == null)
				return;
			if(_isDragging)
			{
				if(_activeBookmark is { } bookmark)
				{
					var position = e.GetPosition(_parent);
					SetBookmarkPositionAndAdjustNeighbors(position.X, _activeBookmark);
					
					ViewPort ownerViewport = GetOwnerViewport(bookmark);
					SetBookmarkValuesInViewModel(ownerViewport);
					
					if (_vm != null)
					{
						Guid bookmarkTypeId = FindBookmarkTypeID(bookmark);
						_vm.FireBookmarkIsDraggingChanged(GetOwnerViewport(bookmark), false, bookmarkTypeId);
					}
				}
			}
			Mouse.Capture(_activeBookmark, CaptureMode.None);
			IsDragging = false;
			_isDragging = false;
			_activeBookmark = null;
		}

		/// <summary>
		/// Continues once a marker is active or dragging is allowed.
		/// </summary>
		private void BookmarkMouseMove(object sender, MouseEventArgs e)
		{
			using var _ = _syncRoot.EnterScope();
			if(_activeBookmark == null && !_canDrag)
				return;
			if(e.LeftButton == MouseButtonState.Pressed)
			{
				var dragVector = e.GetPosition(_parent) - _startOfDragPos;
				// A drag starts when the horizontal distance from the press exceeds the system
				// minimum, and continues unconditionally once started. Vertical movement alone
				// never starts one.
				var hasDragged = _isDragging || Math.Abs(dragVector.X) > SystemParameters.MinimumHorizontalDragDistance;
				if(hasDragged)
				{
					IsDragging = true;
					HandleDragging(e);
					// Resets the property to _isDragging, so it drops back to false when
					// HandleDragging declined because the control is locked.
					IsDragging = _isDragging;
				}
			}
		}

		/// <summary>
		/// Recovers a time from the marker's current pixels: RootGrid x becomes slider x, which
		/// becomes time.
		/// </summary>
		private TimeSpan BookmarkToTime(BookmarkButton bookmark)
		{
			var pixelPosition = RootToSlider(GetBookmarkCenterPosition(bookmark));
			return SliderPixelsToTime(pixelPosition);
		}

		private Guid FindBookmarkTypeID(BookmarkButton bookmark)
		{
			return bookmark.BookmarkTypeID;
		}

		private double GetBookmarkCenterPosition(BookmarkButton bookmark)
		{
			// The stored position is the left margin, the same value SetBookmarkCenterPosition
			// writes.
			return bookmark.Margin.Left;
		}

		/// <summary>
		/// Row membership decides the viewport. A marker found in neither row logs an error and
		/// falls back to A.
		/// </summary>
		private ViewPort GetOwnerViewport(BookmarkButton bookmark)
		{
			if(_bookmarksA.Contains(bookmark))
				return ViewPort.A;
			if(_bookmarksB.Contains(bookmark))
				return ViewPort.B;
			Log.Present.Error("Could not find any matching bookmark. This indicates a concurrency bug and may happen when opening a new take. Returning ViewPort.A and hoping for the best.");
			return ViewPort.A;
		}

		/// <summary>
		/// Adds 10 px for each visible marker before this node, and nothing for hidden ones.
		/// Example: two visible predecessors give 20.
		/// </summary>
		private static double GetTotalWidthOfPrecedingBookmarks(LinkedListNode<BookmarkButton> bookmark)
		{
			double sum = 0;
			for(LinkedListNode<BookmarkButton>? prevBookmark = bookmark.Previous; prevBookmark != null; prevBookmark = prevBookmark.Previous)
			{
				if(prevBookmark.Value.IsVisible)
					sum += MinPixelsBetweenBookmarks;
			}
			return sum;
		}

		private static double GetTotalWidthOfSucceedingBookmarks(LinkedListNode<BookmarkButton> bookmark)
		{
			double sum = 0;
			for(LinkedListNode<BookmarkButton>? nextBookmark = bookmark.Next; nextBookmark != null; nextBookmark = nextBookmark.Next)
			{
				if(nextBookmark.Value.IsVisible)
					sum += MinPixelsBetweenBookmarks;
			}
			return sum;
		}

		private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(e.OldValue is IBookmarksVM old)
				Unbind(old);
			if(e.NewValue is IBookmarksVM @new)
				Bind(@new);
		}

		/// <summary>
		/// Marks a drag and notifies the view model on every move, then moves the marker together
		/// with its neighbours. Pointer x at or beyond the RootGrid edges is ignored.
		/// </summary>
		private void HandleDragging(MouseEventArgs e)
		{
			if(!IsUnlocked)
				return;
			if(_activeBookmark == null)
				return;
			_isDragging = true;
			_vm?.FireBookmarkIsDraggingChanged(GetOwnerViewport(_activeBookmark), true, FindBookmarkTypeID(_activeBookmark));
			if(_activeBookmark == null)
				return;
			var position = e.GetPosition(_parent);
			if(position.X <= 0 || position.X >= _parent.ActualWidth)
				return;
			var x = position.X;
			// The reported time comes from the raw pointer x, while the marker's own position is
			// clamped.
			var time = SliderPixelsToTime(RootToSlider(x));
			SetBookmarkPositionAndAdjustNeighbors(x, _activeBookmark);

			_vm?.FireBookmarkPositionChanged(time);
		}

		private void HandleIsOpenChanged(bool isOpen)
		{
			_canDrag = isOpen;
		}

		private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdatePositionsFromAnalysis();
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			UpdatePositionsFromAnalysis();
		}

		/// <summary>
		/// Pushes successors to the right of the moved marker and predecessors to its left, in 10
		/// px steps.
		/// </summary>
		private void RepositionNeighboringBookmarks(LinkedListNode<BookmarkButton> bookmark)
		{
			var center = GetBookmarkCenterPosition(bookmark.Value);
			LinkedListNode<BookmarkButton>? nextBookmark = bookmark.Next;
			if(nextBookmark != null)
				RepositionSucceedingBookmarks(nextBookmark, center + MinPixelsBetweenBookmarks);
			LinkedListNode<BookmarkButton>? prevBookmark = bookmark.Previous;
			if(prevBookmark != null)
				RepositionPrecedingBookmarks(prevBookmark, center - MinPixelsBetweenBookmarks);
		}

		/// <summary>
		/// Moves a predecessor only if it sits right of the limit, then recurses leftward with the
		/// limit lowered by 10 px. Example: a marker at 200 caps its predecessor at 190 and the one
		/// before that at 180.
		/// </summary>
		private void RepositionPrecedingBookmarks(LinkedListNode<BookmarkButton> currentBookmark, double maxRootPosition)
		{
			if(GetBookmarkCenterPosition(currentBookmark.Value) > maxRootPosition)
				SetBookmarkCenterPosition(currentBookmark.Value, maxRootPosition);
			LinkedListNode<BookmarkButton>? prevBookmark = currentBookmark.Previous;
			if(prevBookmark != null)
				RepositionPrecedingBookmarks(prevBookmark, maxRootPosition - MinPixelsBetweenBookmarks);
		}

		/// <summary>
		/// Mirror of RepositionPrecedingBookmarks: a successor left of the limit is moved up to it,
		/// and the limit rises 10 px per step.
		/// </summary>
		private void RepositionSucceedingBookmarks(LinkedListNode<BookmarkButton> currentBookmark, double minRootPosition)
		{
			if(GetBookmarkCenterPosition(currentBookmark.Value) < minRootPosition)
				SetBookmarkCenterPosition(currentBookmark.Value, minRootPosition);
			LinkedListNode<BookmarkButton>? nextBookmark = currentBookmark.Next;
			if(nextBookmark != null)
				RepositionSucceedingBookmarks(nextBookmark, minRootPosition + MinPixelsBetweenBookmarks);
		}

		private double RootToSlider(double rootPositionPixels)
		{
			// Only x is translated between the two coordinate spaces.
			return RootGrid.TranslatePoint(new(rootPositionPixels, 0), VideoSlider).X;
		}

		private void SetBookmarkCenterPosition(BookmarkButton bookmark, double rootPositionPixels)
		{
			// Negative, infinite or NaN positions throw. With no slider range or no width, the
			// marker stays where it is and a warning is logged.
			if(rootPositionPixels < 0 || double.IsInfinity(rootPositionPixels) || double.IsNaN(rootPositionPixels))
				throw new ArgumentException("Invalid pixel position value: " + rootPositionPixels);
			if(_vm.Playback.PositionSliderVM.Maximum <= 0)
			{
				Log.Present.Warn("VideoSlider range not valid.");
				return;
			}
			if(VideoSlider.ActualWidth <= 0)
			{
				Log.Present.Warn("VideoSlider.ActualWidth not valid.");
				return;
			}
			
			bookmark.Margin = new(rootPositionPixels, 0, 0, 0);
		}

		private void SetBookmarkPositionAndAdjustNeighbors(double rootPositionPixels, BookmarkButton bookmark)
		{
			// Looks up the marker's node in whichever row holds it. An unknown marker is ignored.
			var node = _bookmarksA.Find(bookmark) is not null ? _bookmarksA.Find(bookmark) : _bookmarksB.Find(bookmark);
			if(node == null)
				return;
			double prevWidth = GetTotalWidthOfPrecedingBookmarks(node);
			double nextWidth = GetTotalWidthOfSucceedingBookmarks(node);
			// Keeps room for visible neighbours at 10 px each. Example: width 501 with two visible
			// predecessors and three visible successors allows slider x from 20 to 470, translated
			// to RootGrid x.
			var position = rootPositionPixels.Clamp(SliderToRoot(prevWidth), SliderToRoot(VideoSlider.ActualWidth - 1 - nextWidth));
			SetBookmarkCenterPosition(bookmark, position);
			RepositionNeighboringBookmarks(node);
		}

		private void SetBookmarkPositionFromTime(BookmarkButton bookmark, TimeSpan? time)
		{
			// A marker without a time keeps its current position.
			if(time == null)
			{
				return;
			}
			if(_vm.Playback.PositionSliderVM.Maximum <= 0)
			{
				Log.Present.Warn("VideoSlider range not valid.");
				return;
			}
			if(VideoSlider.ActualWidth <= 0)
			{
				Log.Present.Warn("VideoSlider.ActualWidth not valid.");
				return;
			}
			var sliderPixels = TimeToSliderPixels(time.Value);
			var rootPixels = SliderToRoot(sliderPixels);
			SetBookmarkCenterPosition(bookmark, rootPixels);
		}

		private TimeSpan SliderPixelsToTime(double timelinePositionPixels)
		{
			// Pixel range is 0 to ActualWidth - 1, and time range is Minimum to the view model's
			// Maximum in milliseconds. TimeToSliderPixels swaps the ranges. Example: with width
			// 501 and range 0 to 10000, linear interpolation maps pixel 125 to 2500 ms.
			var w = VideoSlider.ActualWidth - 1;
			var min = VideoSlider.Minimum;
			var max = _vm.Playback.PositionSliderVM.Maximum;
			return TimeSpan.FromMilliseconds(MathUtils.Lerp(timelinePositionPixels, 0, w, min, max));
		}

		private double SliderToRoot(double sliderPositionPixels)
		{
			return VideoSlider.TranslatePoint(new(sliderPositionPixels, 0), RootGrid).X;
		}

		private double TimeToSliderPixels(TimeSpan time)
		{
			var w = VideoSlider.ActualWidth - 1;
			var min = VideoSlider.Minimum;
			var max = _vm.Playback.PositionSliderVM.Maximum;
			var pos = MathUtils.Lerp(time.TotalMilliseconds, min, max, 0, w);
			return pos;
		}

		/// <summary>
		/// Rebuilds the whole row's list from current pixel positions, not from BookmarkTime, and
		/// hands it to the view model. An unknown viewport throws.
		/// </summary>
		private void SetBookmarkValuesInViewModel(ViewPort ownerViewPort)
		{
			Log.Present.Debug(".");
			if (ownerViewPort == ViewPort.A)
			{
				var bookmarkData = _bookmarksA
					.Where(v => v.BookmarkTypeID != default)
					.Select(v => (BookmarkTypeID: v.BookmarkTypeID, BookmarkTime: BookmarkToTime(v)));
				_vm.SetBookmarks(ownerViewPort, bookmarkData.ToArray());
			}
			else if (ownerViewPort == ViewPort.B)
			{
				var bookmarkData = _bookmarksB
					.Where(v => v.BookmarkTypeID != default)
					.Select(v => (BookmarkTypeID: v.BookmarkTypeID, BookmarkTime: BookmarkToTime(v)));
				_vm.SetBookmarks(ownerViewPort, bookmarkData.ToArray());
			}
			else
				throw new NotImplementedException("ViewPort: " + ownerViewPort);
		}

		private void UpdatePositionsFromAnalysis()
		{
			// Does nothing until a view model is bound.
			if(_vm == null)
				return;
			foreach(BookmarkButton bookmark in _bookmarksA.Concat(_bookmarksB))
			{
				SetBookmarkPositionFromTime(bookmark, bookmark.BookmarkTime);
			}
		}

		private void VideoSliderLoaded(object sender, RoutedEventArgs e)
		{
			UpdatePositionsFromAnalysis();
		}
		
		private void Marker_OnMouseEnter(object sender, MouseEventArgs e)
		{
			// Raises a hovered marker above overlapping neighbours. Leaving restores z-index 0.
			if (sender is UIElement el)
				Panel.SetZIndex(el, 10);
		}
		
		private void Marker_OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is UIElement el)
				Panel.SetZIndex(el, 0);
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			// Returns UserControlDisableAutomationPeer in place of the default peer.
			return new UserControlDisableAutomationPeer(this);
		}
	}
}
