/*
 * Attaches one click handler to every Hyperlink inside the TextBlocks found under a visual root,
 * searching nested Spans recursively. Only TextBlocks in the visual tree at call time are reached,
 * and each call adds the handler again.
 */
using MelraLin.WpfFramework.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MotionCatalyst.Present.Utilities
{
    public static class WpfHyperlinkFixer
    {
        public static void AttachClickHandlersToLinks(Visual root, RoutedEventHandler linkClicked)
        {
            var v = root.GetVisualDescendents<TextBlock>();
            foreach (var o in v)
            {
                AttachClickHandlersToLinks(o.Inlines, linkClicked);
            }
        }

        private static void AttachClickHandlersToLinks(InlineCollection inlines, RoutedEventHandler linkClicked)
        {
            if(inlines.Count < 1)
                return;

            foreach (var inline in inlines)
            {
                // Hyperlink derives from Span, so it is tested first; its own inner inlines are
                // therefore not searched.
                if (inline is Hyperlink hyperlink)
                    hyperlink.Click += linkClicked;
                else if (inline is Span span)
                {
                    AttachClickHandlersToLinks(span.Inlines, linkClicked);
                }
            }
        }
    }
}
