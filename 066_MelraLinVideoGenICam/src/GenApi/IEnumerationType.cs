/*
 * Enumeration node contract; its entries are held in an IEnumEntryType list that belongs to the
 * node.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;


public interface IEnumerationType : INodeElementTemplate, INodeAttributeTemplate, ITypeEx
{
    /// <summary>
    /// Getter-only list, so callers change the list the node already holds instead of assigning a
    /// new one.
    /// </summary>
    List<string> PSelected { get; }
    string PValue { get; set; }
    YesNoT Streamable { get; set; }
    string ToolTip { get; set; }

    List<IEnumEntryType> Entries { get; }
}
