/*
 * Connects force-plate hardware systems through the generic streamer base model and adds only
 * teardown: Dispose releases its own subscription group, then the base model, and a flag makes
 * repeated calls do nothing.
 */
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;

namespace MelraLin.Collect.ForcePlate
{
	public sealed class ForceDeviceConnectivityModel
		: DeviceConnectivityStreamerBaseModel<
			ForcePlateDeviceType,
			ForcePlateIdentifier,
			ForcePlateAddress,
			IForcePlateStreamer>,
			IForceDeviceConnectivityModel
	{
		private readonly DisposableGroup _subs;
		private bool _isDisposed;

		public ForceDeviceConnectivityModel(IHardwareSystem<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>[] hardwareSystems)
			: base(hardwareSystems)
		{
			_subs = new DisposableGroup();
		}

		public override void Dispose()
		{
			if (_isDisposed)
				return;
			try
			{
				_subs.Dispose();
			}
			finally
			{
				// Runs in finally so the base model is released even if the group throws.
				base.Dispose();
				_isDisposed = true;
			}
		}
	}
}
