/*
 * Immutable pairing of a theme name and a resource URI with value equality, so two instances with
 * the same name and source compare equal, hash alike and match through the == and != operators.
 */
using System.Windows;
using ReactiveUI;

namespace MotionCatalyst.Present.Theming;

public sealed class ThemeDefinition : ReactiveObject, IEquatable<ThemeDefinition>
{
  public ThemeDefinition(string name, Uri source)
  {
    Name = name;
    Source = source;
  }

  public string Name { get; }
  public Uri Source { get; }

  public bool Equals(ThemeDefinition? other)
  {
    if(ReferenceEquals(null, other)) return false;
    if(ReferenceEquals(this, other)) return true;
    return Name == other.Name && Equals(Source, other.Source);
  }

  public override bool Equals(object? obj)
  {
    if(obj is null) return false;
    if(ReferenceEquals(this, obj)) return true;
    return obj.GetType() == GetType() && Equals((ThemeDefinition) obj);
  }

  /// <summary>
  /// The name's hash is multiplied by 397 and XORed with the source's hash, and a null part counts
  /// as 0, so equal instances always produce the same hash.
  /// </summary>
  public override int GetHashCode() => (Name is null ? 0 : Name.GetHashCode()) * 397 ^ (Source is null ? 0 : Source.GetHashCode());

  public static bool operator ==(ThemeDefinition? left, ThemeDefinition? right) => Equals(left, right);

  public static bool operator !=(ThemeDefinition? left, ThemeDefinition? right) => !Equals(left, right);
}
