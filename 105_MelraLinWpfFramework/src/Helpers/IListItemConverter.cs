namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// Converts single items between a source list and the list that is displayed.
/// </summary>
public interface IListItemConverter
{
    /// <summary>
    /// Convert a single item from the master/domain collection into the type
    /// that will actually be displayed in the list.
    /// </summary>
    object Convert(object masterListItem);

    /// <summary>
    /// Convert a displayed item back into the item of the master/domain collection.
    /// </summary>
    object ConvertBack(object targetListItem);
}
