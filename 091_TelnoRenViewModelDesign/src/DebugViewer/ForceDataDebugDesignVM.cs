/*
 * Exposes a read-only list holding one design force-plate debug view model. The backing collection
 * is local to the constructor, so the list keeps that single item. Dispose does nothing.
 */
using System;
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer
{
  public class ForceDataDebugDesignVM : IForceDataDebugVM, IDisposable
  {
    public ForceDataDebugDesignVM()
    {
      var plates = new ObservableCollection<IForcePlateDebugVM>
      {
        new ForcePlateDebugDesignVM()
      };

      this.ForcePlates = new ReadOnlyObservableCollection<IForcePlateDebugVM>(plates);
    }

    public ReadOnlyObservableCollection<IForcePlateDebugVM> ForcePlates { get; }

    public void Dispose()
    {
    }
  }
}
