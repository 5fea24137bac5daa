/*
 * Holds one static settable string, null until assigned, shared by every reader.
 */
namespace Xceed.Wpf.Data
{
  internal static class SharedMetadata
  {
    // Properties

    internal static string DisplayAttributeAssemblyQualifiedName { get; set; }
  }
}
