/*
 * Separate contravariant Bind/Unbind pair shaped like IBindUserControl.
 */
using System.Windows;

namespace MelraLin.WpfFramework.Managers;

public interface IBindWindow<in TDataContext>
{
    void Bind(TDataContext viewModel);

    void Unbind(TDataContext viewModel);
}
