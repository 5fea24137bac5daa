/*
 * Makes the Android resource designer class reachable as Akavache.Resource.
 */
namespace Akavache;

/// <summary>
/// Declares no members of its own, so all come from the base class.
/// </summary>
public class Resource : global::_Microsoft.Android.Resource.Designer.Resource;
