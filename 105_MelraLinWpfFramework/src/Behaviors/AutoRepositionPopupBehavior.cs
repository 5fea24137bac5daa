using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace MelraLin.WpfFramework.Behaviors;

/*
 * This behavior updates a popup's position whenever the user moves the window.
 * The popup placement options need to be set to aligned with some part of the placement target.
 */
public sealed class AutoRepositionPopupBehavior : Behavior<Popup>
{
	public static readonly DependencyProperty IsOpenDependencyProperty =
		DependencyProperty.Register( nameof( IsOpen ),
			typeof( bool ),
			typeof( AutoRepositionPopupBehavior ),
			new PropertyMetadata( false, OnIsOpenChanged ) );

	private const int WM_MOVING = 0x0216;
	private const int WM_ACTIVATEAPP = 0x001C;
	private const int WM_WINDOWPOSCHANGED = 0x0047;

	public bool IsOpen
	{
		get => ( bool )GetValue( IsOpenDependencyProperty );
		set => SetValue( IsOpenDependencyProperty, value );
	}

	private static void OnIsOpenChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
	{
		var behavior = ( AutoRepositionPopupBehavior )d;

		behavior.UpdateIsOpen();
	}

	private void UpdateIsOpen()
	{
		// Before attachment there is no popup to update yet.
		if( AssociatedObject is not null )
		{
			AssociatedObject.IsOpen = IsOpen;
		}
	}

	private DependencyObject GetTopmostParent( DependencyObject element )
	{
		var lastParent = element;

		// Visuals are walked through the visual tree, other elements through the logical tree, up
		// to the last ancestor.
		for( var current = element; current is not null; current = current is Visual or System.Windows.Media.Media3D.Visual3D
				? VisualTreeHelper.GetParent( current )
				: LogicalTreeHelper.GetParent( current ) )
		{
			lastParent = current;
		}

		return lastParent;
	}

	protected override void OnAttached()
	{
		base.OnAttached();
		AssociatedObject.Loaded += (_, _) =>
			{
				// Hooks the messages of the window that holds the placement target; with no target
				// or no Window at the top, nothing is hooked.
				var topParent = GetTopmostParent( AssociatedObject.PlacementTarget );

				if( topParent is not System.Windows.Window window )
				{
					return;
				}

				var interopHelper = new WindowInteropHelper( window );
				HwndSource.FromHwnd( interopHelper.Handle )?.AddHook( HwndMessageHook );
			}
			;
	}

	private nint HwndMessageHook( nint hWnd, int msg, nint wParam, nint lParam, ref bool bHandled )
	{
		switch( msg )
		{
			case WM_MOVING:
			case WM_WINDOWPOSCHANGED:
				UpdatePlacement();
				break;
			case WM_ACTIVATEAPP:
				UpdateOpenState( wParam );
				break;
		}

		// Returns zero and leaves bHandled unchanged, so the window still processes every message
		// itself.
		return IntPtr.Zero;
	}

	private void UpdatePlacement()
	{
		// Trigger an update
		var placementMode = AssociatedObject.Placement;
		// Assigning the same Placement again raises no change, so it is switched away and back to
		// make the popup recompute its position.
		AssociatedObject.Placement = PlacementMode.Relative;
		AssociatedObject.Placement = placementMode;
	}

	private void UpdateOpenState( nint wParam )
	{
		// When our application is not focused, the popup should not show, but when it is open
		// and gets focused, the popup should open again.
		AssociatedObject.StaysOpen = wParam == 1;
		// The popup reopens on reactivation only if the bound IsOpen is still true.
		AssociatedObject.IsOpen = wParam == 1 && IsOpen;
	}
}
