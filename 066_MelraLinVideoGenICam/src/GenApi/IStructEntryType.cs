/*
 * Struct entry contract with a Name, a PSelected list and SignT signedness.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;


public interface IStructEntryType : INodeAttributeTemplate
{
    string Name { get; set; }
    List<string> PSelected { get; }
    SignT Sign { get; set; }
}
