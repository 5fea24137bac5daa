using System;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Library.Filters
{
   /// <summary>
   /// One range slider of the launch monitor filter: RangeStart/RangeStop bound the slider, the Selected values are
   /// the chosen span. The creator also names the slider's precision (decimals) and step, which nothing reads.
   /// </summary>
   public sealed class FilterBindingVM : ReactiveObject, IFilterBindingVM
   {
      private double _rangeStart;
      private double _rangeStop;
      private double _rangeSelectedStart;
      private double _rangeSelectedStop;
      private LaunchMonitorFilterType _type;
      private ILaunchMonitorFilterVM _parent;

      public FilterBindingVM(ILaunchMonitorFilterVM parent, int decimals, double step)
      {
         _parent = parent ?? throw new ArgumentNullException(nameof(parent));
      }

      public double RangeStart
      {
         get => _rangeStart;
         set => this.RaiseAndSetIfChanged(ref _rangeStart, value);
      }

      public double RangeStop
      {
         get => _rangeStop;
         set => this.RaiseAndSetIfChanged(ref _rangeStop, value);
      }

      public double RangeSelectedStart
      {
         get => _rangeSelectedStart;
         set => this.RaiseAndSetIfChanged(ref _rangeSelectedStart, value);
      }

      public double RangeSelectedStop
      {
         get => _rangeSelectedStop;
         set => this.RaiseAndSetIfChanged(ref _rangeSelectedStop, value);
      }

      public LaunchMonitorFilterType Type
      {
         get => _type;
         set => this.RaiseAndSetIfChanged(ref _type, value);
      }

      public ILaunchMonitorFilterVM Parent
      {
         get => _parent;
         set => this.RaiseAndSetIfChanged(ref _parent, value);
      }
   }
}
