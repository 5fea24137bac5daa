/*
 * Declares a resource dictionary subtype that adds no members of its own.
 */
using System.Windows;

namespace MotionCatalyst.Present.Theming
{
    public class ThemeResourceDictionary : ResourceDictionary
    {
    }
}
