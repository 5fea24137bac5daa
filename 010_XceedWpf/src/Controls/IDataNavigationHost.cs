using System.Windows.Input;

namespace Xceed.Wpf.Controls
{
  /// <summary>
  /// A control that a DataNavigationControl navigates: its key configuration and the command that
  /// navigates to a key.
  /// </summary>
  public interface IDataNavigationHost
  {
    DataNavigationConfiguration Configuration { get; }

    ICommand NavigateToKeyCommand { get; }
  }
}
