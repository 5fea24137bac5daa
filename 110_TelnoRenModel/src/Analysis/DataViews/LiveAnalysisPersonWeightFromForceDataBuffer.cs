/*
 * Exposes a person's weight as an observable, built by applying PersonWeightHelper.GetPersonWeight
 * to each force-plate data batch. Both constructors wrap DataReceived with Observable.FromEvent,
 * so handlers are attached only on the first subscription to CurrentPersonWeight.
 * Publish().RefCount() lets every subscriber share that one attachment and removes the handlers
 * when the last subscriber leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToMass;
using TelnoRen.Model.DataComputation;

namespace TelnoRen.Model.Analysis.DataViews
{
    public sealed class LiveAnalysisPersonWeightFromForceDataBuffer : ILiveAnalysisPersonWeight, IDisposable
    {
        public LiveAnalysisPersonWeightFromForceDataBuffer(IForcePlateDataBuffer forcePlateDataBuffer)
        {
            var personWeightObservable = Observable.FromEvent<IReadOnlyList<ForceSample>>(
                    f => forcePlateDataBuffer.DataReceived += f,
                    f => forcePlateDataBuffer.DataReceived -= f)
                .Select(PersonWeightHelper.GetPersonWeight);

            this.CurrentPersonWeight = personWeightObservable.Publish().RefCount();
        }

        public LiveAnalysisPersonWeightFromForceDataBuffer(
            IReadOnlyCollection<IForcePlateDataBuffer> forcePlateDataBuffers)
        {
            // CombineLatest emits only after every buffer has delivered a batch. From then on,
            // each new batch yields the kilogram sum of every plate's latest weight; for example,
            // 40 kg and 35 kg give 75 kg.
            var personWeightObservable = Observable.CombineLatest(
                    forcePlateDataBuffers.Select(
                        v => Observable.FromEvent<IReadOnlyList<ForceSample>>(
                            f => v.DataReceived += f,
                            f => v.DataReceived -= f)),
                    (IList<IReadOnlyList<ForceSample>> l) =>
                        l.Select(PersonWeightHelper.GetPersonWeight).Sum(v => v.Kilograms).Kilograms());

            this.CurrentPersonWeight = personWeightObservable.Publish().RefCount();
        }

        public IObservable<Mass> CurrentPersonWeight { get; }

        /// <summary>
        /// Set by the first Dispose call; any later call returns at once.
        /// </summary>
        private bool _isDisposed;
        public void Dispose()
        {
            if (this._isDisposed)
            {
                return;
            }

            try
            {
            }
            finally
            {
                this._isDisposed = true;
            }
        }
    }
}
