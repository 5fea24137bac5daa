/*
 * Configuration that creates ListBoxItem containers and reports the Item configuration type.
 * CanStick is sealed to false, so IsSticky always reads false, and setting it to true throws in
 * the base change handler.
 */
namespace Xceed.Wpf.ListBox
{
  public class ListBoxItemConfiguration : ListBoxContainerConfiguration<ListBoxItem>
  {
    public ListBoxItemConfiguration()
    {
    }

    protected ListBoxItemConfiguration( ListBoxItemConfiguration template )
      : base( template )
    {
    }

    public sealed override bool CanStick
    {
      get
      {
        return false;
      }
    }

    protected override ListBoxItem CreateContainerCore()
    {
      return new ListBoxItem();
    }

    protected internal override ListBoxContainerConfigurationBase CreateInstance()
    {
      // Duplicates this configuration through the protected copy constructor.
      return new ListBoxItemConfiguration( this );
    }

    internal override ConfigurationType GetConfigurationType()
    {
      return ConfigurationType.Item;
    }
  }
}
