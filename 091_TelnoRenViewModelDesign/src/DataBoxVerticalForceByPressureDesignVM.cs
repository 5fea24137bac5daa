/*
 * Design-time sample for the vertical force by pressure data box: one 45 % pressure metric, which
 * the constructor sets before wrapping it as the only key metric.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class DataBoxVerticalForceByPressureDesignVM : BaseDataBoxGraphDesignVM, IDataBoxVerticalForceByPressureVM
    {
        public DataBoxVerticalForceByPressureDesignVM()
            : base()
        {
            MaxPressure = new UnitValueDesignVM("45", "%", 45.0, 45.0, "Max Pressure");
            // Runs after MaxPressure is assigned, because the entry reads it. The same metric is
            // passed as both arguments.
            KeyMetrics = new System.Collections.ObjectModel.ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(
                            new System.Collections.ObjectModel.ObservableCollection<UnitValuePercentageAbsoluteVM>
                            {
                                new UnitValuePercentageAbsoluteVM(MaxPressure, MaxPressure)
                            });
        }

        public IUnitValueVM MaxPressure { get;}
    }
}
