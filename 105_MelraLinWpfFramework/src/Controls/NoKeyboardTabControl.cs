/*
 * A TabControl that ignores arrow-key navigation and lets callers select a tab by its string
 * header. Setting SelectedTabHeader runs OnSelectedTabHeaderChanged, which selects the first
 * TabItem with that header. Each selection change writes the new header back into the property, so
 * the two stay in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class NoKeyboardTabControl : TabControl
    {
        public static readonly DependencyProperty SelectedTabHeaderProperty =
                For<NoKeyboardTabControl>.Register(v => v.SelectedTabHeader,
                                                   (string) null,
                                                   OnSelectedTabHeaderChanged);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base OnKeyDown is never called, so no key reaches TabControl's own keyboard
            // handling.
            if ((e.Key == Key.Up) || (e.Key == Key.Left) || (e.Key == Key.Down) || (e.Key == Key.Right))
                e.Handled = true;
        }

        private static void OnSelectedTabHeaderChanged(
            NoKeyboardTabControl                      control,
            DependencyPropertyChangedEventArgs<string> args
        )
        {
            if (args.NewValue == null)
                return;

            // Only TabItems with a string header can match. If none matches, the selection stays
            // as it was.
            foreach (var item in control.Items)
            {
                if (!(item is TabItem tab))
                    continue;

                if (tab.Header is string headerValue && headerValue == args.NewValue)
                {
                    control.SelectedItem = tab;
                    break;
                }
            }
        }

        public string SelectedTabHeader
        {
            get
            {
                // The getter reads the selected tab's header rather than the stored property
                // value, so it returns null when that header is not a string.
                if (SelectedItem is TabItem selectedTab)
                {
                    var header = selectedTab.Header as string;
                    if (header != null)
                        return header;
                }

                return null;
            }
            set => SetValue(SelectedTabHeaderProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
                if (e.AddedItems[0] is TabItem addedTab)
                {
                    var header = addedTab.Header as string;
                    if (header != null)
                        SelectedTabHeader = header;
                }
        }
    }
}
