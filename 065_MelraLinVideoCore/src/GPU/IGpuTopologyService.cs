/*
 * Contract that exposes known adapters as identities and notifies when they change. It supports a
 * manual Refresh and maps an identity or vendor preference to an adapter.
 */
using MelraLin.Video.Core;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace MelraLin.Video.Core.GPU;

public interface IGpuTopologyService
{
	IReadOnlyList<AdapterIdentity> Adapters { get; }
	IObservable<Unit> TopologyChanged { get; }
	void Refresh();
	Adapter? ResolveAdapter(AdapterIdentity identity);
	AdapterIdentity? SelectForVendor(AdapterVendorPreference pref);
}
