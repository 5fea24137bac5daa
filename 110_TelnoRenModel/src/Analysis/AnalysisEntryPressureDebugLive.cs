/*
 * A live pressure-debug entry that passes the raw frame and stance sample streams of a
 * PressurePadViewLive straight through. It has a fixed title and a live box type, and it always
 * reports that it has data.
 */
using MelraLin.Collect.Core.PressurePad;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using MelraLin.Utils.Extensions.ObservableSelect;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisEntryPressureDebugLive : IAnalysisEntryPressureDebugLive
    {
        private readonly PressurePadViewLive _pressurePadViewLive;
        private bool _isDisposed;

        /// <summary>
        /// Wraps a new collection that nothing else holds, so the warnings stay empty.
        /// </summary>
        public ReadOnlyObservableCollection<string> Warnings { get; } = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>());

        public AnalysisEntryPressureDebugLive(PressurePadViewLive pressurePadViewLive)
        {
            _pressurePadViewLive = pressurePadViewLive;

            // Always true, so filters keyed on HasData never hide this entry.
            HasData = Observable.Return(true);
        }

        public IObservable<DynamicData.Kernel.Optional<PressureSample>> RawFrame => _pressurePadViewLive.RawFrame;
        public IObservable<DynamicData.Kernel.Optional<PressureSampleWithStanceInfo>> StanceSample => _pressurePadViewLive.StanceSample;
        public IObservable<string> Title => Observable.Return("Pressure debug view");
        public DataBoxType Type => DataBoxType.Live;
        public IObservable<bool> HasData { get; }

        /// <summary>
        /// There is nothing to release; disposing only marks the entry so IsDisposed reports true.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {

            }
            finally
            {
                _isDisposed = true;
            }
        }

        public bool IsDisposed => _isDisposed;
    }

}
