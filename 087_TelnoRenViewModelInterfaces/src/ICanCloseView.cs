/*
 * Lets a view ask its view model whether closing is allowed right now.
 */
namespace TelnoRen.ViewModel.Interfaces;

public interface ICanCloseView
{
    bool CanCloseView { get; }
}
