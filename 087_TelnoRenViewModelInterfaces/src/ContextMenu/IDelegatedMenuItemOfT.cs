/*
 * Exposes a read-only Tag of type TTag.
 */
namespace TelnoRen.ViewModel.Interfaces.ContextMenu;

public interface IDelegatedMenuItem<TTag>
{
    TTag Tag { get; }
}
