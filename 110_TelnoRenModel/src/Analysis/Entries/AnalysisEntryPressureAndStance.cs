/*
 * Exposes one take's pressure-and-stance data as observables. The center-of-pressure stream and
 * the bookmarks pass straight through, and the pressure pad is wrapped as a single Optional value.
 * HasData follows whether the current center-of-pressure value is present.
 */
using DynamicData.Kernel;

using MelraLin.ObvaNex.Dto;

using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;
using TelnoRen.Model.ProgramSettings.Program;

using System;
using System.Linq;
using System.Reactive.Linq;

namespace TelnoRen.Model.Analysis.Entries
{
    public class AnalysisEntryPressureAndStance : AnalysisEntryPressureAndStanceBase, IAnalysisEntryPressureAndStance
    {
        public const DataBoxType TypeStatic = DataBoxType.AnalysisEntryPressureAndStance;
        public const string TitleStatic = "Pressure and Stance";

        public override DataBoxType Type => TypeStatic;

        public AnalysisEntryPressureAndStance(TakeAnalysis analysisObs, IBookmarksModel bookmarksObs, DeviceLayoutSetting activeLayout)
        {
            if (analysisObs == null)
                throw new ArgumentNullException("analysisObs");
            if (bookmarksObs == null)
                throw new ArgumentNullException(nameof(bookmarksObs));

            ActiveLayout = activeLayout;

            CopViewObs = analysisObs.CenterOfPressure.CenterOfPressure;
            Bookmarks = bookmarksObs.Bookmarks;

            // Observable.Return emits the pad once and then completes, so each subscriber gets
            // that one value.
            PressurePad = Observable.Return(Optional<IPressurePadView>.Create(analysisObs.DataView.PressurePad));

            // HasData is derived from CopViewObs, so CopViewObs must be assigned before this line.
            HasData = CopViewObs.Select(v => v.HasValue);
        }

        public IObservable<Bookmarks> Bookmarks { get; }
        public IObservable<Optional<IPressurePadView>> PressurePad { get; }

        public override DeviceLayoutSetting ActiveLayout { get; }
        public override IObservable<bool> HasData { get; }
    }
}
