/*
 * Event data that records which container configuration type was invalidated; the type is set once
 * in the constructor.
 */
using System;

namespace Xceed.Wpf.ListBox
{
  internal class ConfigurationChangedEventArgs : EventArgs
  {
    public ConfigurationChangedEventArgs( ConfigurationType configurationType )
    {
      this.ConfigurationType = configurationType;
    }

    public ConfigurationType ConfigurationType
    {
      get;
      private set;
    }
  }
}
