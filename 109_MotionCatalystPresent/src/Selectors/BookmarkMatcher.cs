/*
 * Picks a data template for an item when the item equals the configured bookmark's TypeID. The
 * ContentProperty attribute lets the template be written as the matcher's XAML content.
 */
using MelraLin.WpfFramework.Selectors;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using System.Windows;
using System.Windows.Markup;

namespace MotionCatalyst.Present.Selectors;

[ContentProperty(nameof(Template))]
public class BookmarkMatcher : IGenericDataTemplateMatcher
{
    public BookmarkInfo? Bookmark { get; set; }
    public DataTemplate? Template { get; set; }

    public bool TryMatch(object? item, out DataTemplate? dataTemplate)
    {
        // With no Bookmark set, nothing matches. The static Equals also treats a null item and a
        // null TypeID as equal.
        if((Bookmark is not null) && Equals(item, Bookmark.TypeID))
        {
            dataTemplate = Template;
            return true;
        }
        dataTemplate = null;
        return false;
    }
}
