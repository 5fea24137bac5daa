using System.Windows.Controls.Primitives;

namespace MelraLin.WpfFramework.Controls.CommandButtons.Primitives;

/// <summary>
/// Base of the theme-aware command buttons: a clickable button that runs its Command.
/// </summary>
public abstract class CommandButtonBase : ButtonBase
{
}
