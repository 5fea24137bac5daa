/*
 * Design-time sample for the vertical velocity data box, holding one 45 % metric exposed as
 * MaxPressure and listed as the only key metric.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class DataBoxVerticalVelocityDesignVM : BaseDataBoxGraphDesignVM, IDataBoxVerticalVelocityVM
    {
        public DataBoxVerticalVelocityDesignVM()
            : base()
        {
            MaxPressure = new UnitValueDesignVM("45", "%", 45.0, 45.0, "Max Pressure");
            // Runs after MaxPressure is set, because the entry reads it. Both arguments are that
            // one metric.
            KeyMetrics = new System.Collections.ObjectModel.ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(
                            new System.Collections.ObjectModel.ObservableCollection<UnitValuePercentageAbsoluteVM>
                            {
                                new UnitValuePercentageAbsoluteVM(MaxPressure, MaxPressure)
                            });
        }

        public IUnitValueVM MaxPressure { get;}
    }
}
