/*
 * Lists filter descriptions; Update refreshes what Filters returns.
 */
using System.Collections.Generic;

namespace MelraLin.Video.DirectShow.Misc;

public interface IDSFilterEnumerator
{
    void Update();
    System.Collections.Generic.IEnumerable<IDSFilter> Filters { get; }
}
