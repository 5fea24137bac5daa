/*
 * Contravariant contract to bind, then unbind, a TDataContext view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Managers;

public interface IBindUserControl<in TDataContext>
{
    void Bind(TDataContext viewModel);

    void Unbind(TDataContext viewModel);
}
