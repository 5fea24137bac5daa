using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace TelnoRen.Model.Hardware
{
	public class SensorPlateCompleteDetectionFilterChain
	{
	
		/// <summary>
		/// Filters are tried in registration order, so the order of this chain decides which plate
		/// wins when more than one filter matches.
		/// </summary>
		public SensorPlateCompleteDetectionFilterChain()
		{
			// The pressure filter heads the chain so it runs ahead of the plain baseball filter,
			// per the note below.
			FilterChain = new TelnoRen.Model.Collect.SensorPlate.BaseballWithPressureFilter();

			// NOTE: we get much better discrimination with the pressure filter in front of the BaseballFilter because 
			//       the hardware is sending out LOTS of false signals from its BaseballFilter.
			FilterChain.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.BaseballFilter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.MotionPlate4Filter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.MotionPlate5Filter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.MotionPlate6Filter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.MotionPlate6sFilter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.BalancePlate2Filter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.BalancePlate3Filter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.BalancePlate3sFilter())
				.RegisterNext(new TelnoRen.Model.Collect.SensorPlate.BalancePlate3XLFilter());

		}

		/// <summary>
		/// Head of the chain; only this filter is exposed, and the rest are reached through the
		/// registered links.
		/// </summary>
		public SensorPlateFilter FilterChain { get; }

	}

}
