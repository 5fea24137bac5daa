using System;
using System.Reactive.Linq;

namespace MelraLin.Utils
{
    /// <summary>
    /// By applying this attribute to the <paramref name="target"/> you indicate that the assigned object allows you 
    /// to move the <paramref name="target"/>, meaning the sender has no more use for it. Your object
    /// should keep a reference to it and dispose it whenver you'd typically dispose it.
    /// 
    /// You can have Move annotations on input parameters, class fields and properties.      
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public class MoveAttribute : Attribute
    {
        // could have this on out parameter but the param attribute does not carry over to returns
        [return: Move]
        public static T Move<T>([Move] ref T obj) where T : class
        {
            // Nulls the caller's variable and hands back the object, so only the receiver still
            // holds and disposes it.
            var data = obj;
            obj = null;
            return data;
        }
    }

    /// <summary>
    /// By applying this attribute to the <paramref name="target"/> you indicate that the assigned object allows you
    /// to lend a <paramref name="target"/> or move it, if you wish to take it. Meaning, by documenting
    /// your code using this, you show that your library supports this feature; there's
    /// no way to actually enforce it. This means that the sending code might still dispose the
    /// assigned object, even if you wish to keep it.
    /// 
    /// You can have Lend annotations on input parameters, class fields and properties.
    /// 
    /// Do not use this attribute on return values, since all returns are effectively "moved" (the calling 
    /// method takes the instance it receives).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public class LendAttribute : Attribute
    {
    }
}
