/*
 * Builds a Torbetro force plate streamer for a plate identifier, or returns null when it can't.
 * The connectivity service is asked for the plate's address first. The supplied delegate is then
 * called for an SDK wrapper. A missing address or a null wrapper each end the attempt with null,
 * and only when both are present is a streamer built with the shared schedulers.
 */
using MelraLin.Collect.Torbetro.Wrappers;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Torbetro
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Utils.Rx;

    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Resources will be automatically reclaimed.")]
    public sealed class ForcePlateStreamerFactoryTorbetro : IForcePlateStreamerFactory
    {
        private readonly IForcePlateConnectivityService _connectivity;
        private readonly Func<TorbetroSdkWrapper> _torbetroSdkFactory;
        private readonly ISchedulers _schedulers;

        public ForcePlateStreamerFactoryTorbetro(IForcePlateConnectivityService connectivity, Func<TorbetroSdkWrapper> torbetroSdkFactory, ISchedulers schedulers)
        {
            _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
            _torbetroSdkFactory = torbetroSdkFactory ?? throw new ArgumentNullException(nameof(torbetroSdkFactory));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        }

        /// <inheritdoc />
        public IForcePlateStreamer TryCreateStreamer(ForcePlateIdentifier identifier)
        {
            var address = _connectivity.TryGetAddress(identifier);
            if (address == null)
                return null;

            // The delegate is called again on every request, so the wrapper it returns at that
            // moment is the one handed to the new streamer.
            var sdk = _torbetroSdkFactory();
            if (sdk == null)
                return null;

            return new ForcePlateStreamerTorbetro(identifier, address.Value, sdk, _schedulers);
        }
    }
}
