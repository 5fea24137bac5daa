using System.Linq;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Concrete class that inherits from ContainerConfigurationsBase.
  /// </summary>
  public class ContainerConfigurations : ContainerConfigurationsBase
  {
    /// <summary>
    /// Adds nothing; exists so the abstract base can be instantiated.
    /// </summary>
    public ContainerConfigurations()
      : base()
    {
      // Do nothing
    }
  }
}
