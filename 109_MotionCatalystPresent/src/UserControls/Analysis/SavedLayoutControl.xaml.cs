/*
 * Code-behind for the saved-layout list: clicking an item runs its view model's apply command,
 * except when the click lands on a nested button. Closing the info popup also resets its toggle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.Analysis
{
    public sealed partial class SavedLayoutControl : UserControl
    {
        public SavedLayoutControl ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// The null check guards against the named toggle not being set when this handler runs.
        /// </summary>
        private void CloseInfoPopup ( object sender, RoutedEventArgs e )
        {
            if ( FavoritesInfoButton is not null )
                FavoritesInfoButton.IsChecked = false;
        }

        private void LayoutItem_PreviewMouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
        {
            if ( sender is not Grid item )
                return;

            // Don’t trigger when clicking a button inside the item
            if ( e.OriginalSource is DependencyObject source )
            {
                // Walks up the visual tree from the clicked element and stops at the item itself,
                // so buttons inside the item keep their own click handling.
                for ( DependencyObject? cur = source ; cur is not null && cur != item ; cur = VisualTreeHelper.GetParent ( cur ) )
                {
                    if ( cur is Button )
                        return;
                }
            }

            // Items whose data context is not a saved-layout view model are ignored.
            if ( item.DataContext is not ISavedLayoutVM layout )
                return;

            // If the apply command can execute, run it.
            if ( layout.ApplyLayoutCommand?.CanExecute ( null ) == true )
                layout.ApplyLayoutCommand.Execute ( null );
        }
    }
}
