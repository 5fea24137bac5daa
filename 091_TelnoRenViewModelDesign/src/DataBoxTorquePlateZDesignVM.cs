/*
 * Supplies fixed sample values for the torque plate Z data box, so it can be shown without live
 * data. The constructor first sets three metrics, a 1.45 force factor, 165 Nm maximum torque and a
 * -50 ms timing. It then lists them, in that order, as key metrics.
 */
using System;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Design
{
    public sealed class DataBoxTorquePlateZDesignVM : BaseDataBoxGraphDesignVM, IDataBoxTorquePlateZVM
    {
        public DataBoxTorquePlateZDesignVM()
            : base()
        {
            ForceFactor = new UnitValueDesignVM("1.45", string.Empty, 1.45, 1.45, "Force Factor");
            MaxTorque = new UnitValueDesignVM<Torque>("165", "Nm", Torque.FromNewtonMeters(165), 165, "Max Torque");
            // Only the timing metric is marked editable, and its sample value is negative.
            MaxForceTiming = new UnitValueDesignVM<TimeSpan> ("-50","ms", TimeSpan.FromMilliseconds(-50), -50, "Max T. Timing") { IsEditable = true };
            // This must run after the three properties are set, since each entry reads them. Each
            // entry passes the same metric as both of its arguments.
            KeyMetrics = new System.Collections.ObjectModel.ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(
                            new System.Collections.ObjectModel.ObservableCollection<UnitValuePercentageAbsoluteVM>
                            {
                                new UnitValuePercentageAbsoluteVM(ForceFactor, ForceFactor),
                                new UnitValuePercentageAbsoluteVM(MaxTorque, MaxTorque),
                                new UnitValuePercentageAbsoluteVM(MaxForceTiming, MaxForceTiming)
                            });
        }

        public IUnitValueVM ForceFactor { get; }

        public IUnitValueVM<Torque> MaxTorque { get; }

        public IUnitValueVM<TimeSpan> MaxForceTiming { get; }
    }
}
