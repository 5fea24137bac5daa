/*
 * Supplies fixed design-time data for the Z-torque data box. It turns the shared force frames into
 * an Mz torque time series, loads it into the graph and exposes three constant values for a
 * left/right table.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.ViewModel.Design
{
	public class DataBoxTorqueZDesignVM : BaseDataBoxGraphDesignVM, IDataBoxTorqueZVM
	{
		public DataBoxTorqueZDesignVM() {
			// Invariant culture with no decimals, so 164.6 renders as "165 Nm" on any machine.
			Func<double, string> formatter = (val) => String.Format(CultureInfo.InvariantCulture, "{0:0} Nm", val);

			// Only Time and Mz are kept, and Mz is read in newton-metres to match the Nm labels.
			var torqueSample = DesignTimeGraphData.ForceFrames.Select(s => new TimeSample<double>(s.Time, s.Mz.NewtonMeters)).ToList();

			LoadData(torqueSample, 50, 0, 150, 0.3, 0.4, formatter);

			ForceFactor = new UnitValueDesignVM("1.45", "", 1.45, 1.45, "Force Factor");
			MaxTorque = new UnitValueDesignVM<Torque>("165", "Nm", Torque.FromNewtonMeters(165), 165, "Max Torque");
			MaxForceTiming = new UnitValueDesignVM<TimeSpan>("-50", "ms", TimeSpan.FromMilliseconds(-50), -50, "Max T. Timing") {IsEditable = true};

			// Each row gets the same object for both sides, so the left and right columns show
			// identical values.
			Values = new ReadOnlyObservableCollection<UnitValueLeftRightVM>(new ObservableCollection<UnitValueLeftRightVM> {
				new UnitValueLeftRightVM(ForceFactor, ForceFactor),
				new UnitValueLeftRightVM(MaxTorque, MaxTorque),
				new UnitValueLeftRightVM(MaxForceTiming, MaxForceTiming),
			});
		}

		public IUnitValueVM ForceFactor { get; }
		public IUnitValueVM<Torque> MaxTorque { get; }
		public IUnitValueVM<TimeSpan> MaxForceTiming { get; }
	}
}
